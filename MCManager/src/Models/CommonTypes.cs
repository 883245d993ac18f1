using System;
using System.Diagnostics;
using System.Reflection;

namespace MCManager.Models
{
    /// <summary>
    /// Online marks a drive reached through the network; the others are drive models.
    /// </summary>
    public enum MotionControllerType
    {
        Online,
        MC7X,
        DigitalIN4P,
        Jallanex
    }

    public delegate void NameChangedDelegate(String sCurrentName, String sFutureName);
    public delegate void CloseSettingDelegate();
    public delegate void UpdateWarningsDelegate(String sControllerName);
    public delegate void AfterReadParametersDelegate();
    public delegate void AfterWriteParametersDelegate();

    /// <summary>
    /// A page request for one drive: page_url is the page key, object_id the drive's name.
    /// </summary>
    public class NavigationInfo
    {
        public MotionControllerType type { get; set; }
        public String object_id { get; set; }
        public String page_url { get; set; }
    }

    /// <summary>
    /// Stopwatch ticks and the milliseconds between two of them.
    /// </summary>
    public class Timer
    {
        public long getTick()
        {
            return Stopwatch.GetTimestamp();
        }

        public double getEllapsedMilliseconds(long lStart, long lEnd)
        {
            return (lEnd - lStart) * 1000.0 / Stopwatch.Frequency;
        }
    }

    public static class CommonValues
    {
        /// <summary>
        /// Version of the running program (the entry assembly).
        /// </summary>
        public static readonly String sCSoftwareVersion = (Assembly.GetEntryAssembly() ?? typeof(CommonValues).Assembly).GetName().Version.ToString();
    }
}
