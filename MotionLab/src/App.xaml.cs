using MCLocalization;
using MCManager.Models;
using MCManager.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Mindscape.Raygun4Net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace MotionLab
{
    internal class Bootstrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return new Views.Shell();
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();

            // First retrieve the Window that hosts the Shell
            Window window = base.Shell.ParentOfType<Window>();

            // Set the Application Main window with it and show it in the taskbar
            Application.Current.MainWindow = window;
            Application.Current.MainWindow.ShowInTaskbar = true;
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// Configures the <see cref="T:Microsoft.Practices.Prism.Modularity.ModuleCatalog" /> used by Prism.
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();

            ModuleCatalog moduleCatalog  = (ModuleCatalog)ModuleCatalog;
            moduleCatalog.AddModule(typeof(MCManager.MCManagerModule));
            moduleCatalog.AddModule(typeof(NavigationManager.NavigationManagerModule));
            moduleCatalog.AddModule(typeof(MCSettings.MCSettingsModule));
            moduleCatalog.AddModule(typeof(MCTools.MCToolsModule));
            moduleCatalog.AddModule(typeof(MCComposer.MCComposerModule));
        }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string HARDWARE_MODE = "-h";
        private const string MANUFACTURER_MODE = "-m";
        private const string DEVELOPER_MODE = "-d";
        private const string GUIDED_TUNING_MODE = "-gt";
        private static Boolean? appCrashed = null;

        protected override void OnStartup(StartupEventArgs e)
        {

            // First, setup some weird stuff about TextBox
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.PreviewMouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(this.SelectivelyIgnoreMouseButton));
            EventManager.RegisterClassHandler(typeof(TextBox), Control.MouseDoubleClickEvent, new RoutedEventHandler(this.SelectAllText));

            // Next, do PRISM initialization
            base.OnStartup(e);


            // Add a handler for unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


            // Disable the AutomationMode for Telerik UI
            Telerik.Windows.Automation.Peers.AutomationManager.AutomationMode = Telerik.Windows.Automation.Peers.AutomationMode.Disabled;

            // Disable Telerik's default Themes (or it will Crash!)
            Telerik.Windows.Controls.StyleManager.IsEnabled = false;

            // Read the ConfigurationParameters
            ConfigParametersManager.Instance.LoadConfigurationParameters();

            // Depending on the app_skin, read the used custom skin
            if ((string)ConfigParametersManager.Instance.GetValue("theme") == "VisualStudio2013CustomJallanex")
            {
                ResourceDictionary resourceDict = new ResourceDictionary();
                resourceDict.Source = new Uri("JallanexCustomTemplates.xaml", UriKind.Relative);
                Application.Current.Resources.MergedDictionaries.Add(resourceDict);
            }
            else
            {
                // This is the default skin
                ResourceDictionary resourceDict = new ResourceDictionary();
                resourceDict.Source = new Uri("DefaultCustomTemplates.xaml", UriKind.Relative);
                Application.Current.Resources.MergedDictionaries.Add(resourceDict);
            }

            // Detect the current culture selected by the user
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(LanguageManager.GetCurrentLanguage());
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(LanguageManager.GetCurrentLanguage());

            // Store the MANUFACTURER_MODE and HARDWARE_MODE if needed
            UpdateManufacturerMode(e);

#if DEBUG
            // Run the app in Debug Mode
            RunInDebugMode();
#else
            // Run the app in Release Mode
            RunInReleaseMode();
