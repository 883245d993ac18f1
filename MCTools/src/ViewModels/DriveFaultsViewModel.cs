/*
 * Keeps a list of the current drive's stored faults in step with the shared current-drive info and
 * lets the user clear that history. When the drive name changes, the controller is resolved again.
 * For MC7X controllers only, so is the object at index 0x1003 subindex 0x0 that holds the fault
 * count; other types give an empty list. A change of the fault message or count schedules one
 * refresh on the UI dispatcher. UpdateErrorsList reads the count and then each fault entry over
 * the network, and OnClearErrorsHistory writes zero to the count and refreshes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Telerik.Windows.Controls;

using Microsoft.Practices.Prism.Commands;

using MCManager;
using MCManager.Models;
using ResourceNames = MCManager.ResourceNames;

namespace MCTools.ViewModels
{
    public class DriveFaultsViewModel : ViewModelBase
    {
        private MotionController m_myMC;
        /// <summary>
        /// Fault-count object of the current controller. It is null when the controller is not an
        /// MC7X or could not be resolved; then UpdateErrorsList produces an empty list and
        /// OnClearErrorsHistory does nothing.
        /// </summary>
        private MCObject m_preDefineErrorFieldObject;

        private ObservableCollection<DriveFaultInfo> m_faultList;
        /// <summary>
        /// True while a refresh is queued on the dispatcher; fault notifications that arrive
        /// meanwhile are dropped, since the queued refresh reads the latest state.
        /// </summary>
        private bool m_isUpdating;

        public DriveFaultsViewModel()
        {
            m_myMC = null;
            m_preDefineErrorFieldObject = null;
            m_isUpdating = false;
            // Nothing is read until the drive info reports a Name change; until then ErrorsList is
            // null.
            MCManagerClass.Instance.CurrentDriveInfo.PropertyChanged += CurrentDriveInfo_PropertyChanged;
            ClearErrorsHistoryCommand = new DelegateCommand<object>(OnClearErrorsHistory);
        }

        private void CurrentDriveInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                // "N/A" clears the controller and resets the shared fault count to zero.
                if (MCManagerClass.Instance.CurrentDriveInfo.Name != "N/A")
                {
                    // The controller is resolved again only when none is held or the name differs,
                    // so repeated Name notifications for the same drive do not re-read the faults.
                    if (m_myMC == null || (m_myMC != null && m_myMC.Name != MCManagerClass.Instance.CurrentDriveInfo.Name))
                    {
                        bool bError = false;
                        try
                        {
                            m_myMC = GetCurrentController();

                            if (m_myMC.Type.Equals(MotionControllerType.MC7X))
                            {
                                m_preDefineErrorFieldObject = m_myMC.getObjectByIndex("0x1003", "0x0");

                                UpdateErrorsList();
                            }
                            else
                            {
                                m_preDefineErrorFieldObject = null;
                                UpdateErrorsList();
                            }
                        }
                        catch
                        {
                            // Reached when no controller can be resolved or its type or count
                            // object cannot be fetched; UpdateErrorsList reports its own errors
                            // and never lands here.
                            bError = true;
                        }
                        if (bError == true)
                        {
                            m_myMC = null;
                            m_preDefineErrorFieldObject = null;
                            MCManagerClass.Instance.CurrentDriveInfo.NumberOfFaults = 0;
                        }
                    }
                }
                else
                {
                    m_myMC = null;
                    m_preDefineErrorFieldObject = null;
                    MCManagerClass.Instance.CurrentDriveInfo.NumberOfFaults = 0;
                }
            }
            else if (e.PropertyName == "FaultMessage" || e.PropertyName == "NumberOfFaults")
            {
                if (!m_isUpdating)
                {
                    m_isUpdating = true;

                    // Posting to the application dispatcher makes the bound collection change on
                    // the UI thread, whatever thread raised the notification. The flag is cleared
                    // only after the refresh has run, and the refresh catches its own exceptions.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        UpdateErrorsList();
                        m_isUpdating = false;
                    }));
                }
            }
        }

        #region public properties

        public ObservableCollection<DriveFaultInfo> ErrorsList
        {
            get { return this.m_faultList; }
            set
            {
                this.m_faultList = value;
                OnPropertyChanged("ErrorsList");
                // ErrorsListVisible is also notified here, whereas UpdateErrorsList raises only
                // ErrorsList.
                OnPropertyChanged("ErrorsListVisible");
            }
        }

        public string ClearImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "clear_errors_26.png", null); }
        }
        #endregion

        #region commands

        public ICommand ClearErrorsHistoryCommand
        {
            get;
            private set;
        }

        public void OnClearErrorsHistory(object arg)
        {
            try
            {
                    if (m_myMC != null && m_preDefineErrorFieldObject != null)
                    {
                        // Writing zero to the count subindex clears the history on the drive. The
                        // confirmed write returns the object as the drive now holds it, and that
                        // replaces the cached one before the list is re-read.
                        m_preDefineErrorFieldObject.Value = "0";

                        MCObjectIOResult ioWriteResult = m_myMC.writeMCObjectToNetworkConfirmed(m_preDefineErrorFieldObject);

                        if (!ioWriteResult.ErrorFound)
                        {
                            m_preDefineErrorFieldObject = ioWriteResult.Object;
                            UpdateErrorsList();
                        }
                        else
                        {
                            throw new Exception("An error occurred when trying to clear the error history in drive.");
                        }
                    }
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }
        #endregion

        #region auxiliar methods
        /// <summary>
        /// Searches online controllers for the current drive name first, then offline ones. If
        /// neither has it, or a lookup throws, the caller gets an exception with the message
        /// "Unable to get current Drive".
        /// </summary>
        private MotionController GetCurrentController()
        {
            try
            {
                string sCurrentMCName = MCManagerClass.Instance.CurrentDriveInfo.Name;

                MotionController myMC = MCManagerClass.Instance.getOnlineMCByName(sCurrentMCName);

                if (myMC != null)
                {
                    return myMC;
                }
                myMC = MCManagerClass.Instance.getOfflineMCByName(sCurrentMCName);
                if (myMC != null)
                {
                    return myMC;
                }
                throw new Exception();
            }
            catch (Exception)
            {
                throw new Exception("Unable to get current Drive");
            }
        }
        private void UpdateErrorsList()
        {
            try
            {
                // After the first call, the same collection is cleared and refilled, so bindings
                // to it see item changes; the first call creates it without going through the
                // ErrorsList setter.
                if (m_faultList == null)
                    m_faultList = new ObservableCollection<DriveFaultInfo>();
                else
                    m_faultList.Clear();

                if (m_myMC != null && m_preDefineErrorFieldObject != null)
                {
                    MCObjectIOResult ioReadResult = m_myMC.readMCObjectFromNetworkConfirmed(m_preDefineErrorFieldObject);

                    if (ioReadResult.ErrorFound)
                    {
                        throw new Exception("Error reading the number of drive faults.");
                    }
                    // The count is read as an unsigned byte, so at most 255 entries are fetched; a
                    // count of 0 leaves the list empty.
                    byte dNumberOfFaults = DataConverter.getNumericValueU8(ioReadResult.Object.Value);

                    for (int ii = 1; ii <= dNumberOfFaults; ii++)
                    {
                        // The subindex text is "0x0" followed by the hex index: 1 gives "0x01", 10
                        // gives "0x0A" and 16 gives "0x010".
                        MCObjectIOResult ioReadSingleFaultResult = m_myMC.readMCObjectFromNetworkConfirmed("0x1003", "0x0" + ii.ToString("X"));

                        // An entry that fails to read is skipped without an error, so the list can
                        // hold fewer items than the count.
                        if (!ioReadSingleFaultResult.ErrorFound)
                        {
                            uint dFaultValue = DataConverter.getNumericValueU32(ioReadSingleFaultResult.Object.Value);

                            // Only the low 16 bits form the displayed code, while the description
                            // lookup gets the full 32-bit value; for example, 0x00012345 shows as
                            // "0x2345".
                            DriveFaultInfo faultvalue = new DriveFaultInfo("0x" + (0xFFFF & dFaultValue).ToString("X"), m_myMC.GetErrorDescription(dFaultValue));

                            m_faultList.Add(faultvalue);
                        }
                    }
                }
                OnPropertyChanged("ErrorsList");
            }
            catch (Exception e)
            {
                // A failure, including a failed count read, is shown to the user and leaves only
                // the entries added before it.
                MCManagerClass.ShowError("Error reading drive faults", "It was not possible to read the drive faults:" + Environment.NewLine + ErrorManager.GetFormattedErrorMessage(e.Message));
            }
        }
        #endregion
    }

    /// <summary>
    /// Code and description pair shown for one fault entry; UpdateErrorsList builds the code as hex
    /// text.
    /// </summary>
    public class DriveFaultInfo
    {
        public DriveFaultInfo(string sErrorCode, string sErrorDescription)
        {
            this.ErrorCode = sErrorCode;
            this.ErrorDescription = sErrorDescription;
        }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }
}
