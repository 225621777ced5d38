/*
 * Hosts the WPF launcher process. The constructor builds the configuration, a Serilog-backed
 * logger factory and a global exception handler before anything else runs. OnStartup registers
 * localization resources, fills a DryIoc-backed service container, and then either runs a
 * command-line request or opens the main window. One argument goes to StartProjectCommand and
 * several go to LegacyCliService; both paths then call Close, whose isClosing flag stops the main
 * window from starting. The instance registers itself as IAppService, so services reach dialogs,
 * theming, navigation and the clipboard through it; ApplyTheme and NavigateToAsync need
 * ServiceProvider, which exists only once OnStartup has built it.
 */
namespace Evergine.Editor.Launcher
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Markup;
    using DryIoc.Microsoft.DependencyInjection;
    using Evergine.Editor.Launcher.Commands;
    using Evergine.Editor.Launcher.Dialogs;
    using Evergine.Editor.Launcher.Services;
    using Evergine.Editor.Launcher.ViewModels;
    using Evergine.Editor.WPF.Toolkit.Controls.MessageBox;
    using Evergine.Editor.WPF.Toolkit.Helpers;
    using Evergine.Editor.WPF.Toolkit.Helpers.Theming;
    using Evergine.Editor.WPF.Toolkit.Localization;
    using Evergine.Project;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Serilog;

    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App : Application, IAppService
    {
        /// <summary>
        /// Set by Close; OnStartup reads it after a command-line run so that neither the main
        /// window nor the updater is started once shutdown has been requested.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// Created in the constructor and later registered as the LauncherConfiguration singleton,
        /// so services and ApplyTheme read this same settings object; its FolderPath also decides
        /// where log files go.
        /// </summary>
        private LauncherConfiguration configuration;
        /// <summary>
        /// Built before the container exists so logging works during construction; the same factory
        /// is later registered as the ILoggerFactory singleton.
        /// </summary>
        private ILoggerFactory logginFactory;
        private ILogger<App> logger;
        private GlobalExceptionHandler globalHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            // Order matters: the logger factory reads the configuration's FolderPath, and the
            // exception handler needs the logger, so each step depends on the one before.
            this.configuration = new LauncherConfiguration();
            this.logginFactory = this.CreateLoggerFactory(this.configuration);
            this.logger = this.logginFactory.CreateLogger<App>();
            this.globalHandler = new GlobalExceptionHandler(this, this.logger);
        }

        /// <summary>
        /// Invokes on exit event.
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// Gets a reference to the fully initialized <see cref="App"/>.
        /// </summary>
        public static new App Current
        {
            // Hides the base property so callers get the typed App without a cast of their own;
            // the cast assumes the running application object is this class.
            get
            {
                return (App)Application.Current;
            }
        }

        /// <summary>
        /// Gets the dependency injection service provider.
        /// </summary>
        public IServiceProvider ServiceProvider { get; private set; }

        /// <inheritdoc cref="Application.OnStartup(StartupEventArgs)"/>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Both resource managers are registered before any window is created, so launcher and
            // toolkit strings can be looked up from the first view onwards.
            Localizer.Register(Evergine.Editor.Launcher.Properties.Resources.ResourceManager);
            Localizer.Register(Evergine.Editor.WPF.Toolkit.Properties.Resources.ResourceManager);

            // Check associated proccess id
            var appModelId = WinServices.GetModelAppId();

            // Set the current culture language for all app elements.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Create dependency injection services collection.
            var services = new ServiceCollection();
            // Registering the existing instances, rather than letting the container build new
            // ones, keeps the configuration and logger factory from the constructor shared by
            // every service.
            services.AddSingleton<LauncherConfiguration>(this.configuration);

            services.AddSingleton<ILoggerFactory>(this.logginFactory);
            // AddLogging only tries to add its own factory, so the Serilog-backed one registered
            // above is kept while ILogger<T> support is added.
            services.AddLogging();

            // Registered both as IAppService and as Application, so services needing dialogs,
            // navigation or the dispatcher all receive this same object.
            services.AddSingleton<IAppService>(this);
            services.AddSingleton<Application>(this);
            services.AddSingleton<ProjectsService>();
            // A factory is used because AppModelId and LauncherPath are runtime values: the model
            // id read above and the full path of the running executable.
            services.AddSingleton<ProjectStartService>(x => new ProjectStartService(x.GetRequiredService<ProjectsService>())
            {
                AppModelId = appModelId,
                LauncherPath = Process.GetCurrentProcess().MainModule.FileName,
            });
            services.AddSingleton<RecentProjectsService>();
            services.AddSingleton<ConverterService>();
            services.AddSingleton<TemplatesService>();

            services.AddTransient<TrySampleService>();
            services.AddSingleton<LegacyCliService>();
            services.AddSingleton<UpdaterService>();
            services.AddSingleton<EvergineSourcesService, DefaultEvergineSourcesService>();
            services.AddSingleton<EvergineVersionService>();
            services.AddSingleton<EvergineAddOnsService>();
            services.AddSingleton<LauncherResourcesService>();

            // Main ViewModel must be initialized and as singleton
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<NameValueCollection>(ConfigurationManager.AppSettings);

            // Page view models are transient, so each resolution creates a new instance, while
            // MainViewModel stays single.
            services.AddTransient<ProjectsViewModel>();
            services.AddTransient<LearningViewModel>();
            services.AddTransient<SamplesViewModel>();
            services.AddTransient<SupportViewModel>();
            services.AddTransient<VersionsViewModel>();
            services.AddTransient<SourcesViewModel>();

            services.AddTransient<CreateProjectViewModel>();
            services.AddTransient<ProjectInstallViewModel>();

            services.AddTransient<StartProjectCommand>();

            services.AddTransient<OpenProjectCommand>();
            services.AddTransient<InstallVersionCommand>();
            services.AddTransient<DownloadSampleCommand>();

            // Dialog view models are transient; NavigateToAsync resolves a new one when none is
            // passed and disposes it after the dialog closes if it implements IDisposable.
            services.AddTransient<SampleDownloadDialogViewModel>();
            services.AddTransient<UserConfirmationForSuggestionsDialogViewModel>();

            // Create service provider.
            var container = new DryIoc.Container().WithDependencyInjectionAdapter(services);
            // From here on ServiceProvider is set; ApplyTheme and NavigateToAsync resolve services
            // through it.
            this.ServiceProvider = container.BuildServiceProvider();

            // Run CLI command and close or show main window.
            if (e.Args?.Length == 1)
            {
                // Keeps the process alive until Close is called, so windows the awaited command
                // opens and closes do not end the application on their own.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // With exactly one argument, StartProjectCommand runs with it, then Close sets
                // isClosing and the checks below skip the main window and updater.
                await this.ServiceProvider.GetRequiredService<StartProjectCommand>().ExecuteAsync(e.Args[0]);
                this.Close();
            }

            // After the one-argument branch, Length > 1 is false, so at most one of the two
            // command-line branches runs.
            if (e.Args?.Length > 1)
            {
                var arguments = new LegacyCliService.ProgramArguments(e.Args);
                await this.ServiceProvider.GetRequiredService<LegacyCliService>().ExecuteAsync(arguments);
                this.Close();
            }

            if (!this.isClosing)
            {
                // Set before base.OnStartup so WPF loads MainWindow.xaml as the startup window;
                // with no arguments nothing has been awaited yet, so this still runs inside the
                // startup call.
                this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

                base.OnStartup(e);
            }

            // Only an empty argument array initializes the updater; a null Args makes every length
            // comparison above and here false, so the window opens but the updater is skipped.
            if ((e.Args?.Length == 0) && !this.isClosing)
            {
                this.ServiceProvider.GetRequiredService<UpdaterService>().Initialize();
            }
        }

        /// <inheritdoc cref="IAppService.Close"/>
        public void Close()
        {
            // The flag is set before Shutdown so that OnStartup, resuming after its awaited
            // command, sees it and skips showing the main window.
            this.isClosing = true;
            base.Shutdown();
        }

        /// <inheritdoc cref="Application.OnExit(ExitEventArgs)"/>
        protected override void OnExit(ExitEventArgs e)
        {
            // Raised before the base exit handling, including when Close ends a command-line run.
            this.OnClose?.Invoke(this, EventArgs.Empty);

            base.OnExit(e);
        }

        /// <inheritdoc />
        public void ShowDialog(string title, string message)
        {
            // Routed through App.Current so the message box gets the same theme dictionaries as
            // the rest of the launcher.
            static void ApplyThemeAction(FrameworkElement x)
            {
                App.Current.ApplyTheme(x);
            }

            this.RunOnMainWindowDispatcher(() =>
            {
                return CustomMessageBox.Show(
                    this.MainWindow,
                    message,
                    title,
                    MessageBoxButton.OK,
                    applyTheme: ApplyThemeAction);
            });
        }

        /// <inheritdoc />
        public void CloseBaseDialogs()
        {
            // Only windows of type BaseDialog are closed; the main window and any other windows
            // stay open.
            for (int i = 0; i < App.Current.Windows.Count; i++)
            {
                if (App.Current.Windows[i] is BaseDialog dialog)
                {
                    dialog.Close();
                }
            }
        }

        /// <inheritdoc />
        public bool ShowDialogYesNo(string title, string message)
        {
            static void ApplyThemeAction(FrameworkElement x)
            {
                App.Current.ApplyTheme(x);
            }

            return this.RunOnMainWindowDispatcher(() =>
            {
                // Returns true only for Yes; any other way of closing the box counts as false.
                return CustomMessageBox.Show(
                    this.MainWindow,
                    message,
                    title,
                    MessageBoxButton.YesNo,
                    applyTheme: ApplyThemeAction) == MessageBoxResult.Yes;
            });
        }

        /// <inheritdoc />
        public bool ShowDialogOkCancel(string title, string message)
        {
            static void ApplyThemeAction(FrameworkElement x)
            {
                App.Current.ApplyTheme(x);
            }

            return this.RunOnMainWindowDispatcher(() =>
            {
                // Only OK yields true; Cancel or dismissing the box returns false.
                return CustomMessageBox.Show(
                    this.MainWindow,
                    message,
                    title,
                    MessageBoxButton.OKCancel,
                    icon: MessageBoxImage.Information,
                    applyTheme: ApplyThemeAction) == MessageBoxResult.OK;
            });
        }

        /// <summary>
        /// Dispatcher.Invoke runs the function synchronously on the UI thread and returns its
        /// value, so a caller on a worker thread blocks until the user answers.
        /// </summary>
        private T RunOnMainWindowDispatcher<T>(Func<T> action)
        {
            return this.Dispatcher.Invoke<T>(() =>
            {
                var mainWindow = this.MainWindow;
                // Before a main window exists, for example during a command-line run, the function
                // runs directly on the application dispatcher.
                if (mainWindow == null)
                {
                    return action();
                }

                return mainWindow.Dispatcher.Invoke<T>(() => action());
            });
        }

        /// <inheritdoc />
        public string SelectFolderDialog(Guid? dialogIdentifier = default)
        {
            // The chosen folder is returned only when ShowDialog returns true; cancelling or
            // closing yields null, and the dialog is disposed either way.
            using (var dialog = new OpenFolderDialog(dialogIdentifier))
            {
                bool? result = dialog.ShowDialog(this.MainWindow);
                if (result == true)
                {
                    return dialog.Folder;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public void SetFileInClipboard(string path)
        {
            Clipboard.SetText(path);
        }

        /// <inheritdoc />
        public Task NavigateToAsync<T>(T viewModel = null, object parameter = null)
            where T : class, INavigationViewModel
        {
            // Dialog view models open in a modal BaseDialog here; any other navigation view model
            // is passed on to MainViewModel's NavigateToAsync.
            if (typeof(T).IsAssignableTo(typeof(IDialogViewModel)))
            {
                // A passed instance is used when it implements IDialogViewModel; otherwise a new
                // one is resolved from the container.
                var dialogViewModel = viewModel as IDialogViewModel ?? this.ServiceProvider.GetService<T>() as IDialogViewModel;
                var dialog = new BaseDialog();
                dialog.DataContext = dialogViewModel;
                // WPF makes the first window created the MainWindow when none exists, so the new
                // dialog may be MainWindow itself; a window cannot own itself, so Owner is then
                // left null.
                dialog.Owner = this.MainWindow != dialog ? this.MainWindow : null;
                dialog.SetCloseVisibility(dialogViewModel.AllowsClosing);

                // InitializeAsync is started but not awaited, so the dialog opens while
                // initialization may still be running.
                dialogViewModel.InitializeAsync(parameter);

                void ForceClose(object sender, EventArgs e) => dialog.Close();

                // Lets the view model close its dialog by raising CloseRequested; it must be
                // attached before ShowDialog, which blocks until the dialog closes.
                dialogViewModel.CloseRequested += ForceClose;
                dialog.ShowDialog();

                (dialogViewModel as IDisposable)?.Dispose();

                // Detached after the dialog has closed, so later CloseRequested events no longer
                // reach the finished dialog.
                dialogViewModel.CloseRequested -= ForceClose;

                // The task is already complete, but it is only returned after the modal dialog has
                // closed.
                return Task.CompletedTask;
            }

            return this.ServiceProvider.GetService<MainViewModel>().NavigateToAsync<T>(viewModel, parameter);
        }

        /// <inheritdoc />
        public string GetLastOrDefaultProjectDirectory(Guid? dialogIdentifier = default)
        {
            // The dialog is created only to read its InitialFolder and is disposed without being
            // shown.
            using (var dialog = new OpenFolderDialog(dialogIdentifier))
            {
                return dialog.InitialFolder;
            }
        }

        /// <inheritdoc />
        public void ApplyTheme()
        {
            this.ApplyTheme(null);
        }

        /// <inheritdoc />
        public void ApplyTheme(object element)
        {
            var darkThemeUri = new Uri("pack://application:,,,/Evergine.Editor.WPF.Toolkit;component/Themes/Modern/Colors/Dark.xaml", UriKind.Absolute);
            var lightThemeUri = new Uri("pack://application:,,,/Evergine.Editor.WPF.Toolkit;component/Themes/Modern/Colors/Light.xaml", UriKind.Absolute);
            var baseThemeUri = new Uri("pack://application:,,,/Evergine.Editor.WPF.Toolkit;component/Themes/Modern/Theme.xaml", UriKind.Absolute);

            // Every theme pairs the shared Modern base dictionary with one colour dictionary.
            var baseTheme = new Theme("Modern", baseThemeUri);
            Theme colorsTheme = null;
            // Compared in lower case: "light" picks the light colours, and any other value,
            // including "dark", falls back to the dark colours.
            switch (this.ServiceProvider.GetRequiredService<LauncherConfiguration>().Settings.LauncherTheme.ToLowerInvariant())
            {
                case "light":
                    colorsTheme = new Theme("Modern", lightThemeUri);
                    break;
                case "dark":
                default:
                    colorsTheme = new Theme("Modern", darkThemeUri);
                    break;
            }

            // A FrameworkElement, such as a message box window, is themed on its own; null or any
            // other object themes the whole application.
            if (element is FrameworkElement fel)
            {
                ThemeManager.ApplyTheme(fel, baseTheme, colorsTheme);
            }
            else
            {
                ThemeManager.ApplyTheme(this, baseTheme, colorsTheme);
            }
        }

        /// <inheritdoc />
        public void OpenUri(string uri)
        {
            // UseShellExecute makes the shell open the string with its associated handler, such as
            // the default browser for a web address.
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }

        private ILoggerFactory CreateLoggerFactory(LauncherConfiguration configuration)
        {
            // Serilog's rolling file sink inserts the period into this name before the extension,
            // giving one file per month under the configuration folder's logs directory.
            var logsfile = Path.Combine(configuration.FolderPath, "logs", "log-.log");
            var template = "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] [{SourceContext:l}] {Message}{NewLine}{Exception}";
            // Verbose keeps every event, written to debug output and to the file with the same
            // template; each file is capped at 1_073_741_824 bytes (1 GiB), and 31 files are
            // retained.
            var logger = new LoggerConfiguration()
                .MinimumLevel
                .Verbose()
                .Enrich
                .FromLogContext()
                .WriteTo
                .Debug(outputTemplate: template)
                .WriteTo
                .File(logsfile, outputTemplate: template, fileSizeLimitBytes: 1_073_741_824, rollingInterval: RollingInterval.Month, retainedFileCountLimit: 31)
                .CreateLogger();

            // Wraps the Serilog logger in a Microsoft.Extensions.Logging factory so ILogger<T>
            // calls end up in Serilog.
            return new LoggerFactory().AddSerilog(logger);
        }
    }
}
