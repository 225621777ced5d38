/*
 * Starts the Windows desktop host. A splash window stays up while a background thread checks the
 * machine with the authorization server and opens a telemetry session, and the app goes on only if
 * the machine is authorized. It then builds the Evergine application and fills its container with
 * the Windows services, the saved app data and the audio device. It sizes the main window from
 * saved or monitor dimensions, creates the DX11 graphics context and runs the update/draw loop
 * until the window closes. The background setup writes the two static telemetry fields, and the
 * exit and crash helpers read them, each waiting at most two seconds per call.
 */
using CSharp.OperationResult;
using Evergine.Common.Graphics;
using Evergine.DirectX11;
using Evergine.Forms;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.XAudio2;
using Microsoft.Extensions.Configuration;
using Typhoon.Features.ClipBoard;
using Typhoon.Features.UI;
using Typhoon.PlugIns;
using Typhoon.Telemetry;
using Typhoon.Windows.Configuration;
using Typhoon.Windows.Forms;
using Typhoon.Windows.Services;
using Typhoon.Windows.Services.Responses;
using Application = Evergine.Framework.Application;

namespace Typhoon.Windows
{
    class Program
    {
        private static bool isProduction = true;
        /// <summary>
        /// Set by InitializeTelemetry on the authorization thread. It stays null if telemetry setup
        /// throws, and Main's finally disposes it.
        /// </summary>
        private static TelemetryAPI? telemetryAPI;
        /// <summary>
        /// Shared by every Track* helper and registered in the container. It is null when telemetry
        /// creation failed, so each use goes through ?.
        /// </summary>
        private static ITelemetrySession? telemetrySession;

        /// <summary>
        /// WinForms, the clipboard and drag-and-drop need the main thread in a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Add process exit and unhandled exception handlers
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            // These are attached before anything else, so an early return or a crash during
            // start-up still reports a stop event.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // Show STA native WinForms splash while doing authorization + telemetry init
            using (var splash = new SplashForm())
            {
                splash.Show();

                // Give the OS a moment to paint the splash
                var sw = System.Diagnostics.Stopwatch.StartNew();

                // Run the blocking authorization + telemetry work off the UI thread
                var bgTask = Task.Run(() => CheckAuthorizationAndInitializeTelemetry());

                // Keep splash visible at least 2 seconds and while work is pending
                while (sw.ElapsedMilliseconds < 2000 || !bgTask.IsCompleted)
                {
                    // DoEvents pumps the splash's messages so it paints while the main thread
                    // polls, and the 25 ms sleep keeps the loop from spinning. Example: a check
                    // that finishes in 0.5 s still leaves the splash up for the full 2 s, and one
                    // that takes 5 s keeps it up for 5 s.
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(25);
                }

                // The task has already completed, so this does not block. GetResult would rethrow
                // an exception unwrapped, though the check itself turns its failures into a false
                // result.
                var (authorized, reason, info) = bgTask.GetAwaiter().GetResult();
                sw.Stop();

                // Close splash before either showing message box or continuing
                splash.Close();
                // Returning here skips the try/finally below. On this path telemetry is not
                // disposed, and only the ProcessExit handler records the stop.
                if (!authorized)
                {
                    RichMessageBox.Show("Authorization Error", reason, MessageBoxIcon.Error);
                    return;
                }
                else
                {
                   // Server information is shown only to authorized users, before the main window
                   // exists.
                   if(!String.IsNullOrWhiteSpace(info))
                   {
                        RichMessageBox.Show("Message", info, MessageBoxIcon.Information);

                   }
                }
            }

            try
            {
                MyApplication myApplication = new();
                myApplication.Container.Register(
                    typeof(IFileDialogService), 
                    typeof(WindowsFormsFileDialogService),
                    null, true);
                myApplication.Container.Register(typeof(ICloseApplicationService), typeof(CloseApplicationService), null, true);
                myApplication.Container.Register(typeof(IClipBoardService), typeof(ClipBoardService), null, true);
                // This registers whatever the background check left in the field, so it depends on
                // the splash block above having waited for that work.
                myApplication.Container.RegisterInstance(telemetrySession);

                // Working area of the screen that contains (0,0), which is the primary monitor
                // minus the taskbar. It is the default window size.
                System.Drawing.Rectangle primaryMonitorCoords = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(0, 0));

