/*
 * A port type holding a value of type T that lives in a constant buffer of the owning node's
 * compute task. Value uses the buffer at Slot and Offset when the chain port → node → ComputeTask
 * is complete, and otherwise a local field, for example before IntegrityNodeCheck or on a node
 * without an effect. Write emits the type name, the value's raw bytes with their length, then
 * resource type, slot and offset. Read starts at the length, so the type name written first must
 * be consumed before Read is called.
 */
namespace Evergine.Framework.Graphics
{
    using System.IO;
    using System.IO.Compression;
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Common.Helpers;
    using Evergine.Framework.Graphics.Effects.Analyzer;

    public class PostProcessingNodePortParameterType<T> : APostProcessingNodePortType
    {
        /// <summary>
        /// Fallback storage used only while no compute task is reachable; excluded from Evergine
        /// serialization.
        /// </summary>
        [IgnoreEvergine]
        private T serializedValue;
        public T Value
        {
            get
            {
                var code = this.PortOwner?.OwnerNode?.ComputeTask;
                if (code == null)
                {
                    return this.serializedValue;
                }

                // Reads the T stored at Offset inside the constant buffer at Slot, so the value
                // reflects the live buffer.
                return code.CBuffers[this.Slot].GetBufferData<T>(this.Offset);
            }

            set
            {
                var code = this.PortOwner?.OwnerNode?.ComputeTask;
                if (code == null)
                {
                    this.serializedValue = value;
                }
                else
                {
                    code.CBuffers[this.Slot].SetBufferData<T>(value, this.Offset);
                }
            }
        }

        public static PostProcessingNodePortParameterType<T> Read(BinaryReader reader)
        {
            PostProcessingNodePortParameterType<T> data = new PostProcessingNodePortParameterType<T>();

            data.SType = typeof(T).GetSimpleAssemblyQualifiedName();
            // The raw bytes go into ValueByteArray, not into Value, because no compute task is
            // attached yet to interpret them.
            data.ValueSize = (uint)reader.ReadInt32();
            data.ValueByteArray = reader.ReadBytes((int)data.ValueSize);
            data.ResourceType = (GraphicsResourceInfo.ResourceTypes)reader.ReadInt32();
            data.Slot = reader.ReadInt32();
            data.Offset = reader.ReadInt32();

            return data;
        }

        public override void Write(BinaryWriter writer)
        {
            // Value reads the live buffer when a compute task is attached, so the bytes written
            // match what the effect currently uses.
            T value = this.Value;
            string typeQualifiedName = typeof(T).GetSimpleAssemblyQualifiedName();
            writer.Write(typeQualifiedName);

            // SizeOf gives the unmanaged size of T; for a Vector4 this is 16, which is written as
            // the length prefix before those 16 bytes.
            int size = System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
            unsafe
            {
                byte[] data = new byte[size];
                fixed (byte* ptr = data)
                {
                    // The array is pinned by fixed while the value's bytes are copied into it in
                    // memory layout.
                    System.Runtime.CompilerServices.Unsafe.Write(ptr, value);
                }

                writer.Write(size);
                writer.Write(data);
                writer.Write((int)this.ResourceType);
                writer.Write(this.Slot);
                writer.Write(this.Offset);
            }
        }
    }
}
