/*
 * Carries a named material value as a type name plus raw bytes. ReadType builds one from a typed
 * value by copying that value's memory into a byte array. Read and Write move it through a stream
 * as two strings, an Int32 length and then the bytes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Evergine.Common.Helpers;

namespace Evergine.Framework.Assets.AssetParts
{
    public struct MaterialParameter
    {
        public string Type;
        public string Name;
        public byte[] ValueByteArray;

        public MaterialParameter(string type, string name, byte[] value)
        {
            this.Type = type;
            this.Name = name;
            this.ValueByteArray = value;
        }

        public static MaterialParameter ReadType<T>(string name, T value)
        {
            var parameter = new MaterialParameter
            {
                Type = typeof(T).GetSimpleAssemblyQualifiedName(),
                Name = name,
            };

            // The array is sized to the value's in-memory size, so a 4-byte float gives a 4-byte
            // array, and Unsafe.Write copies the value's bytes into it as laid out in memory.
            var byteArraySize = Unsafe.SizeOf<T>();

            parameter.ValueByteArray = new byte[byteArraySize];
            unsafe
            {
                fixed (byte* p = parameter.ValueByteArray)
                {
                    Unsafe.Write(p, value);
                }
            }

            return parameter;
        }

        public static MaterialParameter Read(BinaryReader reader)
        {
            var typeName = reader.ReadString();
            var parameterName = reader.ReadString();
            // The length prefix lets Read take exactly the bytes that Write wrote; ReadBytes
            // returns fewer bytes if the stream ends early.
            var byteArrayLength = reader.ReadInt32();
            var valueByteArray = reader.ReadBytes(byteArrayLength);

            return new MaterialParameter(typeName, parameterName, valueByteArray);
        }

        public void Write(BinaryWriter writer)
        {
            // Type, Name and ValueByteArray must all be non-null here, because BinaryWriter
            // rejects null strings and the length is read from the array.
            writer.Write(this.Type);
            writer.Write(this.Name);
            writer.Write(this.ValueByteArray.Length);
            writer.Write(this.ValueByteArray);
        }
    }
}
