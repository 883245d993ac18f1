using System;

namespace MCSettings.Models
{
    /// <summary>
    /// One sample of a SinCos encoder: its sine and cosine signals.
    /// </summary>
    public class SinCosValue
    {
        public SinCosValue(Int16 i16Sinus, Int16 i16Cosinus)
        {
            Sinus = i16Sinus;
            Cosinus = i16Cosinus;
        }

        public Int16 Sinus { get; private set; }
        public Int16 Cosinus { get; private set; }
    }
}
