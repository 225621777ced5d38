/*
 * Holds texture pixel data for each array slice and mip level in pooled byte arrays, with a
 * parallel table of valid lengths, because rented arrays can be larger. Read fills both tables
 * from a record made of the Id, slice count, mip count and length-prefixed blocks in slice-major
 * order. Write emits the same layout using the stored lengths. Free returns every block to the
 * shared pool and clears both tables.
 */
using System;
using System.Buffers;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class TextureDataPart : AssetPart
    {
        public byte[,][] PixelDataArray;
        public int[,] PixelDataLengths;

        public static TextureDataPart Read(BinaryReader reader)
        {
            var textureDataPart = new TextureDataPart();
            textureDataPart.Id = new Guid(reader.ReadBytes(16));

            int arraySize = reader.ReadInt32();
            int mipLevels = reader.ReadInt32();

            // Example: arraySize 2 and mipLevels 3 give six blocks, read in the order [0,0],
            // [0,1], [0,2], [1,0], [1,1], [1,2].
            var pixelArray = new byte[arraySize, mipLevels][];
            var pixelArrayLength = new int[arraySize, mipLevels];

            for (int i = 0; i < arraySize; i++)
            {
                for (int j = 0; j < mipLevels; j++)
                {
                    var pixelDataCount = reader.ReadInt32();
                    pixelArrayLength[i, j] = pixelDataCount;

                    pixelArray[i, j] = ArrayPool<byte>.Shared.Rent(pixelDataCount);
                    int offset = 0;
                    // Read may return fewer bytes than asked, so the loop continues until the
                    // block is complete; zero or fewer means the stream ended.
                    while (offset < pixelDataCount)
                    {
                        int read = reader.Read(pixelArray[i, j], offset, pixelDataCount - offset);
                        if (read <= 0)
                        {
                            throw new EndOfStreamException();
                        }

                        offset += read;
                    }
                }
            }

            textureDataPart.PixelDataArray = pixelArray;
            textureDataPart.PixelDataLengths = pixelArrayLength;
            return textureDataPart;
        }

        public override void Write(BinaryWriter writer)
        {
            // The dimensions come from PixelDataArray, so PixelDataLengths must have at least the
            // same shape.
            int arraySize = this.PixelDataArray.GetLength(0);
            int mipLevels = this.PixelDataArray.GetLength(1);

            writer.Write(this.Id.ToByteArray());

            writer.Write(arraySize);
            writer.Write(mipLevels);

            for (int i = 0; i < arraySize; i++)
            {
                for (int j = 0; j < mipLevels; j++)
                {
                    var pixelData = this.PixelDataArray[i, j];
                    var pixelDataLength = this.PixelDataLengths[i, j];

                    writer.Write(pixelDataLength);
                    // Only the valid length is written, never the extra tail of the rented array.
                    writer.Write(pixelData, 0, pixelDataLength);
                }
            }
        }

        public void Free()
        {
            var arraySize = this.PixelDataArray?.GetLength(0) ?? 0;
            var mipLevels = this.PixelDataArray?.GetLength(1) ?? 0;

            for (int i = 0; i < arraySize; i++)
            {
                for (int j = 0; j < mipLevels; j++)
                {
                    // A failed Return, such as one for a null slot, is swallowed so the remaining
                    // blocks still go back to the pool.
                    try
                    {
                        var pixelData = this.PixelDataArray[i, j];
                        ArrayPool<byte>.Shared.Return(pixelData);
                    }
                    catch { }
                }
            }

            // With both tables null, the sizes above become zero and a second Free does nothing.
            this.PixelDataArray = null;
            this.PixelDataLengths = null;
        }
    }
}
