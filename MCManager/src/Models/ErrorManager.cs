/*
 * Appends a plain-language explanation to an error text when the text holds a known SDO abort code
 * written as "0x" and eight hex digits; otherwise it returns the text trimmed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MCManager.Models
{
    /// <summary>
    /// Turns the text of a drive error into the text shown to the user: a CANopen SDO abort code
    /// in the text is explained.
    /// </summary>
    public static class ErrorManager
    {
        private static readonly Dictionary<UInt32, String> _abortCodes = new Dictionary<UInt32, String>
        {
            { 0x05040000, "The drive did not answer (node gone or connection lost)." },
            { 0x06010001, "The object can only be written." },
            { 0x06010002, "The object can only be read." },
            { 0x06020000, "The object does not exist on the drive." },
            { 0x06070010, "The length of the data does not match the object." },
            { 0x06090011, "The sub-index does not exist on the drive." }
        };

        public static String GetFormattedErrorMessage(String sMessage)
        {
            if (String.IsNullOrEmpty(sMessage))
            {
                return String.Empty;
            }
            String sText = sMessage.Trim();
            // Each match is tried in order. For "Write failed 0x06010002" the group "06010002"
            // parses to 0x06010002, the read-only code. Eight hex digits always fit a UInt32, so
            // Parse cannot overflow.
            foreach (Match match in Regex.Matches(sText, @"0x([0-9A-Fa-f]{8})\b"))
            {
                String sExplanation;
                if (_abortCodes.TryGetValue(UInt32.Parse(match.Groups[1].Value, NumberStyles.HexNumber), out sExplanation))
                {
                    // Only the first known code is explained; unknown codes are passed over.
                    return sText + Environment.NewLine + sExplanation;
                }
            }
            return sText;
        }
    }
}
