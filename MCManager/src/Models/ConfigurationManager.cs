/*
 * Keeps user settings as typed values in one lazily created shared instance, backed by an XML file
 * under the user's application-data folder. The first access to Instance builds the defaults and
 * overlays whatever the file holds. After that, GetValue and SetValue work only in memory, and
 * nothing reaches the disk until SaveConfiguration writes every non-null value with its type's
 * full name. One lock on the value map serializes these calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// The user's settings, kept in UserSettings.xml in the user's application-data folder. Each
    /// value is stored with its type, so it is read back as the same type (a bool stays a bool).
    /// </summary>
    public class ConfigurationManager
    {
        private static readonly Lazy<ConfigurationManager> _instance = new Lazy<ConfigurationManager>(() => new ConfigurationManager());
        private readonly Dictionary<String, Object> _values;

        /// <summary>
        /// Values used until the user has saved his own.
        /// </summary>
        private static Dictionary<String, Object> GetDefaults()
        {
            // The timing defaults are uint, so a saved copy comes back as System.UInt32 and
            // callers unboxing it must use uint; the last entry is an int.
            return new Dictionary<String, Object>
            {
                { "IOTimeout", 1000u },
                { "ChangeStateMachineStatusTimeout1", 1000u },
                { "WatchDogTime", 1000u },
                { "WatchDogSampleRate", 100u },
                { "MacrosPollingTime", 200u },
                { "ParameterAutomaticallyCalculated", 0 }
            };
        }

        private ConfigurationManager()
        {
            _values = GetDefaults();
            if (File.Exists(FilePath))
            {
                foreach (XElement setting in XDocument.Load(FilePath).Root.Elements("Setting"))
                {
                    // Type names are resolved with throwOnError set, so an unknown name makes the
                    // constructor throw; Convert.ChangeType then rebuilds the value from invariant
                    // text, e.g. type System.UInt32 and text 1000 give 1000u.
                    Type type = Type.GetType((String)setting.Attribute("type"), true);
                    _values[(String)setting.Attribute("key")] = Convert.ChangeType(setting.Value, type, CultureInfo.InvariantCulture);
                }
            }
        }

        public static ConfigurationManager Instance
        {
            get { return _instance.Value; }
        }

        public static String FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MotionLab", "UserSettings.xml"); }
        }

        /// <summary>
        /// The setting's value, or null when it has never been set.
        /// </summary>
        public Object GetValue(String sKey)
        {
            lock (_values)
            {
                Object value;
                _values.TryGetValue(sKey, out value);
                return value;
            }
        }

        public void SetValue(String sKey, Object value)
        {
            lock (_values)
            {
                // Storing null hides the value only until the program ends: SaveConfiguration
                // skips nulls, so the next start falls back to the default, if there is one.
                _values[sKey] = value;
            }
        }

        public void SaveConfiguration()
        {
            XElement root = new XElement("UserSettings");
            lock (_values)
            {
                // Defaults are saved too, so once written the file holds every non-null setting.
                foreach (KeyValuePair<String, Object> entry in _values.Where(e => e.Value != null))
                {
                    root.Add(new XElement("Setting",
                        new XAttribute("key", entry.Key),
                        new XAttribute("type", entry.Value.GetType().FullName),
                        Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
                }
            }
            // Creates the MotionLab folder when it is missing; the file is written outside the
            // lock, after the XML was built from the values under it.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XDocument(root).Save(FilePath);
        }
    }
}
