using System;
using System.IO;

namespace MCManager.Models
{
    /// <summary>
    /// A custom application (plug-in) shown as the content of a tool window: it gets the drive,
    /// is loaded when shown and unloaded when closed, and keeps its settings in the window's
    /// settings file after the window's own lines.
    /// </summary>
    public interface ICustomApp
    {
        void SetMotionController(MotionController motionController);
        void Load();
        void Unload();
        void SaveConfiguration(StreamWriter streamWriter);
        void LoadConfiguration(StreamReader streamReader);
    }
}
