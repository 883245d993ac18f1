using System;
using System.Collections.Generic;
using System.Reflection;
using MCLocalization.Resources;

namespace MCManager.Models
{
    /// <summary>
    /// The custom applications by the keys of the application parameters (custom_app_1,
    /// custom_app_2) and of the guided tuning window. Each is loaded when asked for, by its
    /// assembly and type name from the program's folder, so the core references none of them.
    /// </summary>
    public static class CustomAppsLoader
    {
        /// <summary>
        /// Key: assembly, type, prefix of its texts in ResourceTexts.
        /// </summary>
        private static readonly Dictionary<String, String[]> _apps = new Dictionary<String, String[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "ixvavex", new[] { "IxvaVex", "IxvaVex.Views.IxvaVex", "CustomApp1Selvito" } },
            { "gardevex", new[] { "GardeVex", "GardeVex.Views.GardeVex", "CustomApp2Selvito" } },
            { "plugin1", new[] { "Plugin1", "Plugin1.Views.Plugin1", "Plugin1" } },
            { "guided_tuning", new[] { "Plugin1", "Plugin1.Views.Plugin1", "Plugin1" } }
        };

        /// <summary>
        /// A new instance of the key's application; null when the key names none.
        /// </summary>
        public static ICustomApp GetCustomAppFromKey(String sKey)
        {
            String[] app;
            if (sKey == null || !_apps.TryGetValue(sKey, out app))
            {
                return null;
            }
            return (ICustomApp)Activator.CreateInstance(Assembly.Load(app[0]).GetType(app[1], true));
        }

        /// <summary>
        /// Text the window title adds after the program's name.
        /// </summary>
        public static String GetWindowTitleFromKey(String sKey)
        {
            String sText = GetText(sKey, "WindowTitleText");
            return String.IsNullOrEmpty(sText) ? String.Empty : " - " + sText;
        }

        public static String GetWindowHeaderTextFromKey(String sKey)
        {
            return GetText(sKey, "WindowHeaderText");
        }

        private static String GetText(String sKey, String sTextName)
        {
            String[] app;
            if (sKey == null || !_apps.TryGetValue(sKey, out app))
            {
                return String.Empty;
            }
            return ResourceTexts.ResourceManager.GetString(app[2] + sTextName, ResourceTexts.Culture);
        }
    }
}