                myApplication.ProcessCommandLineArguments(args);

                var appData = AppDataService.GetAppDataFilePath();
                AppDataService parserData;
                if (System.IO.File.Exists(appData))
                {
                    string jsonData = System.IO.File.ReadAllText(appData);
                    // A file holding the JSON literal null, or malformed JSON, falls back to
                    // default app data.
                    try
                    {
                        parserData = System.Text.Json.JsonSerializer
                            .Deserialize<AppDataService>(jsonData,
                                    new System.Text.Json.JsonSerializerOptions()
                                    {
                                        PropertyNameCaseInsensitive = true,
                                    });
                    }
                    catch (System.Text.Json.JsonException)
                    {
                        parserData = null;
                    }
                    if (parserData != null)
                    {
                        // Only data actually loaded from disk is pruned; a freshly created
                        // AppDataService needs no cleanup.
                        parserData.CleanUpRecentFiles();
                    }
                    else
                    {
                        parserData = new AppDataService();
                    }

                }
                else
                {
                    parserData = new AppDataService();
                }
                // Registered whether it was loaded or created, so anything resolving it always
                // gets an instance.
                myApplication.Container.RegisterInstance(parserData);

                uint screenWidth = (uint)primaryMonitorCoords.Width;
                uint screenHeight = (uint)primaryMonitorCoords.Height;

                var formState = System.Windows.Forms.FormWindowState.Maximized;
                // Saved dimensions win only when both are nonzero and the saved width differs from
                // the current working-area width. A saved width equal to the screen width counts
                // as no saved size and gives a maximized start. Example: with a 1920x1040 working
                // area and a saved 1280x720, the window opens normal at 1280x720.
                if ((parserData.ScreenWidth != 0 && parserData.ScreenHeight != 0
                    && parserData.ScreenWidth != screenWidth))
                {
                    screenWidth = parserData.ScreenWidth;
                    screenHeight = parserData.ScreenHeight;
                    formState = System.Windows.Forms.FormWindowState.Normal;
                }

                // Only shrink window size when starting with the default maximized window.
                if (formState == System.Windows.Forms.FormWindowState.Maximized)
                {
                    // Example: a 1920x1040 working area becomes 1440x780, the size passed to
                    // CreateWindow.
                    var reduceFactor = 0.75f;
                    screenWidth = (uint)(screenWidth * reduceFactor);
                    screenHeight = (uint)(screenHeight * reduceFactor);
                }

                // Create the Evergine WindowsSystem, the Graphics Context (DX11 in this example) and the main Window         
                WindowsSystem windowsSystem = new FormsWindowsSystem();
                myApplication.Container.RegisterInstance(windowsSystem);

                Window window = windowsSystem.CreateWindow(
                    myApplication.GetTitle(),
                    screenWidth,
                    screenHeight);

                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The resource name is built with nameof and resolves to
                // "Typhoon.Windows.appicon.ico". The casts below assume FormsWindowsSystem hands
                // out FormsWindow instances.
                var image = assembly.GetManifestResourceStream($"{nameof(Typhoon)}.{nameof(Windows)}.appicon.ico");
                (window as FormsWindow)!.NativeWindow.Icon = new System.Drawing.Icon(image);

                (window as FormsWindow)!.NativeWindow.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
                (window as FormsWindow)!.NativeWindow.WindowState = formState;
                (window as FormsWindow)!.NativeWindow.Height = Math.Max((int)screenHeight, 100);
                (window as FormsWindow)!.NativeWindow.Width = Math.Max((int)screenWidth, 480);
                // Called after the native window has its final state and size, because the swap
                // chain takes its dimensions from the window when it is created.
                ConfigureGraphicsContext(myApplication, window);

