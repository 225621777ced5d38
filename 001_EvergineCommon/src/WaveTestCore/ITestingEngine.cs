/*
 * Reports record, run and test modes, takes per-frame update and draw calls, and asynchronously
 * sends back an exception as its response.
 */
using System;
using System.Threading.Tasks;

namespace WaveTestCore
{
    public interface ITestingEngine
    {
        bool InRec { get; }

        bool InRun { get; }

        bool IsInTestMode { get; }

        void Initialize();

        void VisualTestUpdate(TimeSpan elapsedTime);

        void VisualTestDraw(TimeSpan elapsedTime);

        Task SendResponse(Exception exceptionResult);
    }
}
