using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MCManager.Models
{
    /// <summary>
    /// The program's drives: those online on the network and those opened from files, and the
    /// drive the user works on now.
    /// </summary>
    public partial class MCManagerClass
    {
        private static readonly MCManagerClass _instance = new MCManagerClass();
        private Brush _scopeDotBrush;

        private MCManagerClass()
        {
            OnlineMControllers = new List<MotionController>();
            OfflineMControllers = new List<MotionController>();
            CurrentDriveInfo = new DriveInfo();
        }

        public static MCManagerClass Instance
        {
            get { return _instance; }
        }

        public List<MotionController> OnlineMControllers { get; private set; }
        public List<MotionController> OfflineMControllers { get; private set; }
        public DriveInfo CurrentDriveInfo { get; private set; }
        public bool IsApplicationClosing { get; set; }

        /// <summary>
        /// Brush of the sample dots on the scope charts; transparent hides them.
        /// </summary>
        public Brush ScopeDotBrush
        {
            get
            {
                if (_scopeDotBrush == null)
                {
                    _scopeDotBrush = Brushes.LightGray;
                }
                return _scopeDotBrush;
            }
            set { _scopeDotBrush = value; }
        }

        /// <summary>
        /// The online drive with this name, or null.
        /// </summary>
        public MotionController getOnlineMCByName(String sName)
        {
            return OnlineMControllers.Find(mc => mc.Name == sName);
        }

        /// <summary>
        /// The drive opened from a file with this name, or null.
        /// </summary>
        public MotionController getOfflineMCByName(String sName)
        {
            return OfflineMControllers.Find(mc => mc.Name == sName);
        }

        /// <summary>
        /// The program's folder, without a trailing separator.
        /// </summary>
        public String GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
