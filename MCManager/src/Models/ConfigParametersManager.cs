/*
 * Reads the application parameters from an XML file beside the program into one shared, eagerly
 * created instance that callers query by key. LoadConfigurationParameters must run before GetValue
 * finds anything, and each call rebuilds both maps from scratch. Colour entries are kept as text
 * in their own map and become a Color the first time GetValue asks for them, after which the
 * converted value is cached with the others under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// The application parameters, read from ApplicationParameters.xml in the program's folder:
    /// &lt;Parameter key=".." type="string|bool|list|color"&gt;value&lt;/Parameter&gt;. A list is
    /// ';'-separated and read as a List&lt;string&gt;; a colour ("#AARRGGBB" or a colour name) is
    /// read as a System.Windows.Media.Color.
    /// </summary>
    public class ConfigParametersManager
    {
        public const String FILE_NAME = "ApplicationParameters.xml";
        private static readonly ConfigParametersManager _instance = new ConfigParametersManager();
        private readonly Dictionary<String, Object> _parameters = new Dictionary<String, Object>();
        private readonly Dictionary<String, String> _colours = new Dictionary<String, String>();

        private ConfigParametersManager()
        {
        }

        public static ConfigParametersManager Instance
        {
            get { return _instance; }
        }

        public void LoadConfigurationParameters()
        {
            // Loaded before the lock and before clearing, so a missing or malformed file throws
            // and leaves the previous values in place.
            XDocument document = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME));
            lock (_parameters)
            {
                _parameters.Clear();
                _colours.Clear();
                // Elements are read in document order, so a key that appears twice keeps its last
                // value.
                foreach (XElement parameter in document.Root.Elements("Parameter"))
                {
                    String sKey = (String)parameter.Attribute("key");
                    String sText = parameter.Value.Trim();
                    switch ((String)parameter.Attribute("type"))
                    {
                        case "bool":
                            _parameters[sKey] = Boolean.Parse(sText);
                            break;
                        case "list":
                            // Example: "a; b;;c " gives ["a", "b", "c"], because empty pieces are
                            // dropped after trimming.
                            _parameters[sKey] = sText.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                            break;
                        case "color":
                            // Turned into a Color when first asked for.
                            _colours[sKey] = sText;
                            break;
                        // A missing or unrecognised type attribute keeps the trimmed text as a
                        // string.
                        default:
                            _parameters[sKey] = sText;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The parameter's value, or null when the file has no such key.
        /// </summary>
        public Object GetValue(String sKey)
        {
            lock (_parameters)
            {
                Object value;
                // A key already in the parameter map is served from there, so a colour is
                // converted only on its first request after each load.
                if (!_parameters.TryGetValue(sKey, out value) && _colours.ContainsKey(sKey))
                {
                    // Conversion throws on text ColorConverter cannot read, and then nothing is
                    // cached, so the next call tries again.
                    value = ToColor(_colours[sKey]);
                    _parameters[sKey] = value;
                }
                return value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Object ToColor(String sText)
        {
            return (Color)ColorConverter.ConvertFromString(sText);
        }
    }
}
