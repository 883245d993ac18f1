using System;

namespace MCSettings.Models
{
    /// <summary>
    /// One value a wizard proposes: the drive object's name, its value now and the value found.
    /// </summary>
    public class WizardResults
    {
        public WizardResults(String sOriginalValue, String sSuggestedValue, String sParameterName)
        {
            OriginalValue = sOriginalValue;
            SuggestedValue = sSuggestedValue;
            ParameterName = sParameterName;
        }

        public String OriginalValue { get; private set; }
        public String SuggestedValue { get; private set; }
        public String ParameterName { get; private set; }
    }
}
