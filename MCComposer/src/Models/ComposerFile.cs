/*
 * Keeps one in-memory macro file per drive name and passes loading and saving on to a serializer.
 * A drive's file is created as "Unnamed.ximf" the first time it is asked for. ClearFile tears that
 * file down and leaves a null slot, so the next request builds a fresh one. Each new file starts
 * with 60 empty macros, eleven fixed interruption entries and a block budget. RecalcMemoryUsage
 * rebuilds the budget by compiling every macro and summing what each one reports. Macro copy and
 * cut go through ComposerMacro's add and delete methods, so they pass its size check and leave
 * undo steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    /// <summary>
    /// Single shared instance reached through Instance. The constructor is private, so every drive
    /// file lives in the one dictionary below.
    /// </summary>
    public class ComposerFileManager : ViewModelBase
    {
        /// <summary>
        /// Maps a drive name to its file. A key may hold null after ClearFile, and GetDriveFile
        /// treats that the same as a missing key.
        /// </summary>
        private Dictionary<string, ComposerFile> _files;

        //Helper to serialize to XIMF file
        private ComposerFileSerializer _fileSerializer;

        //Singleton variables
        private static ComposerFileManager instance;
        //Singleton constructor
        private ComposerFileManager()
        {
            //Init values
            _files = new Dictionary<string, ComposerFile>();
            _fileSerializer = new ComposerFileSerializer();
        }

        //Singleton GetInmstance accesor
        public static ComposerFileManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ComposerFileManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Creates and stores a new "Unnamed.ximf" file when the key is absent or its value was
        /// nulled by ClearFile, so callers never get null back.
        /// </summary>
        internal ComposerFile GetDriveFile(String sDriveName)
        {
            if(_files.ContainsKey(sDriveName))
            {
                if (_files[sDriveName] == null)
                {
                    _files[sDriveName] = new ComposerFile("Unnamed.ximf");
                }
                return _files[sDriveName];
            }
            else
            {
                _files[sDriveName] = new ComposerFile("Unnamed.ximf");
                return _files[sDriveName];
            }
        }

        /// <summary>
        /// Does nothing for an unknown drive or an already cleared slot. Otherwise it drops each
        /// function's delegate and empties each macro's undo history and function list before
        /// emptying the macro list itself.
        /// </summary>
        internal void ClearFile(string sDriveName)
        {
            if(_files.ContainsKey(sDriveName) && (_files[sDriveName] != null))
            {
                ComposerFile cFile = _files[sDriveName];
                foreach (ComposerMacro macro in cFile.Macros)
                {
                    foreach (IComposerFunction current in macro.Functions)
                    {
                        current.Delegate = null;
                    }
                    macro.ClearMemento();
                    macro.Functions.Clear();
                }
                cFile.Macros.Clear();
                // The key is kept with a null value rather than removed, and the next GetDriveFile
                // call replaces it with a new empty file.
                _files[sDriveName] = null;
            }
        }

        /// <summary>
        /// The loaded file is only returned and is not stored under any drive name. A null result
        /// from the serializer becomes a general exception.
        /// </summary>
        public ComposerFile LoadComposerFile(string sFilePath, string sFileName, OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            ComposerFile newComposerFile = _fileSerializer.LoadComposerFile(sFilePath, sFileName, valuesDelegate, mc);
            if( newComposerFile != null )
            {
                return newComposerFile;
            }

            throw new Exception("Unexpected error loading file");
        }

        public void SaveSingleMacroToFile(string sFilePath, string sFileName, ComposerMacro macro)
        {
            _fileSerializer.SaveSingleMacroToFile(sFilePath, sFileName, macro);
        }

        public void SaveMacrosToFile(string sFilePath, string sFileName, ComposerFile composerFile)
        {
            _fileSerializer.SaveAllMacrosToFile(sFilePath, sFileName, composerFile);
        }
    }

    public class ComposerFile : ViewModelBase
    {
        private string _sFileName;
        private ObservableCollection<ComposerMacro> _macros;
        private ObservableCollection<ComposerInterruption> _interruptions;
        private MemoryInfo _memoryInfo;

        public ComposerFile(string sFileName)
        {
            _sFileName = sFileName;
            CreateComposerMacros();
            CreateInterruptionsInfoValues();
            InitMemoryInfoValues();
        }

        public string Name
        {
            get { return _sFileName; }
            set
            {
                _sFileName = value;
                OnPropertyChanged("Name");
            }
        }

        public ObservableCollection<ComposerMacro> Macros
        {
            get { return _macros; }
            set
            {
                _macros = value;
                OnPropertyChanged("Macros");
            }
        }

        public ObservableCollection<ComposerInterruption> Interruptions
        {
            get { return _interruptions; }
            set
            {
                _interruptions = value;
                OnPropertyChanged("Interruptions");
            }
        }

        public MemoryInfo Memory
        {
            get { return _memoryInfo; }
            set
            {
                _memoryInfo = value;
                OnPropertyChanged("Memory");
            }
        }

        /// <summary>
        /// Linear search by number that returns null when no macro has it. For example, 60 matches
        /// nothing in a file built by this constructor, whose macros are numbered 0 to 59.
        /// </summary>
        public ComposerMacro GetMacro(ushort u16MacroNumber)
        {
            ComposerMacro foundComposerMacro = null;
            foreach (ComposerMacro macro in _macros)
            {
                if (macro.Number == u16MacroNumber)
                {
                    foundComposerMacro = macro;
                    break;
                }
            }
            return foundComposerMacro;
        }

        /// <summary>
        /// Both numbers must name macros in this file. Two missing numbers return early because
        /// both lookups give null, while a single missing one throws NullReferenceException. The
        /// target is emptied first, then each source function is duplicated and appended through
        /// addFunction, so each copy passes the 128-block check and adds an undo step.
        /// </summary>
        internal void MoveMacroFunctions(ushort u16MacroNumberFrom, ushort u16MacroNumberTo, bool bIsCutOperation)
        {
            //Get from macro / to macro
            ComposerMacro MacroFrom = GetMacro(u16MacroNumberFrom);
            ComposerMacro MacroTo = GetMacro(u16MacroNumberTo);
            //A macro copied or moved onto itself stays as it is
            if (MacroFrom == MacroTo)
            {
                return;
            }

            //Delete all current functions on macro to
            MacroTo.deleteAllFunctions();
            //Copy functions
            foreach (IComposerFunction func in MacroFrom.Functions)
            {
                MacroTo.addFunction(MacroFrom.createDuplicateFunction(func),null);
            }

            //Clear macro functions is this is a CUT function
            if (bIsCutOperation)
            {
                // The source is emptied only after every copy has succeeded, so if addFunction
                // throws partway the source keeps its functions.
                MacroFrom.deleteAllFunctions();
            }
        }

        /// <summary>
        /// Resets the file totals, then has each macro compile itself, which refreshes that macro's
        /// Memory through UpdateMemoryUsage, and adds its used count here. For example, macros
        /// using 4 and 5 blocks give 9 used and 7671 free. An exception from any macro's code
        /// generation stops the loop and leaves the totals partial.
        /// </summary>
        internal void RecalcMemoryUsage()
        {
            //Init memory info
            InitMemoryInfoValues();

            foreach (ComposerMacro macro in Macros)
            {
                //Calc composer file memory usage
                macro.getMacroCode(); // Force to calculate function byte size.
                _memoryInfo.UsedMemory += macro.Memory.UsedMemory;
                _memoryInfo.FreeMemory -= macro.Memory.UsedMemory;
            }
        }

        private void CreateComposerMacros()
        {
            _macros = new ObservableCollection<ComposerMacro>();

            //Create containers for 60 macros
            for (ushort i = 0; i < 60; i++)
            {
                // Macro numbers run 0 to 59, match their list positions and start with empty
                // descriptions.
                _macros.Add(new ComposerMacro(i, ""));
            }
        }

        private void CreateInterruptionsInfoValues()
        {
            _interruptions = new ObservableCollection<ComposerInterruption>();

            // Eleven fixed entries with codes 0x01 to 0x0b in list order, built the same way for
            // every new file.
            _interruptions.Add(new ComposerInterruption("0x01", "GPI1 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x02", "GPI2 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x03", "GPI3 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x04", "GPI4 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x05", "Timer 1 overflow"));
            _interruptions.Add(new ComposerInterruption("0x06", "Timer 2 overflow"));
            _interruptions.Add(new ComposerInterruption("0x07", "Timer 3 underflow"));
            _interruptions.Add(new ComposerInterruption("0x08", "Timer 4 underflow"));
            _interruptions.Add(new ComposerInterruption("0x09", "User I2t exceeded"));
            _interruptions.Add(new ComposerInterruption("0x0a", "HS_GPI1 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x0b", "HS_GPI2 state enabled"));
        }

        private void InitMemoryInfoValues()
        {
            // The existing MemoryInfo object is reused, so anything already holding the Memory
            // reference sees the reset values in place.
            if (_memoryInfo == null)
            {
                _memoryInfo = new MemoryInfo();
            }
            _memoryInfo.UsedMemory = 0;
            _memoryInfo.FreeMemory = 7680;
            _memoryInfo.ReservedMemory = 512;
        }
    }
}
