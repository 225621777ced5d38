/*
 * Subscribes in its constructor to the three process-wide sources of uncaught exceptions: the
 * application's dispatcher, unobserved tasks and the app domain. Each handler logs the exception.
 * The dispatcher handler also marks it handled and shows its message in a message box.
 */
namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Evergine.Editor.Launcher.Properties;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Logs every exception no one caught: on the UI thread (the user is told and the launcher
    /// goes on), in unobserved tasks, and in other threads (the process then ends).
    /// </summary>
    public class GlobalExceptionHandler
    {
        private readonly App app;
        private readonly ILogger logger;

        public GlobalExceptionHandler(App app, ILogger logger)
        {
            this.app = app;
            this.logger = logger;

            // Handling starts as soon as the object is constructed, so it should be created early
            // in application startup.
            this.app.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += this.OnUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += this.OnUnhandledException;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.logger.LogError(e.Exception, "Unhandled exception in the UI thread.");
            // Marking it handled stops WPF from ending the application, so the launcher keeps
            // running after the message box.
            e.Handled = true;
            MessageBox.Show(e.Exception.Message, Resources.GenericHttpError, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            this.logger.LogError(e.Exception, "Unobserved task exception.");
            // The exception is marked observed after logging, so the runtime does not treat it as
            // unhandled.
            e.SetObserved();
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case the cast gives null and the
            // entry is logged without exception details.
            this.logger.LogCritical(e.ExceptionObject as Exception, "Unhandled exception.");
        }
    }
}
