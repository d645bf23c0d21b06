using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace HelloDoor
{
    /// <summary>
    /// The start: behind the licence check it reads the settings and the look of the configured
    /// layout, signs in to the client, opens the door when staff send its command, and restarts
    /// when settings.xml changes.
    /// </summary>
    public partial class App : Application
    {
        private LyncManager lyncManager;
        private FileWatcher settingsWatcher;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            log4net.Config.XmlConfigurator.Configure();

            string appName = ConfigurationManager.AppSettings["appName"];
            string productFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LicenseProductFile"]);
            Tuple<bool, string> license = LicenseManager.verifyActivation(appName, ConfigurationManager.AppSettings["LicenseProductID"], productFile);
            if (!license.Item1)
            {
                LoggingManager.log.Error(license.Item2);
                MessageBox.Show(license.Item2, appName);
                Shutdown();
                return;
            }
            LoggingManager.log.Info(license.Item2);

            AppSettings settings = new SettingsManager().Read();
            if (settings.TabInterface)
            {
                Resources["TabControlSetting"] = new TabInterfaceManager("TabInterface.xml").Read();
            }
            else if (settings.DirectoryInterface)
            {
                Resources["DirectoryControlSetting"] = new DirectoryInterfaceManager("DirectoryInterface.xml").Read();
                Resources["DirectoryLookupManager"] = new DirectoryLookupManager();
            }
            else
            {
                Resources["ControlSetting"] = new InterfaceManager("Interface.xml").Read();
            }

            lyncManager = new LyncManager(settings.OpenRelays, settings.CallTimeoutInMilliSeconds, settings.AutoAnswer, settings.IsVideoCall);
            lyncManager.SignInCompleted += (signedIn, args) => LoggingManager.log.Info("Signed in: " + signedIn + ", " + args.Code + ", " + args.LyncEventMsg);
            lyncManager.LostNetworkConnection += args => LoggingManager.log.Warn(args.LyncEventMsg);
            lyncManager.CallCompleted += () => LoggingManager.log.Info("Call completed.");
            lyncManager.IMReceived += (sender, args, url) => Task.Run(() => OpenDoor(url));
            lyncManager.IsLoggedIn(settings.Username, settings.WindowsUsername, settings.Password);

            settingsWatcher = new FileWatcher("settings.xml", false);
            settingsWatcher.SettingFileChanged += Restart;
            settingsWatcher.RenamedFile += Restart;
            settingsWatcher.CreateFileWatcher();
        }

        /// <summary>
        /// The GET request to the relay's web service opens the door. The URL is kept out of the
        /// log, as it is kept encrypted in the settings.
        /// </summary>
        private static void OpenDoor(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    LoggingManager.entrylog.Info("Door relay answered: " + client.DownloadString(url));
                }
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Door relay request failed: " + ex.Message);
            }
        }

        /// <summary>Starts the program again, so that the changed settings are read.</summary>
        private void Restart()
        {
            Dispatcher.Invoke(() =>
            {
                Process.Start(ResourceAssembly.Location);
                Shutdown();
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (lyncManager != null)
                lyncManager.ShutClientDown();
            base.OnExit(e);
        }
    }
}
