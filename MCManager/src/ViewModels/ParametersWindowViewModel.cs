/*
 * Lists a drive's objects for the parameters grid and moves their values to and from the drive.
 * SetMotionController flattens the drive's registers into one list, each register followed by its
 * sub-objects. Each of the four commands picks a subset of that list and hands it to Run. Run
 * reads or writes one object at a time with confirmation, republishes the list and shows any error
 * messages together over Window. Without a controller the commands do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;

namespace MCManager.ViewModels
{
    /// <summary>
    /// All of a drive's objects (records with their entries): read the selected one or all from
    /// the drive, write the selected one or all edited ones (Value not the drive's) to it. The
    /// errors of an operation are shown together.
    /// </summary>
    public class ParametersWindowViewModel : ViewModelBase
    {
        private MotionController _motionController;
        private List<MCObject> _objects = new List<MCObject>();

        public ParametersWindowViewModel()
        {
            ReadCommand = new DelegateCommand<object>(arg => Run("Read", SelectedObject == null ? new MCObject[0] : new[] { SelectedObject }, true));
            ReadAllCommand = new DelegateCommand<object>(arg => Run("Read", _objects.Where(o => o.AccessType != AccessTypeValue.WriteOnly), true));
            WriteCommand = new DelegateCommand<object>(arg => Run("Write", SelectedObject == null ? new MCObject[0] : new[] { SelectedObject }, false));
            // Write all skips read-only objects and any whose Value still equals SyncValue, so
            // only edited values go to the drive.
            WriteAllCommand = new DelegateCommand<object>(arg => Run("Write", _objects.Where(o => o.AccessType != AccessTypeValue.ReadOnly && o.Value != o.SyncValue), false));
        }

        public ICommand ReadCommand { get; private set; }
        public ICommand ReadAllCommand { get; private set; }
        public ICommand WriteCommand { get; private set; }
        public ICommand WriteAllCommand { get; private set; }

        /// <summary>
        /// The window the errors are shown over.
        /// </summary>
        public RadWindow Window { get; set; }

        public MCObject SelectedObject { get; set; }

        public List<MCObject> Objects
        {
            get { return _objects; }
        }

        public void SetMotionController(MotionController motionController)
        {
            _motionController = motionController;
            // A null controller gives an empty list, so the grid is cleared rather than keeping
            // the previous drive's objects.
            _objects = motionController == null ? new List<MCObject>()
                : motionController.RegisterList.SelectMany(o => new[] { o }.Concat(o.SubObjects)).ToList();
            OnPropertyChanged("Objects");
        }

        private void Run(String sOperation, IEnumerable<MCObject> objects, bool bRead)
        {
            if (_motionController == null)
            {
                return;
            }
            List<String> errors = new List<String>();
            // ToList evaluates the lazy filter once, before any read or write can change the
            // values it tests.
            foreach (MCObject obj in objects.ToList())
            {
                MCObjectIOResult result = bRead ? _motionController.readMCObjectFromNetworkConfirmed(obj) : _motionController.writeMCObjectToNetworkConfirmed(obj);
                if (result.ErrorFound)
                {
                    errors.Add(result.ErrorInfo.ErrorInfo);
                }
            }
            // A new list instance makes the binding see a different collection and show the values
            // just read or written. This also happens when nothing was selected.
            _objects = new List<MCObject>(_objects);
            OnPropertyChanged("Objects");
            if (errors.Count > 0)
            {
                // Distinct shows a message that several objects returned only once.
                MCManagerClass.ShowError(sOperation, String.Join(Environment.NewLine, errors.Distinct()), Window);
            }
        }
    }
}
