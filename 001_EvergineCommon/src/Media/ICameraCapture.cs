using Evergine.Common.Graphics;
using System;

namespace Evergine.Common.Media
{
    /// <summary>
    /// Controls the different camera capture methods (preview, record...)
    /// </summary>
    public interface ICameraCapture : IDisposable
    {
        /// <summary>
        /// Gets the preview of the camera capture. 
        /// Returns the texture.
        /// </summary>
        Texture PreviewTexture { get; }

        /// <summary>
        /// Gets the status of the camera capture.
        /// </summary>
        CameraCaptureState State { get; }

        /// <summary>
        /// Gets a value indicating whether this camera is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Starts the preview of the specified type.
        /// </summary>
        /// <param name="cameraType">Type of the camera.</param>
        void Start(CameraCaptureType cameraType);

        /// <summary>
        /// Stops the preview.
        /// </summary>
        void Stop();

        /// <summary>
        /// Starts the recording in the specified file path.
        /// </summary>
        /// <param name="videoFilePath">The path for the recording file.</param>
        void StartRecording(String videoFilePath);

        /// <summary>
        /// Stops the recording.
        /// </summary>
        /// <returns>The file path.</returns>
        string StopRecording();

        /// <summary>
        /// Updates the camera. 
        /// </summary>
        /// <param name="gameTime">the elapsed time.</param>
        void Update(TimeSpan gameTime);
    }
}
