/*
 * Saving builds every macro's text in one buffer, then writes the whole file at once in UTF-8,
 * replacing any file already there; the single-macro save just wraps its macro in a collection.
 * Loading walks the lines in order: a "[Macro]" marker opens a new macro, and each other non-blank
 * line becomes an instruction of the macro opened last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace MCManager.Models
{
    /// <summary>
    /// Reads and writes .mlm macro files: the instructions the drive takes, one per line as
    /// "Index;Subindex;Value;Comment", each macro opened by a "[Macro]" line. Lines with an empty
    /// Index (comments only) are not written, so every loaded instruction can go to the drive.
    /// </summary>
    public class MacroFileSerializer
    {
        private const String MACRO_START = "[Macro]";

        public void SaveMacrosToMlmFile(String sFilePath, String sFileName, ObservableCollection<EmclMacro> macros)
        {
            StringBuilder text = new StringBuilder();
            foreach (EmclMacro macro in macros)
            {
                AppendMacro(text, macro);
            }
            File.WriteAllText(Path.Combine(sFilePath, sFileName), text.ToString(), Encoding.UTF8);
        }

        public void SaveSingleMacroToMlmFile(String sFilePath, String sFileName, EmclMacro macro)
        {
            SaveMacrosToMlmFile(sFilePath, sFileName, new ObservableCollection<EmclMacro> { macro });
        }

        public List<EmclMacro> LoadMacrosFromMlmFile(String sFilePath, String sFileName)
        {
            List<EmclMacro> macros = new List<EmclMacro>();
            foreach (String sLine in File.ReadAllLines(Path.Combine(sFilePath, sFileName), Encoding.UTF8))
            {
                // Lines are trimmed for the marker and blank checks, so surrounding spaces and
                // empty lines are accepted.
                if (sLine.Trim() == MACRO_START)
                {
                    macros.Add(new EmclMacro());
                }
                else if (sLine.Trim().Length > 0)
                {
                    // The split stops at four fields, so a comment may hold semicolons:
                    // "0x2000;0x01;5;a;b" gives the comment "a;b".
                    String[] fields = sLine.Split(new[] { ';' }, 4);
                    // An instruction before any marker, or one with fewer than three fields,
                    // throws, and no macros of the file are returned.
                    if (macros.Count == 0 || fields.Length < 3)
                    {
                        throw new FormatException("Not a macro file line: " + sLine);
                    }
                    macros[macros.Count - 1].Instructions.Add(new MacroInstruction(fields[0], fields[1], fields[2], fields.Length > 3 ? fields[3] : ""));
                }
            }
            return macros;
        }

        private static void AppendMacro(StringBuilder text, EmclMacro macro)
        {
            text.AppendLine(MACRO_START);
            foreach (MacroInstruction instruction in macro.Instructions)
            {
                // A macro made only of comment lines is saved as a bare marker and loads back
                // empty.
                if (!String.IsNullOrEmpty(instruction.Index))
                {
                    text.AppendLine(instruction.Index + ";" + instruction.Subindex + ";" + instruction.Value + ";" + instruction.Comment);
                }
            }
        }
    }
}
