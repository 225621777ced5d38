using System.IO;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// A stream of an asset file together with its path (whose extension selects the importer).
    /// </summary>
    public class AssetStream : Stream
    {
        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetStream"/> class.
        /// </summary>
        /// <param name="path">The asset path.</param>
        /// <param name="stream">The inner stream.</param>
        public AssetStream(string path, Stream stream)
        {
            this.Path = path;
            this.stream = stream;
        }

        /// <summary>
        /// Gets the asset path.
        /// </summary>
        public string Path { get; }

        /// <inheritdoc/>
        public override bool CanRead => this.stream.CanRead;

        /// <inheritdoc/>
        public override bool CanSeek => this.stream.CanSeek;

        /// <inheritdoc/>
        public override bool CanWrite => this.stream.CanWrite;

        /// <inheritdoc/>
        public override long Length => this.stream.Length;

        /// <inheritdoc/>
        public override long Position
        {
            get => this.stream.Position;
            set => this.stream.Position = value;
        }

        /// <inheritdoc/>
        public override void Flush() => this.stream.Flush();

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count) => this.stream.Read(buffer, offset, count);

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin) => this.stream.Seek(offset, origin);

        /// <inheritdoc/>
        public override void SetLength(long value) => this.stream.SetLength(value);

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count) => this.stream.Write(buffer, offset, count);

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.stream.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
