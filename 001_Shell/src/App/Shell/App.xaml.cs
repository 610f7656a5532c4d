/*
 * Sets up the WPF application and holds the version values that other code reads through static
 * members. The constructor hooks exception logging for the whole AppDomain, shows the splash
 * screen, starts brz on a thread-pool thread, creates a six-hour timer whose tick calls brz, and
 * sets the start window URI. OnStartup then resets the primary config and ROM version and fills
 * them from a JSON file when that file exists. These static fields are shared by OnStartup, brz
 * and every reader. OnApplicationStartup registers the settings service before it creates the main
 * view model kept in application resources.
 */
using CommonServiceLocator;
using Newtonsoft.Json;
using SoldeNiaTools.Extras.IOC;
using SoldeNiaTools.Helpers;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;
using SoldeNiaTools.SubCUI.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class MainApplication : System.Windows.Application
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so brz
        /// runs there when the timer fires.
        /// </summary>
        readonly DispatcherTimer updateTimer;
        private static string primaryConfig;
        private static string romVersion;

        /// <summary>
        /// Stays at the enum default until OnStartup sets it from Deploy.GetDeploymentEnvironment.
        /// </summary>
        private static SoldeNiaTools.Enums.DeploymentEnvironments deploymentEnvironment = default;

        public MainApplication()
        {
            // Sends exceptions from any thread in this AppDomain to OnUnhandledException for
            // logging. Handling this event does not stop the process from ending.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

            SplashScreenHelper.Show();


            // Runs on a thread-pool thread, so the file read does not block the constructor.
            Task.Run(() => { brz(); });


            updateTimer = new DispatcherTimer();
			updateTimer.Interval = TimeSpan.FromHours(6);
			// Each tick reads the version file again through brz.
			updateTimer.Tick += (a, b) => { brz(); };

            StartupUri = new Uri(ResourceStrings.agp(222101396), UriKind.Relative);
        }

        public static SoldeNiaTools.Enums.DeploymentEnvironments DeploymentEnvironment { get => deploymentEnvironment; private set => deploymentEnvironment = value; }

        private static readonly string appTitle = ResourceStrings.agp(222101082);
        private static string appKey = ResourceStrings.agp(222101036);

        public static string GetPrimaryConfig() { return primaryConfig; }
        public static void SetPrimaryConfig(string b) { primaryConfig = b; }

        public static string RomVersion { get => romVersion; set => romVersion = value; }

        public static string GetAppTitle()
        {
            return appTitle;
        }

        public static string AppKey { get => appKey; private set => appKey = value; }

        protected override void OnStartup(StartupEventArgs e)
        {
            DeploymentEnvironment = SoldeNiaTools.Helpers.Deploy.GetDeploymentEnvironment();
            // Reset to empty so that both values are empty rather than null when the file is
            // absent.
            SetPrimaryConfig(string.Empty);
            RomVersion = string.Empty;
            if (System.IO.File.Exists(ResourceStrings.agp(222101042)))
            {
                // Unlike brz, the indexer lookups below throw KeyNotFoundException if either key
                // is missing from the file.
                var lcd = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(ResourceStrings.agp(222101042)));
                SetPrimaryConfig(lcd[ResourceStrings.agp(222101014)]);
                RomVersion = lcd[ResourceStrings.agp(222101477)];
            }
            // The start window is created after this override returns, so it is brought forward
            // once the dispatcher is idle.
            base.OnStartup(e);
            
            Dispatcher.BeginInvoke(new Action(() => BringToFront(System.Diagnostics.Process.GetCurrentProcess())), DispatcherPriority.ApplicationIdle);
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            SystemCommandHelper.KillAllProcesses(ResourceStrings.agp(222101492), true);
            SystemCommandHelper.KillAllProcesses(ResourceStrings.agp(222101450), true);
        }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            // Makes ServiceLocator.Current resolve through SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SubCXDoc settingsDocument = new SubCXDoc(ResourceStrings.agp(222101460), false);
            // The factory returns the one captured document, so every resolve of ISettingsService
            // gives the same instance.
            SimpleIoc.Default.Register<ISettingsService>(()=>settingsDocument);
            
            // PulseView reads the main view model from here, so it is created once the settings
            // service it resolves is registered.
            Resources[ResourceStrings.agp(222089460)] = new MainViewModel();
        }

        /// <summary>
        /// Re-reads the required app and ROM versions from the version file, so a file replaced
        /// while the program runs is picked up by the next camera version check. A missing file or
        /// key leaves the known values as they are.
        /// </summary>
        private void brz()
        {
            if (!System.IO.File.Exists(ResourceStrings.agp(222101042))) return;
            var lcd = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(ResourceStrings.agp(222101042)));
            if (lcd.TryGetValue(ResourceStrings.agp(222101014), out var config)) SetPrimaryConfig(config);
            if (lcd.TryGetValue(ResourceStrings.agp(222101477), out var rom)) RomVersion = rom;
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private void BringToFront(Process process)
        {
            SetForegroundWindow(process.MainWindowHandle);
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Writes the exception object's ToString text as an Error entry under the event source
            // named by the resource string.
            EventLog.WriteEntry(ResourceStrings.agp(222101432), e.ExceptionObject.ToString(),EventLogEntryType.Error);
        }
    }
}
