/*
 * Disposable session with async feature, error and stop tracking; additionalData and exception
 * default to null.
 */
using System;
using System.Threading.Tasks;

namespace Typhoon.Telemetry
{
    public interface ITelemetrySession : IDisposable
    {
        Task TrackFeatureAsync(string featureName, object additionalData = null);
        Task TrackErrorAsync(string errorCode, string errorMessage, Exception exception = null);
        Task TrackStopAsync();
    }
}
