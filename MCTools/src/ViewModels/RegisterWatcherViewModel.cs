/*
 * Drives a grid for watching registers on the currently selected online motion controller: each
 * row holds an index and subindex address plus the name, data type and value of the object found
 * there. Commands read or write one row or every row through the controller's confirmed network
 * calls, push the results into the controller, and then reformat the value of each valid row as
 * decimal or hex. The validate methods run when a cell is edited; they look the object up by
 * address, fill in the row's name, type and value, and set IsValidRegister, which gates both
 * reformatting and value edits. Each handler and validator sets _myMC from the current drive
 * before the private read, write and recalc helpers use it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MCManager;
using MCManager.Models;
using MCTools.Models;
using ResourceNames = MCManager.ResourceNames;
namespace MCTools.ViewModels
{
    public class RegisterWatcherViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Controller used by the private helpers; it is reassigned from GetCurrentController at
        /// the start of each command handler and of each validator that gets past its empty-input
        /// check, so the helpers act on whichever drive was current when that call began.
        /// </summary>
        private MotionController _myMC = null;
        /// <summary>
        /// When false, integer values are shown as upper-case hex with a "0x" prefix; when true, as
        /// plain decimal.
        /// </summary>
        private bool _bIsWatcherInDecimal;
        private ObservableCollection<RegisterWatchValue> _registersWatchList;


        #region Constructor
        public RegisterWatcherViewModel()
        {
            _bIsWatcherInDecimal = false;
            _registersWatchList = new ObservableCollection<RegisterWatchValue>();
            // The grid starts with one blank row; NewGridRow reads the last item through
            // ElementAt(Count - 1), which would throw on an empty list.
            _registersWatchList.Add(new RegisterWatchValue());

            ReadSingleRegisterValueCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnReadSingleRegisterValue);
            WriteSingleRegisterValueCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnWriteSingleRegisterValue);
            ReadAllRegisterValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnReadAllRegisterValues);
            WriteAllRegisterValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnWriteAllRegisterValues);
        }
        #endregion


        #region Drive group
        public string ClearImage
        {
            get
            {
                // Only the image file name is passed as the converter parameter; value, target
                // type and culture are null.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "clear_errors_26.png", null);
            }
        }
        public string DriveUploadImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "read_params_24.png", null);
            }
        }
        public string DriveDownloadImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "write_params_24.png", null);
            }
        }
        #endregion

        #region Register Watch Variables
        public bool IsWatcherInDecimal
        {
            get { return _bIsWatcherInDecimal; }
            // Switching base rewrites the Value text of every valid row from its current text,
            // e.g. a UNSIGNED8 row showing "0xFF" becomes "255" when set to true.
            set
            {
                _bIsWatcherInDecimal = value;
                this.OnPropertyChanged("IsWatcherInDecimal");

                RecalcWatcherValues();
            }
        }

        public ObservableCollection<RegisterWatchValue> RegistersWatchList
        {
            get { return _registersWatchList; }
            set
            {
                _registersWatchList = value;
                this.OnPropertyChanged("RegistersWatchList");
            }
        }

        public System.Windows.Input.ICommand ReadSingleRegisterValueCommand { get; private set; }
        /// <summary>
        /// The command parameter is the grid row; a null parameter does nothing. The row's Value is
        /// filled by the read, the read object is stored in the controller, and all rows are then
        /// reformatted, so the fresh value appears in the chosen base. Any failure, including no
        /// current drive, is shown as an error message.
        /// </summary>
        public void OnReadSingleRegisterValue(object arg)
        {
            try
            {
                _myMC = GetCurrentController();
                RegisterWatchValue regValue = null;
                if (arg != null)
                {
                    regValue = (RegisterWatchValue)arg;
                    MCObjectIOResult obj = ReadRegisterValue(regValue);
                    _myMC.setControllerNetworkValue(obj.Object);

                    RecalcWatcherValues();
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }

        public System.Windows.Input.ICommand WriteSingleRegisterValueCommand { get; private set; }
        /// <summary>
        /// Writes the row's current Value text to the device, stores the confirmed object in the
        /// controller and reformats all rows. For objects outside the generic category it then
        /// refreshes the models of that category from the controller's dictionary, so other views
        /// see the new value.
        /// </summary>
        public void OnWriteSingleRegisterValue(object arg)
        {
            try
            {
                _myMC = GetCurrentController();
                RegisterWatchValue regValue = null;
                if (arg != null)
                {
                    regValue = (RegisterWatchValue)arg;
                    MCObjectIOResult obj = WriteRegisterValue(regValue);
                    _myMC.setControllerNetworkValue(obj.Object);

                    RecalcWatcherValues();

                    if (CategoryHelper.GetCategory(obj.Object) != Category.GenericMCObjects)
                    {
                        CategoryHelper.UpdateModelsFromDictionaryFromCategory(CategoryHelper.GetCategory(obj.Object), _myMC);
                    }
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }

        public System.Windows.Input.ICommand ReadAllRegisterValuesCommand { get; private set; }
        /// <summary>
        /// Rows that cannot be read, such as the trailing blank row or an unknown address, are
        /// skipped one by one so that a single bad row does not abort the batch. Only successful
        /// results go into the collection handed to the controller.
        /// </summary>
        public void OnReadAllRegisterValues(object arg)
        {
            try
            {
                _myMC = GetCurrentController();
                if (_registersWatchList != null)
                {
                    var readResults = new ObservableCollection<MCObjectIOResult>();
                    foreach (RegisterWatchValue reg in _registersWatchList)
                    {
                        try
                        {
                            readResults.Add(ReadRegisterValue(reg));
                        }
                        catch (Exception) { continue; }   // if we are unable to read register, we will continue
                    }

                    // The collected IO results are turned into objects and stored in the
                    // controller in one call.
                    var obj = _myMC.getObjectsfromIOResult(readResults);
                    _myMC.setControllerNetworkValues(obj);

                    RecalcWatcherValues();
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }

        public System.Windows.Input.ICommand WriteAllRegisterValuesCommand { get; private set; }
        /// <summary>
        /// Same flow as the read-all handler but writing each row's Value; failing rows are
        /// skipped, and the successful writes are stored in one batch.
        /// </summary>
        public void OnWriteAllRegisterValues(object arg)
        {
            try
            {
                _myMC = GetCurrentController();
                if (_registersWatchList != null)
                {
                    var writeResults = new ObservableCollection<MCObjectIOResult>();
                    foreach (RegisterWatchValue reg in _registersWatchList)
                    {
                        try
                        {
                            writeResults.Add(WriteRegisterValue(reg));
                        }
                        catch (Exception) { continue; }   // if we are unable to write register, we will continue
                    }

                    var obj = _myMC.getObjectsfromIOResult(writeResults);
                    _myMC.setControllerNetworkValues(obj);

                    RecalcWatcherValues();

                    // Each written object outside the generic category triggers a model refresh
                    // for its category; several rows in one category refresh it once per row.
                    if (obj != null)
                    {
                        foreach (MCObject o in obj)
                        {
                            if (CategoryHelper.GetCategory(o) != Category.GenericMCObjects)
                            {
                                CategoryHelper.UpdateModelsFromDictionaryFromCategory(CategoryHelper.GetCategory(o), _myMC);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }


        // common methods

        public void NewGridRow()
        {
            // A blank row is appended only when the last row has a non-empty Index, so repeated
            // calls add at most one trailing blank row until it is filled in.
            var lastItem = _registersWatchList.ElementAt(_registersWatchList.Count - 1);
            if (lastItem != null && lastItem.Index != null && lastItem.Index != "")
            {
                _registersWatchList.Add(new RegisterWatchValue());
            }
        }

        /// <summary>
        /// The entered text is parsed as a 32-bit unsigned number and stored back as upper-case
        /// hex, e.g. a parsed value of 4096 becomes "0x1000". A missing subindex defaults to "0x00"
        /// before the lookup. Empty input clears the row's other fields and marks it invalid; the
        /// Index cell itself is not cleared here.
        /// </summary>
        internal void ValidateIndex(RegisterWatchValue rowItem, string sValue)
        {
            // Validate Index (Address)

            if (sValue != "")
            {
                try
                {
                    _myMC = GetCurrentController();
                }
                catch (Exception) { throw new Exception("Invalid Controller"); }

                try
                {
                    uint tempValue = DataConverter.getNumericValueU32(sValue);
                    // Index is assigned before the lookup, so if the lookup then fails the row
                    // keeps the new Index while IsValidRegister stays as it was.
                    rowItem.Index = "0x" + tempValue.ToString("X");

                    if (rowItem.SubIndex == null || rowItem.SubIndex == "")
                    {
                        rowItem.SubIndex = "0x00";
                    }
                    MCObject obj = _myMC.getObjectByIndex(rowItem.Index, rowItem.SubIndex);

                    if (obj == null) { throw new Exception(); }

                    rowItem.Name = obj.Name;
                    rowItem.DataType = obj.DataTypeGrid;
                    rowItem.Value = RecalcValue(obj, _bIsWatcherInDecimal);

                    rowItem.IsValidRegister = true;
                }
                catch (Exception)
                {
                    // Parse failures and addresses with no matching object both surface as
                    // "Invalid Index".
                    throw new Exception("Invalid Index");
                }
            }
            else
            {
                rowItem.SubIndex = "";
                rowItem.Name = "";
                rowItem.DataType = "";
                rowItem.Value = "";

                rowItem.IsValidRegister = false;
            }
        }

        /// <summary>
        /// The entered text is parsed as a byte and stored as hex without zero padding, e.g. 10
        /// becomes "0xA" and 0 becomes "0x0". The object is then looked up with the row's existing
        /// Index and, on success, the row is filled in and marked valid.
        /// </summary>
        internal void ValidateSubIndex(RegisterWatchValue rowItem, string sValue)
        {
            // Validate SubIndex

            if (sValue != "")
            {
                try
                {
                    _myMC = GetCurrentController();
                }
                catch (Exception) { throw new Exception("Invalid Controller"); }

                try
                {
                    byte tempValue = DataConverter.getNumericValueU8(sValue);
                    rowItem.SubIndex = "0x" + tempValue.ToString("X");

                    MCObject obj = _myMC.getObjectByIndex(rowItem.Index, rowItem.SubIndex);

                    if (obj == null) { throw new Exception(); }

                    rowItem.Name = obj.Name;
                    rowItem.DataType = obj.DataTypeGrid;
                    rowItem.Value = RecalcValue(obj, _bIsWatcherInDecimal);

                    rowItem.IsValidRegister = true;
                }
                catch (Exception)
                {
                    // Failures here are reported with the same "Invalid Index" message as in
                    // ValidateIndex.
                    throw new Exception("Invalid Index");
                }
            }
            else
            {
                // An empty subindex is only accepted while the row has no index.
                if (rowItem.Index != null && rowItem.Index != "")
                {
                    throw new Exception("Invalid SubIndex");
                }
            }
        }

        /// <summary>
        /// A value can only be edited on a row already marked valid. The raw text is stored first
        /// and then reparsed and reformatted through the object's data type, so "255" on a
        /// UNSIGNED8 row in hex mode becomes "0xFF".
        /// </summary>
        internal void ValidateValue(RegisterWatchValue rowItem, string sValue)
        {
            // Validate Value

            if (sValue != "")
            {
                try
                {
                    _myMC = GetCurrentController();
                }
                catch (Exception) { throw new Exception("Invalid Controller"); }

                if (rowItem.IsValidRegister)
                {
                    try
                    {
                        rowItem.Value = sValue;
                        rowItem.Value = RecalcValue(rowItem, _bIsWatcherInDecimal);
                    }
                    catch (Exception)
                    {
                        throw new Exception("Invalid Value");
                    }
                }
                else
                {
                    throw new Exception("Register is not valid");
                }
            }
            else
            {
                // Clearing the value is rejected for any row whose Name is not the empty string,
                // which includes a null Name.
                if (rowItem.Name != "")
                {
                    throw new Exception("Invalid Value");
                }
            }
        }

        /// <summary>
        /// Resolves the online controller whose name matches the current drive. A missing drive, a
        /// null lookup result or any exception becomes "Unable to get current Drive".
        /// </summary>
        private MotionController GetCurrentController()
        {
            try
            {
                string sCurrentDrive = MCManagerClass.Instance.CurrentDriveInfo.Name;
                var localMC = MCManagerClass.Instance.getOnlineMCByName(sCurrentDrive);
                if (localMC != null) { return localMC; }
                else { throw new Exception(); }
            }
            catch (Exception)
            {
                throw new Exception("Unable to get current Drive");
            }
        }

        /// <summary>
        /// The row's Value is set from the read result before ErrorFound is checked, so the row
        /// text changes even when the method then throws. The result is returned so the read-all
        /// handler can batch it.
        /// </summary>
        private MCObjectIOResult ReadRegisterValue(RegisterWatchValue registerWatchValue)
        {
            MCObject obj = _myMC.getObjectByIndex(registerWatchValue.Index, registerWatchValue.SubIndex);
            if (obj != null)
            {
                var readResult = _myMC.readMCObjectFromNetworkConfirmed(obj);
                registerWatchValue.Value = readResult.Object.Value;

                if (readResult.ErrorFound == true)
                {
                    throw new Exception("Unable to read MCObject");
                }
                else
                {
                    return readResult;
                }
            }
            else
            {
                throw new Exception("Unable to get MCObject");
            }
        }

        /// <summary>
        /// The row's text is copied into the controller's object, written with confirmation, and
        /// the value in the write result is copied back into the row before ErrorFound is checked.
        /// </summary>
        private MCObjectIOResult WriteRegisterValue(RegisterWatchValue registerWatchValue)
        {
            MCObject obj = _myMC.getObjectByIndex(registerWatchValue.Index, registerWatchValue.SubIndex);
            if (obj != null)
            {
                obj.Value = registerWatchValue.Value;
                var writeResult = _myMC.writeMCObjectToNetworkConfirmed(obj);
                registerWatchValue.Value = writeResult.Object.Value;

                if (writeResult.ErrorFound == true)
                {
                    throw new Exception("Unable to write MCObject");
                }
                else
                {
                    return writeResult;
                }
            }
            else
            {
                throw new Exception("Unable to get MCObject");
            }
        }

        /// <summary>
        /// Copies the row's text into the controller's object before formatting, so reformatting a
        /// row also overwrites that object's Value with the row's text.
        /// </summary>
        private string RecalcValue(RegisterWatchValue value, bool bDecimal)
        {
            MCObject obj = _myMC.getObjectByIndex(value.Index, value.SubIndex);

            if (obj == null) { throw new Exception(); }

            obj.Value = value.Value;

            return RecalcValue(obj, bDecimal);
        }

        /// <summary>
        /// Integer types are parsed at their own width and shown in the requested base; signed
        /// types in hex show the two's-complement bits, e.g. an INTEGER8 of -1 gives "0xFF" and an
        /// INTEGER16 of -1 gives "0xFFFF". Any other data type returns the object's SyncValue and
        /// ignores bDecimal.
        /// </summary>
        private string RecalcValue(MCObject obj, bool bDecimal)
        {
            string sValue = "";
            DataTypeValue dataType = obj.DataType;

            switch (dataType)
            {
                case DataTypeValue.UNSIGNED8:
                    byte u8 = DataConverter.getNumericValueU8(obj.Value);
                    if (bDecimal)
                    {
                        sValue = u8.ToString();
                    }
                    else
                    {
                        sValue = "0x" + u8.ToString("X");
                    }
                    break;

                case DataTypeValue.UNSIGNED16:
                    ushort u16 = DataConverter.getNumericValueU16(obj.Value);
                    if (bDecimal)
                    {
                        sValue = u16.ToString();
                    }
                    else
                    {
                        sValue = "0x" + u16.ToString("X");
                    }
                    break;

                case DataTypeValue.UNSIGNED32:
                    uint u32 = DataConverter.getNumericValueU32(obj.Value);
                    if (bDecimal)
                    {
                        sValue = u32.ToString();
                    }
                    else
                    {
                        sValue = "0x" + u32.ToString("X");
                    }
                    break;

                case DataTypeValue.UNSIGNED64:
                    ulong u64 = DataConverter.getNumericValueU64(obj.Value);
                    if (bDecimal)
                    {
                        sValue = u64.ToString();
                    }
                    else
                    {
                        sValue = "0x" + u64.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER8:
                    sbyte s8 = DataConverter.getNumericValue8(obj.Value);
                    if (bDecimal)
                    {
                        sValue = s8.ToString();
                    }
                    else
                    {
                        sValue = "0x" + s8.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER16:
                    short s16 = DataConverter.getNumericValue16(obj.Value);
                    if (bDecimal)
                    {
                        sValue = s16.ToString();
                    }
                    else
                    {
                        sValue = "0x" + s16.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER32:
                    int s32 = DataConverter.getNumericValue32(obj.Value);
                    if (bDecimal)
                    {
                        sValue = s32.ToString();
                    }
                    else
                    {
                        sValue = "0x" + s32.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER64:
                    long s64 = DataConverter.getNumericValue64(obj.Value);
                    if (bDecimal)
                    {
                        sValue = s64.ToString();
                    }
                    else
                    {
                        sValue = "0x" + s64.ToString("X");
                    }

                    break;

                default:
                    // The default branch reads SyncValue, not the Value just copied in by the row
                    // overload.
                    sValue = obj.SyncValue;
                    break;
            }

            return sValue;
        }

        private void RecalcWatcherValues()
        {
            // Rows that are not valid, or whose text fails to parse, keep their current text; the
            // loop moves on to the next row.
            foreach (RegisterWatchValue s in _registersWatchList)
            {
                try
                {
                    // we will recalc only valid registers
                    if (s.IsValidRegister)
                    {
                        s.Value = RecalcValue(s, _bIsWatcherInDecimal);
                    }
                }
                catch (Exception) { continue; } // continue with next one
            }

            // The change notification is raised for the whole collection property after the loop,
            // once per call rather than once per row.
            this.OnPropertyChanged("RegistersWatchList");
        }

        #endregion
    }
}
