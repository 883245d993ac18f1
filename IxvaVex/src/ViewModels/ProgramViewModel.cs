/*
 * Abstract base for program view models. It holds the motion controller and project name, both
 * notifying on change, and requires subclasses to supply a title and XML save and load of their
 * settings. StopProgram writes zero to two controller objects, optionally triggers the status
 * bar's panic command, then commits parameters; LoadProgram calls it without the panic step.
 */
using MCManager.Models;
using System;
using System.Xml;
using Telerik.Windows.Controls;

namespace IxvaVex.ViewModels
{
    public abstract class ProgramViewModel : ViewModelBase
    {

        public MotionController MotionController
        {
            get { return _motionController; }
            set 
            { 
                _motionController = value;
                OnPropertyChanged(() => this.MotionController);
            }
        }

        protected MotionController _motionController;

        public String ProjectName
        {
            get { return _projName; }
            set
            {
                this._projName = value;
                OnPropertyChanged(() => this.ProjectName);
            }
        }

        protected string _projName;

        public ProgramViewModel(MotionController motionController)
        {
            this._motionController = motionController;
            
        }


        public abstract string GetProgramTitle();

        public abstract void SaveApplicationSettings(XmlWriter xmlWriter);

        public abstract void LoadApplicationSettings(XmlReader xmlReader);

        /// <summary>
        /// Does nothing without a controller. Any exception from the writes, panic or commit is
        /// caught, and an error message appears only when a panic stop was requested; otherwise
        /// failures pass silently.
        /// </summary>
        public void StopProgram(bool performPanicStop)
        {
            if (this._motionController != null)
            {
                try
                {
                    this._motionController.writeMCObjectToNetworkConfirmed("0x2C10", "0x01", "0");
                    this._motionController.writeMCObjectToNetworkConfirmed("0x2C10", "0x03", "0");
                    if (performPanicStop)
                    {
                        MCManager.Models.Statusbar.Instance.PanicCommand.Execute(null);
                    }
                    this._motionController.CommitParameters();
                }
                catch
                {
                    if (performPanicStop)
                    {
                        MCManagerClass.ShowError("Error stopping program.");
                    }
                }
            }
        }

        #region Public Methods


        /// <summary>
        /// The base version only stops the running program without a panic stop, so errors there
        /// are swallowed without a message.
        /// </summary>
        public virtual void LoadProgram()
        {
            StopProgram(false);
        }
        #endregion
        
    }
}
