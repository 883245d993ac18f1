using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// One drive macro as the drive takes it: the instructions written in order, the first one
    /// selecting the macro number.
    /// </summary>
    public class EmclMacro
    {
        public EmclMacro()
        {
            Instructions = new List<MacroInstruction>();
        }

        public List<MacroInstruction> Instructions { get; private set; }
    }
}
