using System;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using MCManager.Models;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Practices.Prism.Regions;
using NavigationManager.Views;


namespace MotionLab
{
    /// <summary>
    /// ViewModel for the Main RadDocking Object placed in the Handler
    /// </summary>
    public class ShellViewModel : ViewModelBase
    {

        /// <summary>
        /// Main RADDocking instance placed in the Handler
        /// </summary>
        private RadDocking radDocking;
 
        /// <summary>
        /// Constructor
        /// </summary>
        public ShellViewModel()
        {

        }

        /// <summary>
        /// Associate the View with the main RADDocking object 
        /// </summary>
        public RadDocking Dock
        {
            // Setting Dock immediately restores the saved layout, so the docking control must
            // already be built when it is assigned.
            get { return radDocking; }
            set
            {
                radDocking = value;
                base.OnPropertyChanged("Dock");
                onLoad(null);
            }
        }

        /// <summary>
        /// Load the docking window
        /// </summary>
        /// <param name="arg"></param>
        public void onLoad(object arg)
        {
            // On first run the layout file does not exist and opening it throws. The error is
            // swallowed, so the layout defined in XAML stays.
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    // This file name must match the one written in onWindowClosed, or a saved
                    // layout is never read back.
                    using (IsolatedStorageFileStream isoStream = isoStore.OpenFile("MainDocking_Layout24.xml", FileMode.Open))
                    {
                        radDocking.LoadLayout(isoStream);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The layout is saved before the controllers are removed. Both steps share one try block.
        /// </summary>
        public void onWindowClosed()
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    // FileMode.Create truncates any earlier layout, so a shorter layout leaves no
                    // stale trailing bytes.
                    using (IsolatedStorageFileStream isoStream = isoStore.OpenFile("MainDocking_Layout24.xml", FileMode.Create))
                    {
                        radDocking.SaveLayout(isoStream);

                        isoStream.Seek(0, SeekOrigin.Begin);
                        string xmlLayout = new StreamReader(isoStream).ReadToEnd();
                    }
                }

                // Remove All Controllers to stop to listen events
                MCManagerClass.Instance.removeAllControllers();
            }
            catch(Exception) {}
        }
    }
}
