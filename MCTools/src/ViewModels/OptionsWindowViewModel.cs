/*
 * Backs an options dialog that edits application settings held by ConfigurationManager. The
 * constructor copies each stored value into a bindable property and remembers the initial language
 * and the initial DownloadBios value. CurrentItem selects which of four sections is visible. Ok
 * writes every value back and saves the configuration. When DownloadBios changed, it also resets
 * the BiosDownloaded flag of each online controller, then pushes the two timeouts to every node of
 * every online controller. A language choice takes effect in LanguageManager the moment it is
 * made, so Cancel restores the initial language; the other edits live only in this object and are
 * simply dropped.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;

using CommonServiceLocator;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;

using MCManager.Models;
using MCLocalization;

using System.Windows.Media;

namespace MCTools.ViewModels
{
    public class OptionsWindowViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        private MotionController _myMC;

        #region Attributes
            private String _sWindowHeader;
            private RadWindow _window;
            /// <summary>
            /// Compared with the literals "General", "Settings", "Motion" and "Macros". Any other
            /// value hides all four sections.
            /// </summary>
            private String _sCurrentItem;

            /// <summary>
            /// Built once from configured colors and returned by WatchDogColor according to the
            /// watchdog flag.
            /// </summary>
            private SolidColorBrush _active;
            private SolidColorBrush _inactive;

            // OPTIONS
                // General
                private bool _bAutoDetectXDD;
                private bool _bAutoUploadParameters;
                private bool _bAutoActivateBinary;
                private bool _bAutoScanDevices;
                private uint _u32IOTimeout;
                private uint _u32ChangeStateTimeout;
                private bool _bBlackListEnabled;
                /// <summary>
                /// Captured in the constructor and restored by OnCancel, because the
                /// CurrentLanguage setter applies a new language at once.
                /// </summary>
                private string _sInitialLanguage;

                // Settings
                private bool _isSaveToNonVolatileCheckedInWriteWindow;
                
                // Motion Monitor
                private bool _bWatchDogActive;
                private uint _u32WatchDogTime;
                private uint _u32WatchDogSampleRate;
                private uint _u32MotionPollingTime;
                private bool _bDownloadBios;

                // Macros
                private uint _u32MacrosPollingTime;

                /// <summary>
                /// Copy of DownloadBios as loaded; SaveSettings compares against it to detect
                /// whether the user toggled the option.
                /// </summary>
                private bool _bDownloadBiosBK;
        #endregion


        #region Constructor
        public OptionsWindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManagerClass.Instance;
            string driveNewName = _mcManager.CurrentDriveInfo.Name;
            _myMC = _mcManager.getOnlineMCByName(driveNewName);

            WindowHeader = "OPTIONS";

            // The dialog opens on the General section.
            _sCurrentItem = "General";

            // The stored value is unboxed straight to Color, so a stored value of any other type
            // throws InvalidCastException.
            _active = new SolidColorBrush((Color)ConfigParametersManager.Instance.GetValue("base_enabled_text_color"));
            _inactive = new SolidColorBrush((Color)ConfigParametersManager.Instance.GetValue("base_disabled_text_color"));

            // INIT SETTINGS
            InitSettings();

            // By this point the settings have already been loaded through the property setters, so
            // each one raised its change notification before any view is bound.
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);

            // Read after InitSettings, before the user can touch the language combo, so it is the
            // language in effect when the dialog opened.
            _sInitialLanguage = LanguageManager.GetNewLanguage();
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
                // Assigning the window has no other effect here. It must still be set before Ok or
                // Cancel runs, because both call Window.Close directly.
                OnPropertyChanged("Window");
            }
        }

        public string WindowHeader
        {
            get
            {
                return _sWindowHeader;
            }
            set
            {
                _sWindowHeader = value;
                this.OnPropertyChanged("WindowHeader");
            }
        }








        // PROPERTIES
        public string CurrentItem
        {
            get
            {
                return _sCurrentItem;
            }
            set
            {
                _sCurrentItem = value;
                this.OnPropertyChanged("CurrentItem");
                // Raises all four section visibilities, so the previous section collapses and the
                // new one appears.
                updateOptionsVisibility();
            }
        }




        // General; 
        public bool IsBlackListEnabled
        {
            get
            {
                return _bBlackListEnabled;
            }
            set
            {
                _bBlackListEnabled = value;
                this.OnPropertyChanged("IsBlackListEnabled");
            }
        }


        public bool AutoDetectXDD
        {
            get
            {
                return _bAutoDetectXDD;
            }
            set
            {
                _bAutoDetectXDD = value;
                this.OnPropertyChanged("AutoDetectXDD");
            }
        }

        public bool AutoUploadParameters
        {
            get
            {
                return _bAutoUploadParameters;
            }
            set
            {
                _bAutoUploadParameters = value;
                this.OnPropertyChanged("AutoUploadParameters");

            }
        }

        public bool AutoActivateBinary
        {
            get
            {
                return _bAutoActivateBinary;
            }
            set
            {
                _bAutoActivateBinary = value;
                this.OnPropertyChanged("AutoActivateBinary");
            }
        }
        public Visibility BinarySettingVisibility
        {
            get
            {
                // Read from configuration on every get, and nothing raises a notification for it,
                // so the view sees the value in place when it binds.
                if ((bool)ConfigParametersManager.Instance.GetValue("serial_rs232_active") == false)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }



        public bool AutoScanDevices
        {
            get
            {
                return _bAutoScanDevices;
            }
            set
            {
                _bAutoScanDevices = value;
                // Uses the expression overload of OnPropertyChanged instead of a string name; the
                // notification is the same.
                this.OnPropertyChanged(() => AutoScanDevices);
            }
        }

        public uint IOTimeout
        {
            get
            {
                return _u32IOTimeout;
            }
            set
            {
                _u32IOTimeout = value;
                this.OnPropertyChanged("IOTimeout");
            }
        }

        public uint ChangeStateTimeout
        {
            get
            {
                return _u32ChangeStateTimeout;
            }
            set
            {
                _u32ChangeStateTimeout = value;
                this.OnPropertyChanged("ChangeStateTimeout");
            }
        }






        // Settings

        public bool IsSaveToNonVolatileCheckedInWriteWindow
        {
            get
            {
                return _isSaveToNonVolatileCheckedInWriteWindow;
            }
            set
            {
                _isSaveToNonVolatileCheckedInWriteWindow = value;
                this.OnPropertyChanged("IsSaveToNonVolatileCheckedInWriteWindow");
            }
        }





        // Motion Monitor
        public bool IsWatchDogActive
        {
            get
            {
                return _bWatchDogActive;
            }
            set
            {
                _bWatchDogActive = value;
                this.OnPropertyChanged("IsWatchDogActive");
                // WatchDogColor is derived from this flag, so it gets its own notification to keep
                // the brush in step.
                this.OnPropertyChanged("WatchDogColor");
            }
        }

        public Brush WatchDogColor
        {
            get
            {
                if (_bWatchDogActive)
                    return _active;
                else
                    return _inactive;
            }
        }

        public uint WatchDogTime
        {
            get
            {
                return _u32WatchDogTime;
            }
            set
            {
                _u32WatchDogTime = value;
                this.OnPropertyChanged("WatchDogTime");
            }
        }


        public uint WatchDogSampleRate
        {
            get
            {
                return _u32WatchDogSampleRate;
            }
            set
            {
                _u32WatchDogSampleRate = value;
                this.OnPropertyChanged("WatchDogSampleRate");
            }
        }

        public uint MotionPollingTime
        {

            get
            {
                return _u32MotionPollingTime;
            }
            set
            {
                _u32MotionPollingTime = value;
                this.OnPropertyChanged("MotionPollingTime");
            }
        }

        public bool DownloadBios
        {
            get
            {
                return _bDownloadBios;
            }
            set
            {
                _bDownloadBios = value;
                this.OnPropertyChanged("DownloadBios");
            }
        }






        // Macros

        public uint MacrosPollingTime
        {

            get
            {
                return _u32MacrosPollingTime;
            }
            set
            {
                _u32MacrosPollingTime = value;
                this.OnPropertyChanged("MacrosPollingTime");
            }
        }



        public List<string> LanguageList
        {
            get
            {
                // Maps the configured supported language codes to display names; the same list
                // drives LanguageComboBoxVisibility.
                return LanguageManager.GetFriendlyLanguageNameList((List<string>)ConfigParametersManager.Instance.GetValue("supported_languages"));
            }
        }

        public string CurrentLanguage
        {
            get
            {
                // Reflects LanguageManager's pending language rather than a field of this class.
                return LanguageManager.GetFriendlyLanguageName(LanguageManager.GetNewLanguage());
            }
            set
            {
                // The combo hands over a display name, which is mapped back to the language code
                // before storing. The change is active at once, not on Ok.
                LanguageManager.SetNewLanguage(LanguageManager.GetNonFriendlyLanguageName(value));
                this.OnPropertyChanged("CurrentLanguage");
                // The restart message depends on the newly chosen language, so it is re-evaluated
                // here.
                this.OnPropertyChanged("RestartApplicationMessageVisibility");
            }
        }

        public Visibility LanguageComboBoxVisibility
        {
            get
            {
                Visibility visibility;

                List<string> languageList = LanguageManager.GetFriendlyLanguageNameList((List<string>)ConfigParametersManager.Instance.GetValue("supported_languages"));
                // The combo is shown only when there is a real choice. For example, a list holding
                // just one language collapses it.
                if (languageList.Count > 1)
                    visibility = Visibility.Visible;
                else
                    visibility = Visibility.Collapsed;

                return visibility;
            }
        }

        public Visibility RestartApplicationMessageVisibility
        {
            get
            {
                if (LanguageManager.MustRestartApplication())
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        #endregion


        #region Commands
        // Command To Save Changes
        public ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            // Settings are written before the window closes, so the new values are stored even
            // though the dialog disappears right after.
            SaveSettings();
            Window.Close();
        }


        // Command To Cancel Changes
        public ICommand CancelCommand { get; private set; }
        public void OnCancel(object arg)
        {
            // Only the language needs undoing. The other options were held in fields and never
            // reached ConfigurationManager.
            LanguageManager.SetNewLanguage(_sInitialLanguage);
            Window.Close();
        }
        #endregion



        #region Mehtods





        // SETTINGS
        private void InitSettings()
        {
            // Convert.ToBoolean and Convert.ToUInt32 return false and 0 for a null value. A
            // non-numeric or non-boolean string throws FormatException instead.
            AutoDetectXDD = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutoDetectXDD"));
            AutoUploadParameters   = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutoUploadParameters"));
            AutoActivateBinary = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutomaticallyActivateBinary"));
            AutoScanDevices = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutomaticallyScanDevices"));
            IOTimeout = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("IOTimeout"));
            // The stored key differs from the property name; SaveSettings must use the same key.
            ChangeStateTimeout = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("ChangeStateMachineStatusTimeout1"));
            IsSaveToNonVolatileCheckedInWriteWindow = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("IsSaveToNonVolatileCheckedInWriteWindow"));
            IsWatchDogActive = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("IsWatchDogActive"));
            WatchDogTime = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("WatchDogTime"));
            WatchDogSampleRate = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("WatchDogSampleRate"));
            DownloadBios = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DownloadBios"));
            MacrosPollingTime = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MacrosPollingTime"));

            // Taken after loading, so SaveSettings compares the user's final choice against the
            // stored value.
            _bDownloadBiosBK = _bDownloadBios;
        }

        private void SaveSettings()
        {
            ConfigurationManager configurationManager = ConfigurationManager.Instance;

            // Each key must match the one read in InitSettings, or the value is saved under a name
            // that is never read back.
            configurationManager.SetValue("AutoDetectXDD", AutoDetectXDD);
            configurationManager.SetValue("AutomaticallyActivateBinary",  AutoActivateBinary);
            configurationManager.SetValue("AutomaticallyScanDevices",   AutoScanDevices);
            configurationManager.SetValue("AutoUploadParameters",   AutoUploadParameters);


            configurationManager.SetValue("IOTimeout", IOTimeout);
            configurationManager.SetValue("ChangeStateMachineStatusTimeout1", ChangeStateTimeout);



            configurationManager.SetValue("IsSaveToNonVolatileCheckedInWriteWindow", IsSaveToNonVolatileCheckedInWriteWindow);





            // MOTION
            configurationManager.SetValue("IsWatchDogActive", IsWatchDogActive);
            configurationManager.SetValue("WatchDogTime", WatchDogTime);
            configurationManager.SetValue("WatchDogSampleRate", WatchDogSampleRate);
            configurationManager.SetValue("DownloadBios", DownloadBios);


            // MACROS
            configurationManager.SetValue("MacrosPollingTime", MacrosPollingTime);


            // Acts only when the user toggled DownloadBios. Each controller's flag becomes the
            // inverse, so enabling the download marks every online controller as not yet
            // downloaded.
            if (_bDownloadBiosBK != _bDownloadBios)
            {
                foreach (MotionController mc in MCManagerClass.Instance.OnlineMControllers)
                {
                    mc.BiosDownloaded = !DownloadBios;
                }
            }

            // The configuration is persisted before the timeouts are pushed, so a failure in the
            // loop below cannot prevent the save.
            configurationManager.SaveConfiguration();

            try
            {
                // Applies the timeouts to live nodes so they take effect without reconnecting. An
                // exception stops the remaining nodes silently, and nodes already updated keep the
                // new values.
                foreach (MotionController mcl in MCManagerClass.Instance.OnlineMControllers)
                {
                    foreach (MCLIB_NET.Channel channel in mcl.OnlineInfo.Device.Instance.ChannelsGet())
                    {
                        foreach (MCLIB_NET.INode node in channel.NodesGet())
                        {
                            node.SetCommunicationTimeout(IOTimeout);
                            // Each node gets both the I/O timeout and the state-transition
                            // timeout, so one dialog value governs all channels of a controller.
                            node.MotionController.StateMachine.SetStatusTransitionTimeout(ChangeStateTimeout);
                        }
                    }
                }
            }
            catch { }
        }




        private void updateOptionsVisibility()
        {
            // All four are raised because the one that turns visible and the one that turns hidden
            // are not tracked separately.
            OnPropertyChanged("GeneralVisibility");
            OnPropertyChanged("SettingsVisibility");
            OnPropertyChanged("MotionVisibility");
            OnPropertyChanged("MacrosVisibility");
        }

        public Visibility GeneralVisibility
        {
            get
            {
                // An exact, case-sensitive comparison, so "general" would hide this section.
                if (_sCurrentItem == "General")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility SettingsVisibility
        {
            get
            {
                if (_sCurrentItem == "Settings")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility MotionVisibility
        {
            get
            {
                if (_sCurrentItem == "Motion")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility MacrosVisibility
        {
            get
            {
                if (_sCurrentItem == "Macros")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        #endregion

       


    }
}
