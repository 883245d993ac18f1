using System;
using System.Collections.Generic;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's macro slots as last read from it (slot n is macro n), and whether they and the
    /// reserved memory (BIOS macros) are up to date on the drive.
    /// </summary>
    public partial class MotionController
    {
        public const int MACRO_SLOTS = 60;

        private readonly List<DriveMacroInfo> _macrosInfoData = Enumerable.Range(0, MACRO_SLOTS).Select(n => new DriveMacroInfo((UInt16)n)).ToList();

        public IEnumerable<DriveMacroInfo> MacrosInfoData
        {
            get { return _macrosInfoData; }
        }

        /// <summary>
        /// MacrosInfoData holds what the drive holds; cleared when macros are written.
        /// </summary>
        public bool MacrosInfoUpdated { get; set; }

        /// <summary>
        /// The reserved memory was written to the drive (or the user chose not to write it).
        /// </summary>
        public bool BiosDownloaded { get; set; }
    }
}
