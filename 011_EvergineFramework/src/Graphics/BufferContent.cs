using System;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Structure of the buffer content.
    /// </summary>
    public class BufferContent : DisposableObject
    {
        private Guid id;
        private IntPtr data;
        private uint size;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Guid Id => this.id;

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">Thrown when the content has been disposed.</exception>
        public IntPtr Data
        {
            get
            {
                // Reading Data after disposal throws, so a freed pointer is never handed out.
                if (this.Disposed)
                {
                    throw new ObjectDisposedException($"BufferContent(Size:{this.size})");
                }

                return this.data;
            }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public uint Size => this.size;


        /// <summary>
        /// Initializes a new instance of the <see cref="BufferContent"/> class.
        /// </summary>
        /// <param name="id"> The id. </param>
        /// <param name="data"> The data. </param>
        /// <param name="size"> The size. </param>
        public BufferContent(Guid id, IntPtr data, uint size)
        {
            this.id = id;
            this.data = data;
            this.size = size;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        protected override void Destroy()
        {
            // The pointer is assumed to come from Marshal.AllocHGlobal; ownership passes to this
            // object when it is constructed.
            if (this.data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.data);
                // Zeroing the field keeps a second Destroy from freeing the memory twice.
                this.data = IntPtr.Zero;
            }
        }
    }
}