#endif
            // Override the default shutdown mode
            // The app closes when the main window is closed
            ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
        }

        private static void RunInDebugMode()
        {
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        private static void RunInReleaseMode()
        {
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        private void UpdateManufacturerMode(StartupEventArgs e)
        {
            bool isManufacturer = false;
            bool isDevelop = false;
            bool isHardware = false;
            bool isGuidedTuning = false;
            if (e.Args != null)
            {
                foreach (string s in e.Args)
                {
                    if (string.Equals(s, MANUFACTURER_MODE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        isManufacturer = true;
                        break;
                    }
                    else if (string.Equals(s, DEVELOPER_MODE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        isDevelop = true;
                        break;
                    }
                    else if (string.Equals(s, HARDWARE_MODE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        isHardware = true;
                        break;
                    }
                    else if (string.Equals(s, GUIDED_TUNING_MODE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        isGuidedTuning = true;
                        break;
                    }
                }
            }

            ConfigurationManager.Instance.SetValue("IsBlackListEnabled", !isManufacturer);
            ConfigurationManager.Instance.SetValue("DEVELOPER_ENABLED", isDevelop);
            ConfigurationManager.Instance.SetValue("HARDWARE_ENABLED", isHardware);
            ConfigurationManager.Instance.SetValue("GTUNING_ENABLED", isGuidedTuning);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                // Mark the Exception as handled
                e.Handled = true;

                //Log the crash
                LogCrash(e.Exception, true);
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e != null && e.ExceptionObject is Exception)
            {
                //Log the crash
                LogCrash(e.ExceptionObject as Exception, false);
            }
        }

        private void LogCrash(Exception e, bool isDispatcherUnhandledException)
        {
            #region Nested Block Calls to LogCrash() Fix - Begin

            // Crash Log Nested Calls Block Fix
            if (appCrashed == null)
                appCrashed = false;
            else if (appCrashed == false)
                appCrashed = true;

            // If the App has Crashed already and we are here again - >     Nested Calls to LogCrash
            if (appCrashed == true)
                return;

            #endregion Nested Block Calls to LogCrash() Fix - End

            // Assume a cleaner location of the Log; its folder is made on the first crash
            string pathFileLog = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "log", "crash.log");
            Directory.CreateDirectory(Path.GetDirectoryName(pathFileLog));

            // Get the Old Crash Log Content - if there is any...
            string OldCrashLogContent = String.Empty;

            // If there is any file - Get Content and Clean the File
            if (File.Exists(pathFileLog))
            {
                // Get Old Crash Log
                OldCrashLogContent = File.ReadAllText(pathFileLog);
            }

            // Clean the current Crash Log File
            File.WriteAllText(pathFileLog, string.Empty);

            // Add the Exception Info in the Top of the Stream
            using (StreamWriter w = File.AppendText(pathFileLog))
            {
                // Identify where the Exception happened
                // Here we can use discern about Dispatcher or About the App
                if (isDispatcherUnhandledException)
                    w.Write("Dispatcher unhandled exception: ");
                else
                    w.Write("Unhandled exception: ");

                w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                w.WriteLine("  ");
                w.WriteLine("  - Message:");
                w.WriteLine("{0}", e.Message);
                w.WriteLine("  ");
                w.WriteLine("  - Source:");
                w.WriteLine("{0}", e.Source);
                w.WriteLine("  ");
                w.WriteLine("  - StackTrace:");
                w.WriteLine("{0}", e.StackTrace);
                w.WriteLine("  ");
                w.WriteLine("-------------------------------");
                w.WriteLine("  ");
                w.Flush();
            }

            // Copy old content in the end of the File
            string NewCrashLogContent = File.ReadAllText(pathFileLog);
            File.WriteAllText(pathFileLog, NewCrashLogContent + OldCrashLogContent);

            // Show the Error
            MessageBox.Show("Something bad happened and the application must be closed. A crash log can be found in: " + pathFileLog, "APPLICATION IS CLOSING" + (isDispatcherUnhandledException ? ": Dispatcher unhandled exception" : ": Unhandled exception"), MessageBoxButton.OK, MessageBoxImage.Hand);

            // Open the Folder with the CrashLog selected
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + pathFileLog + "\""));

            // RaygunManager
            _raygunClient.Send(e);

            // Close the App
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Create and fill the real RaygunClient object
        /// </summary>
        private RaygunClient _raygunClient = new RaygunClient("YOUR_RAYGUN_API_KEY");

        /// <summary>
        /// Give the focus to a TextBox on its first click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectivelyIgnoreMouseButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Select all the text of a TextBox on double click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !textBox.IsReadOnly)
                textBox.SelectAll();
        }
    }
}
