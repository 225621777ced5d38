using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Framework.XR.QR
{
    /// <summary>
    /// Represents the QR Watcher Service.
    /// </summary>
    public interface IQRCodeWatcherService
    {
        /// <summary>
        /// Gets a value indicating whether this qr watcher is supported.
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// Gets a value indicating whether the Watcher is currently running.
        /// </summary>
        bool IsWatcherRunning { get; }

        /// <summary>
        /// Gets an enumerable of QRCodes found.
        /// </summary>
        IEnumerable<QRCode> QRCodes { get; }

        /// <summary>
        /// Event that is raised when IsWatcherRunning property has changed.
        /// </summary>
        event EventHandler IsWatcherRunningChanged;

        /// <summary>
        /// Event that is raised when a new QR Code has been found.
        /// </summary>
        event EventHandler<QRCode> QRCodeAdded;

        /// <summary>
        /// Event that is raised when a QR Code has been updated.
        /// </summary>
        event EventHandler<QRCode> QRCodeUpdated;

        /// <summary>
        /// Event is raised when a QR Code has been removed.
        /// </summary>
        event EventHandler<QRCode> QRCodeRemoved;

        /// <summary>
        /// Starts QR Watching asynchronously.
        /// </summary>
        /// <returns>void.</returns>
        Task StartQRWatchingAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Stops QR Watching asynchronously.
        /// </summary>
        /// <returns>void.</returns>
        Task StopQRWatchingAsync();

        /// <summary>
        /// Clears the QR codes.
        /// </summary>
        void ClearQRCodes();
    }
}
