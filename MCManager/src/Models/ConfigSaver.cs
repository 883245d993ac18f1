using System;
using System.Collections.Generic;

namespace MCManager.Models
{
    /// <summary>
    /// Results one window leaves for another on the same drive (e.g. a wizard's proposed values
    /// for the page that opened it), kept under a key.
    /// </summary>
    public class ConfigSaver
    {
        private readonly Dictionary<String, Object> _savedObjects = new Dictionary<String, Object>();

        public void addSavedObject(String sKey, Object value)
        {
            _savedObjects[sKey] = value;
        }

        /// <summary>
        /// The object saved under the key; null when none was.
        /// </summary>
        public Object getSavedObject(String sKey)
        {
            Object value;
            return _savedObjects.TryGetValue(sKey, out value) ? value : null;
        }
    }
}
