/*
 * Backs the start pages. OnConnect asks the manager singleton to connect the drives on the
 * channel, and OnOpenOffline opens a drive with no node under the name typed in OfflineName.
 * Failures are reported through MCManagerClass.ShowError instead of being thrown.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;

namespace MCManager.ViewModels
{
    /// <summary>
    /// The start pages: connect the drives found on the channel, or open a drive without a node
    /// under a name.
    /// </summary>
    public class StartViewModel : ViewModelBase
    {
        private String _sOfflineName = "Offline1";

        public StartViewModel()
        {
            ConnectCommand = new DelegateCommand<object>(OnConnect);
            OpenOfflineCommand = new DelegateCommand<object>(OnOpenOffline);
        }

        public ICommand ConnectCommand { get; private set; }
        public ICommand OpenOfflineCommand { get; private set; }

        public String OfflineName
        {
            get { return _sOfflineName; }
            set { _sOfflineName = value; OnPropertyChanged("OfflineName"); }
        }

        public void OnConnect(object arg)
        {
            try
            {
                // It is an error only when the scan connects nothing and no drive is already
                // online, so scanning again while drives are connected stays silent.
                if (MCManagerClass.Instance.connectControllers().Count == 0 && MCManagerClass.Instance.OnlineMControllers.Count == 0)
                {
                    MCManagerClass.ShowError("Connect", "No drive was found on the communication channel.");
                }
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError("Connect", "Unable to connect to the drives: " + ErrorManager.GetFormattedErrorMessage(e.Message));
            }
        }

        private void OnOpenOffline(object arg)
        {
            // A null name counts as empty, and surrounding spaces are dropped before the checks.
            String sName = (OfflineName ?? String.Empty).Trim();
            MCManagerClass manager = MCManagerClass.Instance;
            if (sName.Length == 0 || manager.getOnlineMCByName(sName) != null || manager.getOfflineMCByName(sName) != null)
            {
                MCManagerClass.ShowError("Open offline drive", "Give the drive a name that no other drive has.");
                return;
            }
            manager.openOfflineController(sName);
            // Proposes the next default name from the count of offline drives: with two now open
            // it becomes Offline3.
            OfflineName = "Offline" + (manager.OfflineMControllers.Count + 1);
        }
    }
}
