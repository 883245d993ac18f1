/*
 * Hosts the guided tuning custom app in a RadWindow for the current online drive and keeps the
 * window's size, position, state and the app's own settings in isolated storage between sessions.
 * The constructor resolves the app by its key, sets the header from the drive name, marks the
 * controller's guided tuning window as open, registers for name changes, hands the close command
 * to the controller, and reads saved settings. Assigning Window runs OnWindowLoad, which applies
 * the saved geometry or centers the window, hooks the tracking events, and loads the app as
 * content. OnWindowClosed saves, unloads the app and clears the open flag.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCLIB_NET;
using MCManager.Models;
using MCTools.Models;
using MCTools.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ColorPicker;
using Telerik.Windows.Controls.GridView;

namespace MCTools.ViewModels
{
    public class GuidedTuningViewModel : ViewModelBase
    {
        /// <summary>
        /// Settings are written line by line as width, height, left, top and state, followed by the
        /// app's own data; loading must read them in the same order.
        /// </summary>
        private const string CUSTOM_APP_SETTINGS_FILE_NAME = "SettingsGuidedTuning_01.txt";

        private readonly IRegionManager _regionManager;

        private MotionController _myMC;
        private NameChangedDelegate _nameChangedDelegate;
        private RadWindow _window;
        private ICustomApp _iCustomApp;
        private double _windowWidth;
        private double _windowHeight;
        /// <summary>
        /// Nullable so that "no saved position" can be told apart from a position of zero; both
        /// stay null until a saved file is read or the window moves.
        /// </summary>
        private double? _windowLeft;
        private double? _windowTop;
        private WindowState _windowState;


        public GuidedTuningViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _windowLeft = null;
            _windowTop = null;

            this.CloseCommand = new DelegateCommand<Object>(this.OnClose);

            String sCustomAppKey = "guided_tuning";
            _iCustomApp = CustomAppsLoader.GetCustomAppFromKey(sCustomAppKey);

            String sUpdatedName = MCManagerClass.Instance.CurrentDriveInfo.Name;
            _myMC = MCManagerClass.Instance.getOnlineMCByName(sUpdatedName);

            // The header uses the controller's display name when online, else the drive name from
            // the manager.
            onDriveNameChanged("", _myMC != null ? _myMC.DisplayName : sUpdatedName);

            if (_myMC != null)
            {
                _myMC.GuidedTuningWindowOpen = true;

                _nameChangedDelegate = new NameChangedDelegate(onDriveNameChanged);
                _myMC.addNameDelegate(_nameChangedDelegate);
                // Giving the controller this close command lets other code close the window
                // through the same path as the user.
                _myMC.GuidedTuningCloseCommand = this.CloseCommand;

                _iCustomApp.SetMotionController(_myMC);
            }

            // A failed load is reported, but the window still opens with default placement.
            try
            {
                this.LoadWindowConfiguration();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError("Error initializing Window: " + ex.Message);
            }
        }

        public RadWindow Window
        {
            get
            {
                return this._window;
            }
            // Setting the window triggers OnWindowLoad, so the window must be assigned only once
            // it can receive geometry and content.
            set
            {
                this._window = value;
                this.OnPropertyChanged("Window");
                this.OnWindowLoad();
            }
        }

        public string WindowHeader
        {
            get;
            set;
        }

        private void OnWindowLoad()
        {
            // Saved geometry is applied only when both left and top were loaded; otherwise the
            // window starts centered in the normal state.
            if (_windowLeft != null && _windowTop != null)
            {
                this.Window.Width = _windowWidth;
                this.Window.Height = _windowHeight;

                this.Window.Left = _windowLeft.Value;
                this.Window.Top = _windowTop.Value;
                this.Window.WindowState = _windowState;
            }
            else
            {
                this.Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Window.WindowState = WindowState.Normal;
            }

            this.Window.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
            this.Window.LocationChanged += new EventHandler(Window_LocationChanged);
            this.Window.WindowStateChanged += new EventHandler(Window_WindowStateChanged);

            // The custom app becomes the window content before Load is called on it.
            this.Window.Content = _iCustomApp;
            _iCustomApp.Load();
        }

        void Window_WindowStateChanged(object sender, EventArgs e)
        {
            // Minimized is never stored, so the window reopens in its last normal or maximized
            // state.
            if (this.Window.WindowState != WindowState.Minimized)
            {
                this._windowState = this.Window.WindowState;
            }
        }

        void Window_LocationChanged(object sender, EventArgs e)
        {
            if (this.Window.WindowState != WindowState.Minimized)
            {
                this._windowLeft = this.Window.Left;
                this._windowTop = this.Window.Top;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Window.WindowState != WindowState.Minimized)
            {
                // Only the dimensions that actually changed are updated, and sizes reported while
                // minimized are ignored.
                if (e.HeightChanged) this._windowHeight = e.NewSize.Height;
                if (e.WidthChanged) this._windowWidth = e.NewSize.Width;
            }
        }

        public void OnWindowClosed()
        {
            try
            {
                this.SaveWindowConfiguration();

                if (_iCustomApp != null)
                {
                    _iCustomApp.Unload();
                }
            }
            catch (Exception ex)
            {
                // Errors during close are shown only while the connection to the controller is
                // still up.
                if (_myMC != null  && _myMC.ConnectionLost == false)
                {
                    MCManagerClass.ShowError(ex.Message);
                }
            }

            if (_myMC != null)
            {
                _myMC.GuidedTuningWindowOpen = false;
            }
        }

        private void onDriveNameChanged(string current_name, string future_name)
        {
            String sCustomAppKey = "guided_tuning";
            // The header is the app's header text with the drive's new name appended.
            this.WindowHeader = CustomAppsLoader.GetWindowHeaderTextFromKey(sCustomAppKey) + future_name;
            this.OnPropertyChanged("WindowHeader");
        }

        #region === CAN COMMANDS ===
        public ICommand CloseCommand
        {
            get;
            private set;
        }
        public void OnClose(Object arg)
        {
            if (this.Window != null)
            {
                this.Window.Close();
            }
        }
        #endregion === CAN COMMANDS ===
        #region === PRIVATE METHODS ===

        public void SaveWindowConfiguration()
        {
            try
            {
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
                StreamWriter file = new StreamWriter(new IsolatedStorageFileStream(GuidedTuningViewModel.CUSTOM_APP_SETTINGS_FILE_NAME, System.IO.FileMode.Create, isoStore));

                file.WriteLine(_windowWidth);
                file.WriteLine(_windowHeight);
                file.WriteLine(_windowLeft.Value);
                file.WriteLine(_windowTop.Value);
                // The window state is stored as its numeric enum value and parsed back as a short
                // on load.
                file.WriteLine((short)_windowState);

                _iCustomApp.SaveConfiguration(file);

                file.Flush();
                file.Close();
            }
            catch{}
        }
        private void LoadWindowConfiguration()
        {
            StreamReader file = null;
            try
            {
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
                // A missing file throws here and is caught below, which leaves left and top null
                // and makes the window open centered.
                file = new StreamReader(new IsolatedStorageFileStream(GuidedTuningViewModel.CUSTOM_APP_SETTINGS_FILE_NAME, System.IO.FileMode.Open, isoStore));

                if (file != null)
                {
                    this._windowWidth = Double.Parse(file.ReadLine());
                    this._windowHeight = Double.Parse(file.ReadLine());

                    // If parsing stops partway, the values read so far are kept and the later ones
                    // keep their defaults.
                    this._windowLeft = Double.Parse(file.ReadLine());
                    this._windowTop = Double.Parse(file.ReadLine());

                    this._windowState = (WindowState)short.Parse(file.ReadLine());

                    _iCustomApp.LoadConfiguration(file);
                }
            }
            catch { }
            finally
            {
                // The reader is closed even when parsing fails, so the stored file is not left
                // open.
                if (file != null)
                {
                    file.Close();
                }
            }
        }
        #endregion === PRIVATE METHODS ===
    }
}
