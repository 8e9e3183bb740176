/*
 * Starts the network monitor as a single instance, gated by a license check on an XML file beside
 * the executable. Only when that check returns the expected value does Main build App. The App
 * constructor then fills the shared public statics in order: the background image, the splash
 * screen, the log, the saved monitor data, the language strings and the root view model. Main
 * always finishes by closing the log and releasing the instance claim.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.IO;
using Logger;
using Microsoft.Shell;

namespace NetworkManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstanceApp
    {
        /// <summary>
        /// Name passed to SingleInstance; when a later launch finds this name already claimed, its
        /// Main returns at once.
        /// </summary>
        private const string Unique = "TallaRo";


        public static readonly CLogger SlaLog = new CLogger();
        public static readonly string Logpath = Environment.ExpandEnvironmentVariables("%ProgramData%\\Lanritia\\TallaRo\\");
        public const string Logfilename = "SLALog.log";
        public static string ExePath = Assembly.GetExecutingAssembly().Location;

        public static string Background;
        public static NetMonData Mydata;

        public static RootViewModel Rvm;
        public static SplashScreen Mysplash;

        public static Garralor.Localization.ILocalization Languages;

        public App() {

            // The folder is the executable path cut at its last backslash, so
            // C:\Apps\NetworkManager.exe gives C:\Apps\background.png; Background stays null when
            // that file is absent.
            if (File.Exists(ExePath.Substring(0, ExePath.LastIndexOf("\\", StringComparison.Ordinal)) + "\\background.png"))
            {
                Background = ExePath.Substring(0, ExePath.LastIndexOf("\\", StringComparison.Ordinal)) + "\\background.png";
            }
            else
            {
                Background = null;
            }


            Mysplash = new SplashScreen("Resources\\Cloud Checkmark Blue (White BG).png");
            // Passing false means the splash does not close itself; it stays up until other code
            // closes it.
            Mysplash.Show(false);


            // The folder must exist before the log is initialized inside it.
            if (!Directory.Exists(Logpath))
            {
                Directory.CreateDirectory(Logpath);
            }

            SlaLog.Initialize(Logpath, Logfilename, 5);

            Mydata = NetMonStorage.LoadNetMonData();

            Languages = new Garralor.Localization.Localization();
            Languages.PopulateLanguageData(Assembly.GetExecutingAssembly().GetManifestResourceStream("NetworkManager.Languages.xml"));
            Rvm = new RootViewModel();
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Current.MainWindow.WindowState = WindowState.Normal;
            return true;
        }

        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                try
                {
                    var thexepath = Assembly.GetExecutingAssembly().Location;

                    int intResult = 0;

                    string myInstantPlusDir = thexepath.Substring(0, thexepath.LastIndexOf("\\")) + "\\TallaRo.xml";

                    intResult = com.softwarekey.ClientLib.InstantPLUS.Ip2LibManaged.CallInstantPLUS(0, "YOUR_INSTANTPLUS_ENVELOPE_KEY", myInstantPlusDir);

                    // Only this exact result builds and runs App; any other value shuts down
                    // without creating it.
                    if (30946 != intResult)
                    {
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        App app = new App();
                        app.InitializeComponent();
                        SlaLog.LogInformation("Lanritia ICM Started");
                        app.Run();
                    }
                }
                catch (Exception ex)
                {
                    // The SLA log is open once the settings are loaded.
                    if (Mydata != null)
                        SlaLog.LogError("Lanritia ICM Failed: " + ex);
                }

                // Runs after a normal exit and after a caught exception alike.
                SlaLog.LogInformation("Lanritia ICM Closed");
                SlaLog.Terminate();

                SingleInstance<App>.Cleanup();
            }
        }
    }
}
