/*
 * Shows a custom application control in a RadWindow and ties it to the currently selected online
 * motion controller. The app comes from the "custom_app_1" configuration key. The constructor
 * resolves the app and the controller, sets the header, hooks the controller's rename callback and
 * close command, and reads the saved window geometry from isolated storage. Assigning Window runs
 * OnWindowLoad, which applies that geometry or centers the window, starts tracking size, position
 * and state, and loads the app as content. OnWindowClosed writes the geometry and the app's own
 * settings back to the same file, unloads the app and clears the controller's open flag.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager.Models;
using System;
using System.IO.IsolatedStorage;
using System.IO;
using Telerik.Windows.Controls;
using System.Windows.Input;

namespace MCTools.ViewModels
{
    public class CustomApp1WindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Lives in the per-user, per-assembly isolated store. It holds five geometry lines
        /// followed by whatever the custom app writes.
        /// </summary>
        private const string CUSTOM_APP_SETTINGS_FILE_NAME = "SettingsCustomApp1_01.txt";

        #region Atributtes

        private readonly IRegionManager _regionManager;
        private MotionController _myMC;
        private NameChangedDelegate _nameChangedDelegate;
        private RadWindow _window;

        /// <summary>
        /// Serves as the window content and reads and writes its own settings after the geometry
        /// lines.
        /// </summary>
        private ICustomApp _iCustomApp;


        // MANAGE WINDOW CONFIGURATION    
        double _windowWidth;
        double _windowHeight;
        /// <summary>
        /// Stays null until a saved file is parsed or the window moves. OnWindowLoad treats null as
        /// no saved position and centers the window.
        /// </summary>
        double? _windowLeft = null;
        double? _windowTop = null;

        /// <summary>
        /// Holds the last non-minimized state, so a window closed while minimized reopens Normal or
        /// Maximized.
        /// </summary>
        System.Windows.WindowState _windowState;

        #endregion



        #region Constructor

        public CustomApp1WindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            this.CloseCommand = new DelegateCommand<object>(this.OnClose);

            string sKey = (string)ConfigParametersManager.Instance.GetValue("custom_app_1");
            _iCustomApp = CustomAppsLoader.GetCustomAppFromKey(sKey);


            // Get The selected MC
            string driveNewName = MCManagerClass.Instance.CurrentDriveInfo.Name;
            // Can be null when no online controller has this name. In that case the header uses
            // the drive name and every controller hook below is skipped.
            _myMC = MCManagerClass.Instance.getOnlineMCByName(driveNewName);

            // Sets the first header through the routine the controller later calls on rename. The
            // first argument is empty because there is no previous name.
            onDriveNameChanged("", _myMC != null ? _myMC.DisplayName : driveNewName);

            if (_myMC != null)
            {
                _myMC.CustomApp1WindowOpen = true;

                _nameChangedDelegate = onDriveNameChanged;
                _myMC.addNameDelegate(_nameChangedDelegate);

                // Lets the controller close this window through the same command the UI uses.
                _myMC.CustomApp1CloseCommand = CloseCommand;

                // Only a found controller is handed to the app; otherwise the app loads without
                // one.
                _iCustomApp.SetMotionController(_myMC);
            }


            try
            {
                LoadWindowConfiguration();
            }
            catch (Exception e) { MCManagerClass.ShowError("Error initializing Window: " + e.Message); }
        }

        #endregion





        #region Properties
        public RadWindow Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
                this.OnPropertyChanged("Window");
                // Each assignment reapplies the geometry, adds another set of event handlers and
                // calls Load on the app again.
                OnWindowLoad();
            }
        }

        public string WindowHeader { get; set; }

        #endregion





        #region Functions
        private void OnWindowLoad()
        {
            // Width and height are applied only together with a saved position; on first open the
            // window keeps its own size and is centered.
            if (_windowLeft != null && _windowTop != null)
            {
                Window.Width = _windowWidth;
                Window.Height = _windowHeight;
                Window.Left = (double)_windowLeft;
                Window.Top = (double)_windowTop;
                Window.WindowState = _windowState;
            }
            else
            {
                Window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                Window.WindowState = System.Windows.WindowState.Normal;
            }



            // These handlers keep the fields current, so SaveWindowConfiguration writes the last
            // visible geometry.
            Window.SizeChanged += Window_SizeChanged;
            Window.LocationChanged += Window_LocationChanged;
            Window.WindowStateChanged += Window_WindowStateChanged;

            Window.Content = _iCustomApp;
            _iCustomApp.Load();
        }

        private void Window_WindowStateChanged(object sender, EventArgs e)
        {
            // Minimized is ignored, so the value stored is the last Normal or Maximized state.
            if (Window.WindowState != System.Windows.WindowState.Minimized)
            {
                _windowState = Window.WindowState;
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (Window.WindowState != System.Windows.WindowState.Minimized)
            {
                _windowLeft = Window.Left;
                _windowTop = Window.Top;
            }
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (Window.WindowState != System.Windows.WindowState.Minimized)
            {
                // Only the dimension that changed is stored. For example, a purely vertical resize
                // from 600 to 700 leaves _windowWidth unchanged.
                if (e.HeightChanged)
                    _windowHeight = e.NewSize.Height;
                if (e.WidthChanged)
                    _windowWidth = e.NewSize.Width;
            }
        }

        public void OnWindowClosed()
        {
            try
            {
                // Saving runs before Unload, so the app writes its settings while it is still
                // loaded.
                SaveWindowConfiguration();

                if (_iCustomApp != null)
                    _iCustomApp.Unload();
            }
            catch (Exception ex) 
            {
                // The error is shown only while a controller exists and is still connected;
                // otherwise the failure is silent.
                if (_myMC != null && _myMC.ConnectionLost == false)
                    MCManagerClass.ShowError(ex.Message);
            }

            // This is outside the try, so the flag resets even when saving or unloading throws.
            if (_myMC != null)
            {
                _myMC.CustomApp1WindowOpen = false;
            }
        }

        private void onDriveNameChanged(string current_name, string future_name)
        {
            string sKey = (string)ConfigParametersManager.Instance.GetValue("custom_app_1");
            // The header is the key's header text followed directly by the drive name. For
            // example, "Scope - " and "Drive1" give "Scope - Drive1".
            WindowHeader = CustomAppsLoader.GetWindowHeaderTextFromKey(sKey) + future_name;

            this.OnPropertyChanged("WindowHeader");
        }
        #endregion



        #region Commands
        public ICommand CloseCommand { get; private set; }
        public void OnClose(object arg)
        {
            // The command can run before the view has assigned the window.
            if (Window != null)
            {
                Window.Close();
            }
        }
        #endregion





        #region WindowSettings
        public void SaveWindowConfiguration()
        {
            try
            {
                IsolatedStorageFile Storage = IsolatedStorageFile.GetUserStoreForAssembly();
                // FileMode.Create truncates any existing file, so every save replaces the whole
                // content.
                StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(CUSTOM_APP_SETTINGS_FILE_NAME, FileMode.Create, Storage));

                // width, height, left, top, max state
                writer.WriteLine(_windowWidth);
                // The order of the five lines must match the parse order in
                // LoadWindowConfiguration.
                writer.WriteLine(_windowHeight);
                writer.WriteLine(_windowLeft.Value);
                writer.WriteLine(_windowTop.Value);
                // The state is stored as its numeric value; for example, Maximized is written as
                // 2.
                writer.WriteLine((short)_windowState);

                // The app appends its lines after the geometry, and LoadConfiguration reads them
                // back from the same position.
                _iCustomApp.SaveConfiguration(writer);

                writer.Flush();
                writer.Close();
            }
            catch {   }
        }

        private void LoadWindowConfiguration()
        {
            StreamReader reader = null;
            try
            {
                IsolatedStorageFile Storage = IsolatedStorageFile.GetUserStoreForAssembly();
                // FileMode.Open throws when no file exists yet; the empty catch keeps the
                // defaults, so the window opens centered.
                reader = new StreamReader(new IsolatedStorageFileStream(CUSTOM_APP_SETTINGS_FILE_NAME, FileMode.Open, Storage));

                if (reader != null)
                {
                    _windowWidth = Double.Parse(reader.ReadLine());
                    _windowHeight = Double.Parse(reader.ReadLine());
                    // If parsing fails partway, the earlier fields keep their parsed values, but
                    // the window is still centered unless both Left and Top were read.
                    _windowLeft = Double.Parse(reader.ReadLine());
                    _windowTop = Double.Parse(reader.ReadLine());
                    _windowState = (System.Windows.WindowState)short.Parse(reader.ReadLine());

                    _iCustomApp.LoadConfiguration(reader);
                }
            }
            catch { }
            finally
            {
                // Closes the reader whether reading succeeded or failed.
                if (reader != null)
                    reader.Close();
            }
        }
        #endregion

    }
}
