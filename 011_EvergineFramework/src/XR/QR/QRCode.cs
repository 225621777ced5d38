using System;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.QR
{
    /// <summary>
    /// Represents single qr detection and tracking.
    /// </summary>
    public abstract class QRCode
    {
        /// <summary>
        /// Gets the size of the plausible side length (inner) that was determined
        /// during physical dimension calculations.
        /// </summary>
        /// <value>
        /// The physical side length.
        /// </value>
        public abstract float PhysicalSideLength { get; }

        /// <summary>
        /// Gets the timestamp of the last successful observation of the QR code.
        /// </summary>
        /// <value>
        /// The last detected time.
        /// </value>
        public abstract DateTimeOffset LastDetectedTime { get; }

        /// <summary>
        /// Gets the QR code id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id { get; }

        /// <summary>
        /// Gets the QR code data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public string Data { get; }

        /// <summary>
        /// Gets the spatial transform for this QR code.
        /// </summary>
        /// <value>
        /// The transform.
        /// </value>
        public abstract Matrix4x4? Transform { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRCode"/> class.
        /// </summary>
        /// <param name="id">Spatial mapping id.</param>
        /// <param name="data">Spatial mapping data.</param>
        public QRCode(Guid id, string data)
        {
            // Id and Data are fixed at construction. Pose, side length and detection time are
            // abstract, so subclasses can report them as tracking changes. Transform is nullable
            // and callers must handle a code with no pose.
            this.Id = id;
            this.Data = data;
        }
    }
}
