/*
 * Edits scope monitoring settings in a dialog. The constructor takes the settings from the
 * MainRegion context, works on a copy, records the values Cancel restores and clears the context.
 * Ok puts the edited copy back into the context, while Cancel restores the recorded values and
 * leaves the context null. In both cases the window is closed, so Window must be set before either
 * command runs.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLocalization.Resources;
using System;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCTools.Models.Scope.Enums;
using MCTools.Models.Scope;

namespace MCTools.ViewModels
{
    public class ConfigureMonitoringModeViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Looked up from the service locator; its MainRegion context carries the settings into
        /// this dialog and, on Ok, back out.
        /// </summary>
        private readonly IRegionManager _regionManager;
        private MonitoringModeSettings _monitoringModeSettings;
        /// <summary>
        /// The monitoring time and trigger delay as opened, written back by Cancel.
        /// </summary>
        private double _dOpenedMonitoringTime;
        private double _dOpenedTriggerDelay;
        private System.Windows.Media.Brush _openedScopeDotBrush;
        #endregion

        #region Properties 

        private RadWindow _window;
        public RadWindow Window
        {
            get
            {
                return _window;
            }

            set
            {
                _window = value;
                this.OnPropertyChanged(() => this.Window);
            }
        }

        #region Fixedproperties

        /// <summary>
        /// These limits and rates are read straight from the edited copy; only the setters below
        /// write to it.
        /// </summary>
        public ushort MaxSamplingRate
        {
            get
            {
                return _monitoringModeSettings.MaxSamplingRate;
            }
        }

        public double ActualDriveSamplingRate
        {
            get
            {
                // Rounded to two decimals for display, so 1234.5678 is shown as 1234.57.
                return Math.Round(_monitoringModeSettings.ActualDriveSamplingRate,2);
            }
        }

        public double MonitoringTime
        {
            get
            {
                return _monitoringModeSettings.MonitoringTime;
            }

            // The sampling rate is announced as well, so it is read again from the settings after
            // the time changes.
            set
            {
                _monitoringModeSettings.MonitoringTime = value;
                this.OnPropertyChanged(() => this.MonitoringTime);
                this.OnPropertyChanged(() => this.ActualDriveSamplingRate);
            }
        }

        public uint MinMonitoringTime
        {
            get
            {
                return _monitoringModeSettings.MinMonitoringTime;
            }
        }

        public uint MaxMonitoringTime
        {
            get
            {
                return _monitoringModeSettings.MaxMonitoringTime;
            }
        }

        public MonitoringTriggers TriggerValue
        {
            get
            {
                return _monitoringModeSettings.TriggerValue;
            }

            set
            {
                _monitoringModeSettings.TriggerValue = value;
                this.OnPropertyChanged(() => this.TriggerValue);
            }
        }

        public double TriggerDelay
        {
            get
            {
                return _monitoringModeSettings.TriggerDelay;
            }

            set
            {
                _monitoringModeSettings.TriggerDelay = value;
                this.OnPropertyChanged(() => this.TriggerDelay);
            }
        }

        public bool AutoRearmEnabled
        {
            get
            {
                return _monitoringModeSettings.AutoRearmEnabled;
            }

            set
            {
                _monitoringModeSettings.AutoRearmEnabled = value;
                this.OnPropertyChanged(() => this.AutoRearmEnabled);
            }
        }

        public ushort AutoRearmDelay
        {
            get
            {
                return _monitoringModeSettings.AutoRearmDelay;
            }

            set
            {
                _monitoringModeSettings.AutoRearmDelay = value;
                this.OnPropertyChanged(() => this.AutoRearmDelay);
            }
        }

        public bool DisplayCursorDot
        {
            get
            {
                return _monitoringModeSettings.DisplayCursorDot;
            }

            set
            {
                _monitoringModeSettings.DisplayCursorDot = value;
                this.OnPropertyChanged(() => this.DisplayCursorDot);
            }
        }

        #endregion
        #endregion

        #region Constructor

        public ConfigureMonitoringModeViewModel()
        {
            // The MainRegion context must hold a MonitoringModeSettings when the dialog is built,
            // or the cast throws.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // A copy is edited, but it shares the drive's monitoring and the cursor dot brush with
            // the caller's settings: what they hold now is kept for Cancel to put back.
            this._monitoringModeSettings = new MonitoringModeSettings((MonitoringModeSettings)_regionManager.Regions["MainRegion"].Context);
            _dOpenedMonitoringTime = _monitoringModeSettings.MonitoringTime;
            _dOpenedTriggerDelay = _monitoringModeSettings.TriggerDelay;
            _openedScopeDotBrush = MCManager.Models.MCManagerClass.Instance.ScopeDotBrush;

            // With the context cleared here, it holds the edited copy after Ok and stays null
            // after Cancel.
            _regionManager.Regions["MainRegion"].Context = null;

            this.OkCommand = new DelegateCommand<object>(OnOk);
            this.CancelCommand = new DelegateCommand<object>(OnCancel);
        }
        #endregion

        #region Ok

        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Hands the edited copy back through the region context, then closes the window.
        /// </summary>
        public void OnOk(object arg)
        {
            _regionManager.Regions["MainRegion"].Context = _monitoringModeSettings;
            _window.Close();
        }

        #endregion

        #region Cancel

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Only monitoring time, trigger delay and the dot brush are restored. Other edits stay on
        /// the copy, which is not handed back, since the context remains null.
        /// </summary>
        public void OnCancel(object arg)
        {
            _monitoringModeSettings.MonitoringTime = _dOpenedMonitoringTime;
            _monitoringModeSettings.TriggerDelay = _dOpenedTriggerDelay;
            MCManager.Models.MCManagerClass.Instance.ScopeDotBrush = _openedScopeDotBrush;
            _window.Close();
        }

        #endregion
    }
}
