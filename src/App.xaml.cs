/*
 * Starts the application as a single elevated instance, registers the services it uses and runs
 * the main window. Main first claims a single-instance name. A non-administrator launch starts an
 * elevated copy and then exits. An elevated launch builds the service container, loads application
 * resources and then resolves and shows MainWindow. RestartApplication saves a flag that the next
 * process reads in ConfigureServices, before any service is registered. The tray helpers hide and
 * restore the same MainWindow, and a second launch reaches the first instance through
 * SignalExternalCommandLineArgs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using CalmeRel.Controllers;
using CalmeRel.Drivers;
using CalmeRel.EndpointFinders;
using CalmeRel.Libraries;
using CalmeRel.Libraries.Helpers;
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Repositories;
using CalmeRel.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Shell;
using Application = System.Windows.Application;

namespace CalmeRel
{
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Created in Main after the App object and before InitializeComponent; the static field
        /// keeps a reference for the process lifetime.
        /// </summary>
        private static WindowExceptionHandler _exceptionHandler;
        /// <summary>
        /// In-process flag only; the persisted setting with the same name is what carries the
        /// restart into the next process.
        /// </summary>
        public static bool IsRestarting = false;

        /// <summary>
        /// Null until Main builds it, so any resolve before that point fails.
        /// </summary>
        public static IServiceProvider ServiceProvider;

        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public static string VersionString
        {
            get { return $"{Version.Major}.{Version.Minor}.{Version.Build}"; }
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            // RestartApplication sets this; the new process clears and saves it first, so only the
            // launch right after a restart blocks for 3000 ms before registering services.
            if (global::CalmeRel.Properties.Settings.Default.IsRestarting)
            {
                global::CalmeRel.Properties.Settings.Default.IsRestarting = false;
                global::CalmeRel.Properties.Settings.Default.Save();
                System.Threading.Thread.Sleep(3000);
            }

            services.AddMemoryCache();

            // Default rows passed to AddDefaultSettings; Ids 1 to 11 are fixed and distinct, and
            // each initial value sets a type: 0L long, 0 int, false bool, null for text.
            List<Setting> settings = new List<Setting>()
            {
                new Setting("Username", null) { Id = 1 },
                new Setting("Password", null) { Id = 2 },
                new Setting("LastSyncDateTime", 0L) { Id = 3 },
                new Setting("ProtocolSelectionType", 0) { Id = 4 },
                new Setting("KillSwitchEnabled", false) { Id = 5 },
                new Setting("ThemeSelectionType", 0) { Id = 6 },
                new Setting("Theme", 0) { Id = 7 },
                new Setting("Language", null) { Id = 8, Value = null },
                new Setting("LastConnectedServiceId", 0L) { Id = 9 },
                new Setting("LastConnectedServerId", 0L) { Id = 10 },
                new Setting("LastConnectedServerCountryCode", null) { Id = 11 },
            };

            services.AddLiteDb(options =>
                {
                    options.FilePath = Path.Combine(Config.WorkingDirectory, "Settings.db");
                    options.Password = "<database-password>";
                })
                .AddDefaultSettings(settings);

            // Singletons share one instance for the container's life, transients are new per
            // resolve; a singleton that takes a transient keeps that one instance.
            services.AddSingleton<IServerRepository, ServerRepository>();
            services.AddTransient<ILocalSettingRepository, LocalSettingRepository>();
            services.AddSingleton<IServerSettingRepository, ServerSettingRepository>();

            services.AddSingleton<IServiceRepository, ServiceRepository>();
            services.AddTransient<IPlanRepository, PlanRepository>();
            services.AddTransient<ILinkRepository, LinkRepository>();
            services.AddTransient<ITagRepository, TagRepository>();
            services.AddSingleton<IMessageRepository, MessageRepository>();
            services.AddTransient<IEndpointRepository, EndpointRepository>();
            services.AddTransient<IUserRepository, UserRepository>();
            services.AddTransient<ISoftwareUpdateRepository, SoftwareUpdateRepository>();

            services.AddSingleton<IFlurlService, FlurlService>();
            services.AddSingleton<IApiService, ApiService>();

            services.AddSingleton<IApiController, ApiController>();

            services.AddTransient<IDriverManagerService, DriverManagerService>();
            services.AddSingleton<IClientService, ClientService>();
            // Five IService registrations: resolving IEnumerable<IService> yields all five in this
            // order, while resolving a single IService yields the last, CiscoService.
            services.AddSingleton<IService, OpenVpnService>();
            services.AddSingleton<IService, ShadowSocksService>();
            services.AddSingleton<IService, TrojanService>();
            services.AddSingleton<IService, VpnService>();
            services.AddSingleton<IService, CiscoService>();
            services.AddSingleton<IDriverInfo, TapDriver>();
            services.AddSingleton<IEndpointFinder, GoogleSheetsEndpointFinder>();
            services.AddSingleton<IConnectionService, ConnectionService>();
            services.AddSingleton<IThemeManagerService, ThemeManagerService>();
            services.AddSingleton<ILanguageManagerService, LanguageManagerService>();
            services.AddSingleton<IMessageService, MessageService>();

            services.AddSingleton<IUserManagerService, UserManagerService>();

            services.AddSingleton<ISoftwareUpdateService, SoftwareUpdateService>();

            // Singleton, so the instance Main shows is the one any later resolve returns.
            services.AddSingleton<MainWindow>();

        }

        /// <summary>
        /// Order matters: the saved flag must exist before Restart launches the new process, and
        /// Shutdown then ends this one.
        /// </summary>
        public static void RestartApplication()
        {
            IsRestarting = true;
            global::CalmeRel.Properties.Settings.Default.IsRestarting = true;
            global::CalmeRel.Properties.Settings.Default.Save();
            System.Windows.Forms.Application.Restart();
            Current.Shutdown();
        }

        [STAThread]
        public static void Main()
        {
            // Returns false when another instance already holds the name; Main then does nothing
            // further.
            if (SingleInstance<App>.InitializeAsFirstInstance("CalmeRel.Windows"))
            {
                // The "runas" verb needs UseShellExecute; after starting the copy, or showing the
                // message when the start throws, this process falls out of Main and ends.
                if (!IsAdministrator())
                {
                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.UseShellExecute = true;
                    proc.FileName = Assembly.GetEntryAssembly().CodeBase;
                    proc.Verb = "runas";
                    try
                    {
                        Process.Start(proc);
                    }
                    catch
                    {
                        MessageBox.Show(
                            "This application requires elevated credentials in order to operate correctly!");
                    }
                }
                else
                {
                    // The container is built before App exists, so the window and its dependencies
                    // can all be resolved from it.
                    ServiceCollection services = new ServiceCollection();
                    ConfigureServices(services);
                    ServiceProvider = services.BuildServiceProvider();

                    // Makes relative paths resolve against the executable's folder however the
                    // process was started.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                    App app = new App();
                    _exceptionHandler = new WindowExceptionHandler();

                    // Resources load first; MainWindow is constructed only at the GetService call
                    // below, after them.
                    app.InitializeComponent();
                    var mainWindow = ServiceProvider.GetService<MainWindow>();
                    app.MainWindow = mainWindow;
                    mainWindow.Show();
                    // Run blocks until shutdown; Cleanup then releases the single-instance name.
                    app.Run();

                    SingleInstance<App>.Cleanup();
                }
            }
        }

        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void SendToTray()
        {
            // Also covers a null or different main window by doing nothing.
            if (!(Current.MainWindow is MainWindow mainWindow))
                return;

            // The window is only hidden, not closed, so ShowWindow can bring back the same
            // instance.
            mainWindow.ShowInTaskbar = false;
            mainWindow.Hide();
        }

        public static void ShowWindow()
        {
            if (!(Current.MainWindow is MainWindow mainWindow))
                return;

            // Restores a minimized window first, since Show alone would leave it minimized.
            if (mainWindow.WindowState == WindowState.Minimized)
                mainWindow.WindowState = WindowState.Normal;

            mainWindow.ShowInTaskbar = true;
            mainWindow.Show();
            mainWindow.Focus();
            mainWindow.Activate();
        }

        /// <summary>
        /// Runs in the first instance when another launch occurs; the arguments are ignored and it
        /// always returns false.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            ShowWindow();

            return false;
        }
    }
}
