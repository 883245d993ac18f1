/*
 * Holds the screen's state: the drive it works with, the program on show, the one shown before it,
 * and three toolbar buttons. Setting ActiveProgram to a new value first moves the old value into
 * PreviousActiveProgram and then stores the new one. Bindings therefore get the
 * PreviousActiveProgram notice before the ActiveProgram notice.
 */
using MCManager.Models;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// The IxvaVex screen: the drive, the program shown (and the one shown before it, for Back and
    /// Forward) and the screen's toolbar, whose buttons the view handles by their text.
    /// </summary>
    public class IxvaVexViewModel : ViewModelBase
    {
        /// <summary>
        /// Writing this public field directly skips the change notice that the MotionController
        /// setter raises.
        /// </summary>
        public MotionController _motionController;
        private ProgramViewModel _activeProgram;
        private ProgramViewModel _previousActiveProgram;

        public IxvaVexViewModel()
        {
            // The collection is built once here. Its setter is private, so the buttons can change
            // only through the collection itself.
            ToolbarButtons = new ObservableCollection<ToolbarButton>
            {
                new ToolbarButton("LoadButton", "LOAD", null, "Load a configuration file", null),
                new ToolbarButton("SaveButton", "SAVE", null, "Save the configuration to a file", null),
                new ToolbarButton("MotorInformationButton", "MOTOR INFORMATION", null, "Show the motor information", null)
            };
        }

        public ObservableCollection<ToolbarButton> ToolbarButtons { get; private set; }

        public MotionController MotionController
        {
            get { return _motionController; }
            set
            {
                _motionController = value;
                OnPropertyChanged(() => MotionController);
            }
        }

        public ProgramViewModel ActiveProgram
        {
            get { return _activeProgram; }
            set
            {
                // Without this guard, setting the current program again would make it its own
                // previous program. For example, with A active and X previous, setting A again
                // would turn X into A.
                if (_activeProgram == value) return;
                // The old value is recorded before the field changes. Going from A to B leaves
                // Previous = A and Active = B. The first assignment, from null, leaves Previous
                // null.
                PreviousActiveProgram = _activeProgram;
                _activeProgram = value;
                OnPropertyChanged(() => ActiveProgram);
            }
        }

        public ProgramViewModel PreviousActiveProgram
        {
            get { return _previousActiveProgram; }
            // This setter has no equality check, so every assignment raises a notice.
            set
            {
                _previousActiveProgram = value;
                OnPropertyChanged(() => PreviousActiveProgram);
            }
        }
    }
}
