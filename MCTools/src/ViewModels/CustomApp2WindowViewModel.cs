/*
 * Hosts a configurable custom application inside a RadWindow and keeps the window's geometry,
 * together with the application's own settings, in per-user isolated storage. The constructor
 * resolves the application from the "custom_app_2" configuration key. It gives the application the
 * online controller that matches the current drive name, then reads the saved settings before any
 * window exists. Assigning Window applies that geometry, hooks the size, location and state events
 * that keep the fields current, sets the application as content and calls its Load. OnWindowClosed
 * writes the fields back and unloads the application.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Input;

using Telerik.Windows.Controls;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;

using MCManager.Models;

namespace MCTools.ViewModels
{
    public class CustomApp2WindowViewModel : ViewModelBase
    {
        /// <summary>
        /// SaveWindowConfiguration and LoadWindowConfiguration both use this name, so they address
        /// the same per-user, per-assembly file.
        /// </summary>
        private const string CUSTOM_APP_SETTINGS_FILE_NAME = @"SettingsCustomApp2_03.txt";

        private readonly IRegionManager _regionManager;
        private MotionController m_myMC = null;
        private RadWindow window;
        private ICustomApp _iCustomApp;

        private double _windowWidth;
        private double _windowHeight;
        /// <summary>
        /// Null until a saved configuration is read or the window moves; OnWindowLoad treats a null
        /// left or top as "no saved position".
        /// </summary>
        private double? _windowLeft;
        private double? _windowTop;
        private System.Windows.WindowState _windowState;

        public CustomApp2WindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _windowLeft = null;
            _windowTop = null;

            this.CloseCommand = new DelegateCommand<object>(OnClose);

            string sCustomAppKey = (string)ConfigParametersManager.Instance.GetValue("custom_app_2");
            _iCustomApp = CustomAppsLoader.GetCustomAppFromKey(sCustomAppKey);

            string sCurrentMCName = MCManagerClass.Instance.CurrentDriveInfo.Name;
            m_myMC = MCManagerClass.Instance.getOnlineMCByName(sCurrentMCName);

            // If no online controller has that name, the application gets no controller and the
            // header shows only the application's text.
            if (m_myMC != null)
            {
                _iCustomApp.SetMotionController(m_myMC);
                this.WindowHeader = CustomAppsLoader.GetWindowHeaderTextFromKey(sCustomAppKey) + " - " + m_myMC.DisplayName;
            }
            else
            {
                this.WindowHeader = CustomAppsLoader.GetWindowHeaderTextFromKey(sCustomAppKey);
            }

            // A load failure is reported to the user rather than rethrown, so the view model is
            // still built.
            try
            {
                LoadWindowConfiguration();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError("Error initializing Window: " + e.Message);
            }
        }

        #region Properties

        public RadWindow Window
        {
            get
            {
                return window;
            }
            set
            {
                // Setting the window runs OnWindowLoad at once, so the saved settings must already
                // be loaded; the constructor does that before this property can be assigned.
                window = value;
                OnPropertyChanged("Window");
                this.OnWindowLoad();
            }
        }

        public string WindowHeader { get; set; }

        #endregion

        #region Commands

        private void OnWindowLoad()
        {
            // Both coordinates exist only after a successful load or a move; otherwise the window
            // starts centered in Normal state and the stored size is not applied.
            if (_windowLeft != null && _windowTop != null)
            {
                window.Width = _windowWidth;
                window.Height = _windowHeight;
                window.Left = _windowLeft.Value;
                window.Top = _windowTop.Value;
                window.WindowState = _windowState;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.WindowState = WindowState.Normal;
            }

            // These handlers keep the fields in step with the window, so SaveWindowConfiguration
            // writes the last seen geometry.
            window.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
            window.LocationChanged += new EventHandler(Window_LocationChanged);
            window.WindowStateChanged += new EventHandler(Window_WindowStateChanged);
            window.Content = _iCustomApp;
            // The constructor has already passed the application its saved configuration, so Load
            // runs with those settings in place.
            _iCustomApp.Load();
        }

        void Window_WindowStateChanged(object sender, EventArgs e)
        {
            // A minimized state is never stored, so the window reopens as Normal or Maximized.
            if (Window.WindowState != WindowState.Minimized)
                _windowState = Window.WindowState;
        }

        void Window_LocationChanged(object sender, EventArgs e)
        {
            if (Window.WindowState != WindowState.Minimized)
            {
                _windowLeft = Window.Left;
                _windowTop = Window.Top;
            }
        }

        /// <summary>
        /// Sizes are skipped while minimized, but maximized sizes are still recorded; only the
        /// dimension that changed is updated.
        /// </summary>
        void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Window.WindowState != WindowState.Minimized)
            {
                if (e.HeightChanged)
                    _windowHeight = e.NewSize.Height;
                if (e.WidthChanged)
                    _windowWidth = e.NewSize.Width;
            }
        }

        /// <summary>
        /// Settings are saved before unloading, so the application can still write its section into
        /// the shared file. Any failure is shown to the user.
        /// </summary>
        public void OnWindowClosed()
        {
            try
            {
                this.SaveWindowConfiguration();

                if (_iCustomApp != null)
                    ((ICustomApp)_iCustomApp).Unload();
            }
            catch (Exception err)
            {
                MCManagerClass.ShowError(err.Message);
            }
        }

        public ICommand CloseCommand
        {
            get;
            private set;
        }

        public void OnClose(object arg)
        {
            if (Window != null)
                Window.Close();
        }

        #endregion

        #region WindowSettings

        public void SaveWindowConfiguration()
        {
            try
            {
                // The file holds one value per line: width, height, left, top, then the window
                // state as a 16-bit number, followed by whatever the application writes.
                // LoadWindowConfiguration reads in exactly this order, so both must change
                // together.
                IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly();
                StreamWriter file = new StreamWriter(new IsolatedStorageFileStream(CUSTOM_APP_SETTINGS_FILE_NAME, FileMode.Create, isolatedStorageFile));

                file.WriteLine(_windowWidth);
                file.WriteLine(_windowHeight);
                file.WriteLine(_windowLeft.Value);
                file.WriteLine(_windowTop.Value);
                file.WriteLine((Int16)_windowState);

                _iCustomApp.SaveConfiguration(file);

                file.Flush();
                file.Close();
            }
            catch { }
        }

        /// <summary>
        /// Reads the layout written by SaveWindowConfiguration. A missing file or a parse error is
        /// swallowed, and fields parsed before the failure keep their new values. For example, if
        /// only width and height parse, left and top stay null and the window is centered.
        /// </summary>
        private void LoadWindowConfiguration()
        {
            StreamReader file = null;
            try
            {
                IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly();

                file = new StreamReader(new IsolatedStorageFileStream(CUSTOM_APP_SETTINGS_FILE_NAME, FileMode.Open, isolatedStorageFile));

                if (file != null)
                {
                    _windowWidth = double.Parse(file.ReadLine());
                    _windowHeight = double.Parse(file.ReadLine());
                    _windowLeft = double.Parse(file.ReadLine());
                    _windowTop = double.Parse(file.ReadLine());
                    _windowState = (WindowState)Int16.Parse(file.ReadLine());

                    // The application reads its own section from the same reader, starting right
                    // after the five window lines.
                    _iCustomApp.LoadConfiguration(file);
                }
            }
            catch { }
            finally
            {
                // The reader is closed whether or not parsing succeeded.
                if (file != null)
                    file.Close();
            }
        }
        #endregion
    }
}
