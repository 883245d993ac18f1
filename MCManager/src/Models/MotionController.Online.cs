using System;
using System.Collections.Generic;
using System.Windows.Input;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    /// <summary>
    /// Called when one of the drive's tool windows closed: the window's type ("SCOPE", "MOTION",
    /// "COMPOSER", "GUIDEDTUNING", "CUSTOMAPP1", "UNITSCONVERTER") and the drive's name.
    /// </summary>
    public delegate void WindowClosedDelegate(String sType, String sName);

    public partial class MotionController
    {
        private readonly List<WindowClosedDelegate> _windowClosedDelegates = new List<WindowClosedDelegate>();
        private readonly List<CloseSettingDelegate> _closeSettingDelegates = new List<CloseSettingDelegate>();
        private bool _bScopeWindowOpen;
        private bool _bMotionWindowOpen;
        private bool _bComposerWindowOpen;
        private bool _bGuidedTuningWindowOpen;
        private bool _bCustomApp1WindowOpen;

        /// <summary>
        /// Where the drive is on the network; a drive opened from a file has one without a Device.
        /// </summary>
        public OnlineInfo OnlineInfo { get; set; }

        public String DisplayName
        {
            get
            {
                if (OnlineInfo != null && !String.IsNullOrEmpty(OnlineInfo.ProductNameStr))
                {
                    return Name + " - " + OnlineInfo.ProductNameStr;
                }
                return Name;
            }
        }

        /// <summary>
        /// The drive's node on the network; 0 when it is not online.
        /// </summary>
        public UInt32 NetworkID
        {
            get { return OnlineInfo == null ? 0u : OnlineInfo.NodeID; }
        }

        /// <summary>
        /// The mode last chosen in the drive's motion window.
        /// </summary>
        public MotionModes MotionModeSelected { get; set; }

        #region Tool windows
        /// <summary>
        /// Each window sets its flag while it is open and gives its close command, so closing the
        /// drive closes its windows; clearing a flag tells the window-closed delegates.
        /// </summary>
        public bool ScopeWindowOpen
        {
            get { return _bScopeWindowOpen; }
            set { SetWindowOpen(ref _bScopeWindowOpen, value, "SCOPE"); }
        }

        public bool MotionWindowOpen
        {
            get { return _bMotionWindowOpen; }
            set { SetWindowOpen(ref _bMotionWindowOpen, value, "MOTION"); }
        }

        public bool ComposerWindowOpen
        {
            get { return _bComposerWindowOpen; }
            set { SetWindowOpen(ref _bComposerWindowOpen, value, "COMPOSER"); }
        }

        public bool GuidedTuningWindowOpen
        {
            get { return _bGuidedTuningWindowOpen; }
            set { SetWindowOpen(ref _bGuidedTuningWindowOpen, value, "GUIDEDTUNING"); }
        }

        public bool CustomApp1WindowOpen
        {
            get { return _bCustomApp1WindowOpen; }
            set { SetWindowOpen(ref _bCustomApp1WindowOpen, value, "CUSTOMAPP1"); }
        }

        /// <summary>
        /// A settings wizard of the drive is open (not tracked by the windows manager).
        /// </summary>
        public bool WizardWindowOpen { get; set; }

        public ICommand ScopeCloseCommand { get; set; }
        public ICommand MotionCloseCommand { get; set; }
        public ICommand ComposerCloseCommand { get; set; }
        public ICommand GuidedTuningCloseCommand { get; set; }
        public ICommand CustomApp1CloseCommand { get; set; }
        public ICommand WizardCloseCommand { get; set; }

        private void SetWindowOpen(ref bool bField, bool bOpen, String sType)
        {
            bField = bOpen;
            if (!bOpen)
            {
                OnWindowClosed(sType);
            }
        }

        internal void OnWindowClosed(String sType)
        {
            foreach (WindowClosedDelegate windowClosed in _windowClosedDelegates.ToArray())
            {
                windowClosed(sType, Name);
            }
        }

        public void addWindowClosedDelegate(WindowClosedDelegate windowClosed)
        {
            if (!_windowClosedDelegates.Contains(windowClosed))
            {
                _windowClosedDelegates.Add(windowClosed);
            }
        }

        /// <summary>
        /// Closes the drive's open windows through their close commands.
        /// </summary>
        internal void CloseWindows()
        {
            CloseWindow(ScopeWindowOpen, ScopeCloseCommand);
            CloseWindow(MotionWindowOpen, MotionCloseCommand);
            CloseWindow(ComposerWindowOpen, ComposerCloseCommand);
            CloseWindow(GuidedTuningWindowOpen, GuidedTuningCloseCommand);
            CloseWindow(CustomApp1WindowOpen, CustomApp1CloseCommand);
            CloseWindow(WizardWindowOpen, WizardCloseCommand);
        }

        private static void CloseWindow(bool bOpen, ICommand closeCommand)
        {
            if (bOpen && closeCommand != null && closeCommand.CanExecute(null))
            {
                closeCommand.Execute(null);
            }
        }
        #endregion

        #region Delegates
        /// <summary>
        /// A drive keeps the name it was connected or opened under, so the delegate is never
        /// called.
        /// </summary>
        public void addNameDelegate(NameChangedDelegate nameChanged)
        {
        }

        /// <summary>
        /// Called when the drive is closed, so its pages stop what they run for it.
        /// </summary>
        public void addCloseSettingDelegate(CloseSettingDelegate closeSetting)
        {
            _closeSettingDelegates.Add(closeSetting);
        }

        public void removeCloseSettingDelegate(CloseSettingDelegate closeSetting)
        {
            _closeSettingDelegates.Remove(closeSetting);
        }

        internal void OnCloseSettings()
        {
            foreach (CloseSettingDelegate closeSetting in _closeSettingDelegates.ToArray())
            {
                closeSetting();
            }
        }
        #endregion

        #region Watchdog
        /// <summary>
        /// Called around each movement of the motion window. The drive has no watchdog object and
        /// the user's watchdog settings name none, so there is nothing to arm.
        /// </summary>
        public void EnableWatchDog()
        {
        }

        public void DisableWatchDog()
        {
        }
        #endregion
    }
}
