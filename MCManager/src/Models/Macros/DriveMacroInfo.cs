using System;

namespace MCManager.Models
{
    /// <summary>
    /// A macro slot of the drive as last read from it: its code and how many instruction words it
    /// holds.
    /// </summary>
    public class DriveMacroInfo
    {
        public DriveMacroInfo(UInt16 u16MacroNumber)
        {
            MacroNumber = u16MacroNumber;
            MacroCode = new EmclMacro();
        }

        public UInt16 MacroNumber { get; private set; }
        public EmclMacro MacroCode { get; set; }
        public int MacroInstructionsCount { get; set; }
    }
}
