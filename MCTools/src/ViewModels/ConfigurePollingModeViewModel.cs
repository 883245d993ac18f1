/*
 * Edits scope polling settings in a dialog on a copy taken from the MainRegion context, which is
 * cleared when the dialog is built. Ok hands the edited copy back through that context. Cancel
 * puts back only the shared cursor dot brush and leaves the context null. Both commands close
 * Window, so it must be set before either runs.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCLocalization.Resources;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCTools.Models.Scope;

namespace MCTools.ViewModels
{
    public class ConfigurePollingModeViewModel : ViewModelBase
    {
        /// <summary>
        /// Its MainRegion context carries the settings in, and on Ok carries the edited copy back
        /// out.
        /// </summary>
        private readonly IRegionManager _regionManager;

        #region AdditionalTools

        #region Members

        private RadWindow _window;
        private PollingModeSettings _pollingModeSettings;
        private System.Windows.Media.Brush _openedScopeDotBrush;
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
            }
        }
        /// <summary>
        /// Writes go to the copy only; the caller sees them only if Ok returns the copy.
        /// </summary>
        public uint SampleRate
        {
            get
            {
                return _pollingModeSettings.SampleRate;
            }

            set
            {
                _pollingModeSettings.SampleRate = value;
                this.OnPropertyChanged("SampleRate");
            }
        }
        /// <summary>
        /// Limits are read from the copy and have no setters here.
        /// </summary>
        public uint MinSampleRate
        {
            get
            {
                return _pollingModeSettings.MinSampleRate;
            }
        }
        public uint MaxSampleRate
        {
            get
            {
                return _pollingModeSettings.MaxSampleRate;
            }
        }

        public uint TimeScale
        {
            get
            {
                return _pollingModeSettings.TimeScale;
            }

            set
            {
                _pollingModeSettings.TimeScale = value;
                this.OnPropertyChanged(() => this.TimeScale);
            }
        }
        public bool DisplayCursorDot
        {
            get
            {
                return _pollingModeSettings.DisplayCursorDot;
            }

            set
            {
                _pollingModeSettings.DisplayCursorDot = value;
                this.OnPropertyChanged(() => this.DisplayCursorDot);
            }
        }
        public uint MinTimeScale
        {
            get
            {
                return _pollingModeSettings.MinTimeScale;
            }
        }
        public uint MaxTimeScale
        {
            get
            {
                return _pollingModeSettings.MaxTimeScale;
            }
        }

        #endregion
        #region Constructor

        public ConfigurePollingModeViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // The context must hold a PollingModeSettings when the dialog is built, or the cast
            // throws.
            this._pollingModeSettings = new PollingModeSettings((PollingModeSettings)_regionManager.Regions["MainRegion"].Context);
            // The cursor dot brush is shared, not copied: kept for Cancel to put back.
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
        /// Returns the edited copy through the region context, then closes the window.
        /// </summary>
        public void OnOk(object arg)
        {
            _regionManager.Regions["MainRegion"].Context = _pollingModeSettings;
            _window.Close();
        }

        #endregion

        #region Cancel

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Puts back only the brush; the copy's edits are dropped because nothing hands the copy
        /// back.
        /// </summary>
        public void OnCancel(object arg)
        {
            MCManager.Models.MCManagerClass.Instance.ScopeDotBrush = _openedScopeDotBrush;
            _window.Close();
        }

        #endregion
        #endregion
    }
}
