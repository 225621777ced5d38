/*
 * Describes one typed array inside a binary buffer and reads its elements straight from unmanaged
 * memory. Read and Write store the descriptor fields in a fixed order: view index, offset, count,
 * format, stride, then optional Max and optional Min arrays. The Get* element readers reinterpret
 * the bytes at StartPtr + index * Stride as the requested type. StartPtr is never stored, so it
 * must be assigned before any element is read. GetFormatByteSize gives the byte size of one
 * element for the current Format, and the Min/Max helpers expose the stored bounds as nullable
 * values.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Assets.Importers.GltfModel;
using Evergine.Mathematics;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using TKVector2 = Evergine.Mathematics.Vector2;
using TKVector3 = Evergine.Mathematics.Vector3;
using TKVector4 = Evergine.Mathematics.Vector4;
using TKMatrix4x4 = Evergine.Mathematics.Matrix4x4;
using TKQuaternion = Evergine.Mathematics.Quaternion;

namespace Evergine.Framework.Assets.GltfModel
{
    public class AccessorModel
    {
        /// <summary>
        /// Read treats a negative value here as "no accessor" and returns null.
        /// </summary>
        public int BufferViewIndex;
        /// <summary>
        /// Read and Write carry this offset, but the Get* methods address from StartPtr alone and
        /// do not add it.
        /// </summary>
        public int ByteOffset;
        
        /// <summary>
        /// Base address of element 0 for every Get* method. Read and Write neither set nor store
        /// it, so it stays IntPtr.Zero on a freshly read model until it is assigned.
        /// </summary>
        [IgnoreEvergine]
        public IntPtr StartPtr;
        /// <summary>
        /// Bytes between the starts of consecutive elements. It may be larger than the element
        /// itself when attributes are interleaved, because each getter reads only its own type's
        /// size at each step.
        /// </summary>
        public int Stride;
        public AccessorFormat Format;
        /// <summary>
        /// Number of elements. No getter checks index against it, so callers must keep 0 &lt;=
        /// index &lt; Count.
        /// </summary>
        public int Count;
        /// <summary>
        /// Per-component bounds, null when the stream had none. Read allocates each array only when
        /// its presence flag is set.
        /// </summary>
        public float[] Min;
        public float[] Max;

        /// <summary>
        /// Returns component size times component count with no padding, for example Short3 = 3 × 2
        /// = 6, Byte3x3 = 9 × 1 = 9 and Float4x4 = 16 × 4 = 64. Any format not listed in the switch
        /// falls to the default of 12.
        /// </summary>
        public int GetFormatByteSize()
        {
            switch (this.Format)
            {
                case AccessorFormat.Byte:
                case AccessorFormat.ByteNormalized:
                case AccessorFormat.UnsignedByteNormalized:
                case AccessorFormat.UnsignedByte:
                    return 1;
                case AccessorFormat.Byte2:
                case AccessorFormat.ByteNormalized2:
                case AccessorFormat.UnsignedByteNormalized2:
                case AccessorFormat.UnsignedByte2:
                case AccessorFormat.Short:
                case AccessorFormat.ShortNormalized:
                case AccessorFormat.UnsignedShort:
                case AccessorFormat.UnsignedShortNormalized:
                    return 2;
                case AccessorFormat.Byte3:
                case AccessorFormat.ByteNormalized3:
                case AccessorFormat.UnsignedByteNormalized3:
                case AccessorFormat.UnsignedByte3:
                    return 3;
                case AccessorFormat.Byte4:
                case AccessorFormat.Byte2x2:
                case AccessorFormat.ByteNormalized4:
                case AccessorFormat.ByteNormalized2x2:
                case AccessorFormat.UnsignedByteNormalized4:
                case AccessorFormat.UnsignedByteNormalized2x2:
                case AccessorFormat.UnsignedByte4:
                case AccessorFormat.UnsignedByte2x2:
                case AccessorFormat.Short2:
                case AccessorFormat.ShortNormalized2:
                case AccessorFormat.UnsignedShort2:
                case AccessorFormat.UnsignedShortNormalized2:
                case AccessorFormat.UnsignedInt:
                case AccessorFormat.UnsignedIntNormalized:
                case AccessorFormat.Float:
                case AccessorFormat.FloatNormalized:
                    return 4;
                case AccessorFormat.Short3:
                case AccessorFormat.ShortNormalized3:
                case AccessorFormat.UnsignedShort3:
                case AccessorFormat.UnsignedShortNormalized3:
                    return 6;
                case AccessorFormat.Short4:
                case AccessorFormat.Short2x2:
                case AccessorFormat.ShortNormalized4:
                case AccessorFormat.ShortNormalized2x2:
                case AccessorFormat.UnsignedShort4:
                case AccessorFormat.UnsignedShort2x2:
                case AccessorFormat.UnsignedShortNormalized4:
                case AccessorFormat.UnsignedShortNormalized2x2:
                case AccessorFormat.UnsignedInt2:
                case AccessorFormat.UnsignedIntNormalized2:
                case AccessorFormat.Float2:
                case AccessorFormat.FloatNormalized2:
                    return 8;
                case AccessorFormat.Byte3x3:
                case AccessorFormat.ByteNormalized3x3:
                case AccessorFormat.UnsignedByteNormalized3x3:
                case AccessorFormat.UnsignedByte3x3:
                    return 9;
                case AccessorFormat.Byte4x4:
                case AccessorFormat.ByteNormalized4x4:
                case AccessorFormat.UnsignedByteNormalized4x4:
                case AccessorFormat.UnsignedByte4x4:
                case AccessorFormat.UnsignedInt4:
                case AccessorFormat.UnsignedInt2x2:
                case AccessorFormat.UnsignedIntNormalized4:
                case AccessorFormat.UnsignedIntNormalized2x2:
                case AccessorFormat.Float4:
                case AccessorFormat.Float2x2:
                case AccessorFormat.FloatNormalized4:
                case AccessorFormat.FloatNormalized2x2:
                    return 16;
                case AccessorFormat.Short3x3:
                case AccessorFormat.ShortNormalized3x3:
                case AccessorFormat.UnsignedShort3x3:
                case AccessorFormat.UnsignedShortNormalized3x3:
                    return 18;
                case AccessorFormat.Short4x4:
                case AccessorFormat.ShortNormalized4x4:
                case AccessorFormat.UnsignedShort4x4:
                case AccessorFormat.UnsignedShortNormalized4x4:
                    return 32;
                case AccessorFormat.UnsignedInt3x3:
                case AccessorFormat.UnsignedIntNormalized3x3:
                case AccessorFormat.Float3x3:
                case AccessorFormat.FloatNormalized3x3:
                    return 36;
                case AccessorFormat.UnsignedInt4x4:
                case AccessorFormat.UnsignedIntNormalized4x4:
                case AccessorFormat.Float4x4:
                case AccessorFormat.FloatNormalized4x4:
                    return 64;
                default:
                    return 12;
            }
        }

        public float? GetMinFloat()
        {
            // When Min is null, the lifted comparison null > 0 is false, so a null array and an
            // empty array both give null.
            return this.Min?.Length > 0 ? this.Min[0] : (float?)null;
        }

        public float? GetMaxFloat()
        {
            return this.Max?.Length > 0 ? this.Max[0] : (float?)null;
        }

        public Vector3? GetMinVector3()
        {
            // Needs at least three entries; any entries beyond the third are ignored.
            return this.Min?.Length >= 3 ? new Vector3(this.Min[0], this.Min[1], this.Min[2]) : (Vector3?)null;
        }

        public Vector3? GetMaxVector3()
        {
            return this.Max?.Length >= 3 ? new Vector3(this.Max[0], this.Max[1], this.Max[2]) : (Vector3?)null;
        }

        public unsafe float GetFloat(int index)
        {
            // The element address is StartPtr plus index * Stride, for example Stride 12 and index
            // 5 give an offset of 60 bytes.
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            // The four bytes are read in the machine's native byte order, with no conversion.
            return *(float*)ptr;
        }

        public unsafe TKVector2 GetVector2(int index)
        {
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            // Unsafe.Read copies the size of TKVector2 from this address, so the bytes must
            // already be laid out as that struct.
            return Unsafe.Read<TKVector2>(ptr);
        }

        public unsafe TKVector3 GetVector3(int index)
        {
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            return Unsafe.Read<TKVector3>(ptr);
        }

        public unsafe TKVector4 GetVector4(int index)
        {
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            return Unsafe.Read<TKVector4>(ptr);
        }

        public unsafe TKQuaternion GetQuaternion(int index)
        {
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            return Unsafe.Read<TKQuaternion>(ptr);
        }

        public unsafe Byte4 GetByte4(int index)
        {
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            // The four bytes are returned raw; normalized formats are not scaled here.
            return Unsafe.Read<Byte4>(ptr);
        }

        public unsafe float[] GetFloatArray(int index, int size)
        {
            // The element start is index * Stride * size bytes from StartPtr. For example, Stride
            // 4, size 16 and index 2 give a start of byte 128.
            var basePtr = (byte*)this.StartPtr + (index * (this.Stride * size));

            float[] result = new float[size];
            for (int i = 0; i < size; ++i)
            {
                // Inside the element the floats are read back to back at 4-byte steps, regardless
                // of Stride.
                byte* pod = basePtr + (i * sizeof(float));
                result[i] = *(float*)pod;
            }

            return result;
        }

        public unsafe TKMatrix4x4 GetMatrix4x4(int index)
        {
            var ptr = (byte*)this.StartPtr + (index * (this.Stride));
            return Unsafe.Read<TKMatrix4x4>(ptr);
        }

        /// <summary>
        /// Reads the layout written by Write. For a negative leading index it consumes only those 4
        /// bytes and returns null.
        /// </summary>
        public static AccessorModel Read(BinaryReader reader)
        {
            var index = reader.ReadInt32();
            if (index < 0)
            {
                return null;
            }

            var accessorModel = new AccessorModel();

            accessorModel.BufferViewIndex = index;
            accessorModel.ByteOffset = reader.ReadInt32();
            accessorModel.Count = reader.ReadInt32();
            accessorModel.Format = (AccessorFormat)reader.ReadInt32();
            accessorModel.Stride = reader.ReadInt32();
            // Each optional array is stored as a bool flag, an int32 length and that many floats.
            // Max is read before Min to match Write.
            if (reader.ReadBoolean()) // HasMax
            {
                var max = reader.ReadInt32();
                // A stored length of zero yields an empty array, not null.
                accessorModel.Max = new float[max];
                for (int i = 0; i < max; i++)
                {
                    accessorModel.Max[i] = reader.ReadSingle();
                }
            }

            if (reader.ReadBoolean()) // HasMin
            {
                var min = reader.ReadInt32();
                accessorModel.Min = new float[min];
                for (int i = 0; i < min; i++)
                {
                    accessorModel.Min[i] = reader.ReadSingle();
                }
            }

            return accessorModel;
        }

        /// <summary>
        /// Field order must stay identical to Read, because neither side writes tags or sizes to
        /// resynchronize.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BufferViewIndex);
            writer.Write(this.ByteOffset);
            writer.Write(this.Count);
            writer.Write((int)this.Format);
            writer.Write(this.Stride);

            // A null array writes only false, while an empty array writes true and 0. Read
            // rebuilds an empty array from that, so the null/empty difference survives a round
            // trip.
            bool hasMax = this.Max != null;
            writer.Write(hasMax);
            if (hasMax)
            {
                writer.Write(this.Max.Length);
                foreach (float value in this.Max)
                {
                    writer.Write(value);
                }
            }

            bool hasMin = this.Min != null;
            writer.Write(hasMin);
            if (hasMin)
            {
                writer.Write(this.Min.Length);
                foreach (float value in this.Min)
                {
                    writer.Write(value);
                }
            }
        }
    }
}
