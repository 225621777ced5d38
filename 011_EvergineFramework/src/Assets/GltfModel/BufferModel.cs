/*
 * Holds only a buffer size; its constructor and Dispose do nothing.
 */
using System;

namespace Evergine.Framework.Assets.GltfModel
{
    public class BufferModel : IDisposable
    {
        public int BufferSize;

        public BufferModel()
        {
        }

        public void Dispose()
        {
        }
    }
}
