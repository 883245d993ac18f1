/*
 * Bundles a motion controller, a save command and a list of parameter review rows into one object
 * for a review view to bind to. It holds only references, so the collection passed in is the same
 * instance the caller keeps. Later changes to that collection show through
 * RestoreMotionParametersInfo.
 */
using MCManager.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MCTools.Models
{
    /// <summary>
    /// The class that holds info to be seen in Fault Reset tool
    /// Parameters Review view
    /// </summary>
    public class RestoreParametersReview
    {
        private MotionController _motionController;
        private ICommand _saveCommand;
        private ObservableCollection<ReviewParameterInfo> _restoreMotionParametersInfo;

        public RestoreParametersReview(MotionController motionController, ICommand saveCommand,
            ObservableCollection<ReviewParameterInfo> restoreMotionParametersInfo)
        {
            // Stored as given and exposed read-only afterwards, with no property raising change
            // notifications.
            _motionController = motionController;
            _saveCommand = saveCommand;
            _restoreMotionParametersInfo = restoreMotionParametersInfo;
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }
        }

        public MotionController CurrentMotionController
        {
            get
            {
                return _motionController;
            }
        }

        public ObservableCollection<ReviewParameterInfo> RestoreMotionParametersInfo
        {
            get
            {
                return _restoreMotionParametersInfo;
            }
        }
    }
}
