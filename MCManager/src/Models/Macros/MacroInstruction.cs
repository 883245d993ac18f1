using System;

namespace MCManager.Models
{
    /// <summary>
    /// One macro line: Value is written to the drive object Index/Subindex; a line with an empty
    /// Index carries only its Comment.
    /// </summary>
    public class MacroInstruction
    {
        public MacroInstruction(String sIndex, String sSubindex, String sValue) : this(sIndex, sSubindex, sValue, "")
        {
        }

        public MacroInstruction(String sIndex, String sSubindex, String sValue, String sComment)
        {
            Index = sIndex;
            Subindex = sSubindex;
            Value = sValue;
            Comment = sComment;
        }

        public String Index { get; private set; }
        public String Subindex { get; private set; }
        public String Value { get; set; }
        public String Comment { get; private set; }
    }
}