                myApplication.Container.Register(typeof(DragDropService), typeof(DragDropService), null, true);
                // Resolving builds the service with its constructor arguments from the container.
                // Initialize then hooks the drag events on the native form.
                myApplication.Container.Resolve<DragDropService>().Initialize(window as FormsWindow);

                var xaudioDevice = new XAudioDevice();
                myApplication.Container.RegisterInstance(xaudioDevice);

                // Started before Run, so the first frame's time also covers Initialize and scene
                // navigation. Later frames measure only the gap since the previous frame.
                System.Diagnostics.Stopwatch clockTimer = System.Diagnostics.Stopwatch.StartNew();
                windowsSystem.Run(
                    () =>
                    {
                        // Initialize and run the application         
                        myApplication.Initialize();

                        // Navigate to the main GameObject
                        myApplication.NavigateToMainScene();                        
                    },
                    () =>
                    {
                        // Game Loop
                        var frameTime = clockTimer.Elapsed;
                        // Restarting right after reading gives each frame its own interval rather
                        // than a running total.
                        clockTimer.Restart();
                        myApplication.UpdateFrame(frameTime);
                        myApplication.DrawFrame(frameTime);
                    });

                // Release resources
                myApplication.Finish();

                // Track application exit normally
                TrackApplicationExit();
            }
            catch (Exception ex)
            {
                // Track application exit with exception
                TrackApplicationExceptionExit("fatal_error", ex);

                // Track the exception
                _ = Task.Run(async () =>
                {
                    // Fire-and-forget: the rethrow below does not wait for this call.
                    await telemetrySession?.TrackErrorAsync("FATAL_ERROR",
                        "Application crashed during execution",
                        ex);
                });

                // Re-throw to maintain original behavior
                throw;
            }
            finally
            {
                // Flush and dispose telemetry
                telemetrySession?.Dispose();
                // The session is disposed before the API that created it.
                telemetryAPI?.Dispose();
            }
        }

        /// <summary>
        /// Also runs after Main has already called TrackApplicationExit and disposed telemetry. Any
        /// failure of that second call is swallowed inside the helper.
        /// </summary>
        private static void OnProcessExit(object? sender, EventArgs e)
        {
            TrackApplicationExit();
        }

        /// <summary>
        /// ExceptionObject need not be an Exception; then null is passed, and the ?. operators in
        /// TrackApplicationExceptionExit record a null message and type.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject as Exception;
            TrackApplicationExceptionExit("unhandled_exception", exception!);
            TrackApplicationExit();
        }

        /// <summary>
        /// Sends the stop event on a pool thread and waits at most 2 seconds, so a hung telemetry
        /// call cannot hold up exit longer than that. Errors inside the task and from Wait are both
        /// ignored.
        /// </summary>
        private static void TrackApplicationExit()
        {
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await telemetrySession?.TrackStopAsync();
                    }
                    catch
                    {
                    }
                }).Wait(TimeSpan.FromSeconds(2));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records an application_exit feature with the exit type, exception message and exception
        /// type name. For example, ("fatal_error", an InvalidOperationException) sends exit_type
        /// "fatal_error" and exception_type "InvalidOperationException". It uses the same 2-second
        /// bounded wait and swallowed errors as TrackApplicationExit.
        /// </summary>
        private static void TrackApplicationExceptionExit(string exitType, Exception exception)
        {
            try
            {
                var metadata = new
                {
                    exit_type = exitType,
                    exception_message = exception?.Message,
                    exception_type = exception?.GetType().Name
                };

                Task.Run(async () =>
                {
                    try
                    {
                        await telemetrySession?.TrackFeatureAsync("application_exit", metadata);
                    }
                    catch
                    {
                    }
                }).Wait(TimeSpan.FromSeconds(2));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns (allowed, reason, info). reason is empty when allowed; otherwise it is a
        /// multi-line message ending with a support line. info is the server's Information text or
        /// empty. The work runs on a dedicated STA thread that this method joins, so the calling
        /// Task.Run thread blocks until the HTTP call and telemetry setup finish.
        /// </summary>
        private static (bool allowed, string reason, string info) CheckAuthorizationAndInitializeTelemetry()
        {
            bool allowed = false;
            var reason = new System.Text.StringBuilder();
            reason.AppendLine("This machine is not authorized to run Typhoon.");
            reason.AppendLine();

            string info = string.Empty;

            Exception? error = null;
            var t = new System.Threading.Thread(() =>
            {
                try
                {
                    var authorizationAPI = new AuthorizationAPI();
                    var response = authorizationAPI.ValidateMachine().GetAwaiter().GetResult();
                    // Requires both a successful HTTP exchange and an explicit Authorized flag;
                    // missing Data counts as not authorized.
                    allowed = response.Success && (response.Data?.Authorized ?? false);

                    info = response.Data?.Information ?? string.Empty;

                    if (!allowed)
                    {
                        // Post sets Message to "OK" when it parsed a 200 or 204 reply, so "ok"
                        // means the server answered and Data.Reason explains the refusal. Any
                        // other text is an error body or an exception message.
                        if (string.IsNullOrEmpty(response.Message))
                        {
                            reason.AppendLine("No API Server response.");
                        }
                        else if (response.Message.ToLowerInvariant() == "ok")
                        {
                            reason.AppendLine($"{response.Data?.Reason}");
                        }
                        else
                        {
                            reason.AppendLine($"{response.Message}");
                        }
                    }

                    // Runs whether or not the machine is authorized. It has its own catch, so a
                    // telemetry failure does not fail the check.
                    InitializeTelemetry();
                }
                catch (Exception ex)
                {
                    error = ex;
                    // For example, a missing appsettings.json makes the AuthorizationAPI
                    // constructor throw, and that message ends up in the dialog shown to the user.
                    reason.AppendLine($"Exception:{ex.Message}");
                }
            });
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
            t.Join();

            if (error != null || !allowed)
            {
                reason.AppendLine("Contact support for more information.");
                return (false, reason.ToString(), info);
            }

            return (true, string.Empty, info);
        }

        private static void InitializeTelemetry()
        {
            try
            {
                // This is the same assembly version string that ValidateMachine sends to the
                // server.
                var version = typeof(MyApplication).Assembly.GetName().Version.ToString();
                var visibility = "prod";

                telemetryAPI = new Typhoon.Windows.Services.TelemetryAPI(
                    version,
                    MyApplication.GetMachineHash(),
                    visibility);

                telemetrySession = telemetryAPI.CreateSession();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to initialize telemetry: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates a DX11 device and a windowed, vsync'd swap chain sized to the window, with 8-bit
        /// RGBA color, 24-bit depth plus 8-bit stencil and no multisampling. The display is added
        /// to the presenter as "DefaultDisplay", and the context is registered so the rest of the
        /// app can resolve it.
        /// </summary>
        private static void ConfigureGraphicsContext(Application application, Window window)
        {
            // Create the graphics context and swapchain
            GraphicsContext graphicsContext = new DX11GraphicsContext();

            graphicsContext.CreateDevice();

            SwapChainDescription swapChainDescription = new SwapChainDescription()
            {
                SurfaceInfo = window.SurfaceInfo,
                Width = window.Width,
                Height = window.Height,
                ColorTargetFormat = PixelFormat.R8G8B8A8_UNorm,
                ColorTargetFlags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
                DepthStencilTargetFormat = PixelFormat.D24_UNorm_S8_UInt,
                DepthStencilTargetFlags = TextureFlags.DepthStencil,
                SampleCount = TextureSampleCount.None,
                IsWindowed = true,
                RefreshRate = 60,
            };
            SwapChain swapChain = graphicsContext.CreateSwapChain(swapChainDescription);
            swapChain.VerticalSync = true;

            // Creates the presenter
            var graphicsPresenter = application.Container.Resolve<GraphicsPresenter>();

            // Creates our main display
            Display display = new Display(window, swapChain);
            graphicsPresenter.AddDisplay("DefaultDisplay", display);

            // Register the graphics context            
            application.Container.RegisterInstance(graphicsContext);
        }
    }
}
