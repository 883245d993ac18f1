/*
 * Models a valve driven through a configurable number of evenly spaced stops (30 by default) and
 * mirrors that setup into a related P111 expert view model. Each setter stores its field and
 * raises notifications for itself and any derived value. Where pulse targets depend on the value,
 * it then rebuilds ValvePositions, and it always pushes every parameter into the expert view
 * model. The rebuild must come before the push because the push reads pulse targets back out of
 * the rebuilt list. MaxSpeed and ValveTorque are computed on each read rather than stored.
 * Settings round-trip through XML as one element per property and load through the same setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MCManager.Models;
using IxvaVex.Models;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Data;
using System.ComponentModel;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// _projName and _relatedExpertProgramViewModel are not declared here, so they come from the
    /// base class.
    /// </summary>
    public class Valve30PositionsViewModel : ApplicativeProgramViewModel
    {
        /// <summary>
        /// UpdateValvePositions divides the travel by this count minus one, so the first stop sits
        /// at 0 turns and the last at exactly _numberOfRotationsToCloseValve.
        /// </summary>
        private int _numberOfPositions;
        private double _numberOfRotationsToCloseValve;
        private double _timeToCloseValve;
        /// <summary>
        /// Scales both the pulse targets and MaxSpeed.
        /// </summary>
        private double _ratioValveMotor;
        private double _homingTorque;
        /// <summary>
        /// When true, every pulse target is negated and the expert view model's homing direction
        /// flag is set.
        /// </summary>
        private bool _isDirectionChanged;

        public Valve30PositionsViewModel(MotionController motionController)
            : base(motionController)
        {
            _projName = "P111";
            _numberOfRotationsToCloseValve = 0.25;
            _timeToCloseValve = 1;
            _ratioValveMotor = 50;
            _homingTorque = 100;
            _isDirectionChanged = false;
            _numberOfPositions = 30;

            // Builds the list before any setter can run, so ValvePositions is never null when
            // UpdateExpertProgramParameters reads it; the expert view model is not updated here.
            UpdateValvePositions();
        }

        /// <summary>
        /// Replaced with a new view each time UpdateValvePositions runs, never edited in place.
        /// </summary>
        public ICollectionView ValvePositions
        {
            get;
            private set;
        }

        public string ProjectName
        {
            get { return _projName; }
            set 
            { 
                _projName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }

        public int NumberOfPositions
        {
            get { return _numberOfPositions; }
            set 
            { 
                _numberOfPositions = value;
                OnPropertyChanged(() => NumberOfPositions);
                // The list must be rebuilt first: the expert update copies PositionPulse values
                // out of it for NumberOfPositions entries, so with the order reversed it would
                // read stale pulses or run past the old list's end.
                UpdateValvePositions();
                UpdateExpertProgramParameters();
            }
        }

        public double NumberOfRotationsToCloseValve
        {
            get { return _numberOfRotationsToCloseValve; }
            set 
            { 
                _numberOfRotationsToCloseValve = value;
                OnPropertyChanged(() => NumberOfRotationsToCloseValve);
                // MaxSpeed has no backing field, so every setter whose value it reads must
                // announce it.
                OnPropertyChanged(() => MaxSpeed);
                UpdateValvePositions();
                UpdateExpertProgramParameters();
            }
        }

        public double TimeToCloseValve
        {
            get { return _timeToCloseValve; }
            set 
            { 
                _timeToCloseValve = value;
                OnPropertyChanged(() => TimeToCloseValve);
                OnPropertyChanged(() => MaxSpeed);
                // Pulse targets do not read the time, so no rebuild is needed; only the speed
                // pushed to the expert view model changes.
                UpdateExpertProgramParameters();
            }
        }

        public double RatioValveMotor
        {
            get { return _ratioValveMotor; }
            set 
            { 
                _ratioValveMotor = value;
                OnPropertyChanged(() => RatioValveMotor);
                OnPropertyChanged(() => MaxSpeed);
				// ValveTorque also reads the ratio, so its display is refreshed here too.
				OnPropertyChanged(() => ValveTorque);
                UpdateValvePositions();
                UpdateExpertProgramParameters();
            }
        }

        public double MaxSpeed
        {
            get
            {
                // Defaults give 0.25 * 50 * 60 / 1 = 750; the expert view model receives this as
                // every stop's speed and 750 / 5 = 150 as homing speed.
                return NumberOfRotationsToCloseValve * RatioValveMotor * 60 / TimeToCloseValve;
            }
        }

        public double HomingTorque
        {
            get { return _homingTorque; }
            set 
            { 
                _homingTorque = value;
                OnPropertyChanged(() => HomingTorque);
				OnPropertyChanged(() => ValveTorque);
                UpdateExpertProgramParameters();
            }
        }

		public double ValveTorque
		{
			get
			{
				// Defaults give 2 * 100 * 50 / 1000 = 10; it is only displayed and is not sent to
				// the expert view model.
				return 2 * HomingTorque * RatioValveMotor / 1000;
			}			
		}

        public bool IsDirectionChanged
        {
            get { return _isDirectionChanged; }
            set 
            { 
                _isDirectionChanged = value;
                OnPropertyChanged(() => IsDirectionChanged);
                UpdateValvePositions();
                UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Recomputes every stop from scratch into a new list, spacing them linearly from 0 to the
        /// full travel and attaching the input-line pattern for each index.
        /// </summary>
        private void UpdateValvePositions()
        {
            List<ValvePosition> valvesPositions = new List<ValvePosition>();

            for (int i = 0; i < _numberOfPositions; i++)
            {
                // Turn is i * travel / (count - 1) rounded to 3 decimals: with defaults stop 1 is
                // 0.25 / 29 = 0.00862, shown as 0.009. Pulse uses the unrounded turn * 4096 *
                // ratio, rounded before the sign is applied, so stop 1 gives 1765.517 and stop 29
                // gives 51200, both negative when IsDirectionChanged is true.
                ValvePosition valvePosition = new ValvePosition()
                {
                    PositionTurn = Math.Round(i * (_numberOfRotationsToCloseValve/(_numberOfPositions-1)), 3),
                    PositionPulse = Math.Round(i * (_numberOfRotationsToCloseValve/(_numberOfPositions-1)) * 4096 * _ratioValveMotor, 3) * (IsDirectionChanged ? -1 : 1)
                };

                // For indexes above 29 the switch assigns nothing, so those stops keep the IN
                // values the initializer left.
                UpdateValvePositionInputAndOutputs(i, ref valvePosition);
                valvesPositions.Add(valvePosition);
            }

            // The notification raised next is what makes bindings switch to the new view.
            ValvePositions = CollectionViewSource.GetDefaultView(valvesPositions);
            OnPropertyChanged(() => ValvePositions);
        }

        /// <summary>
        /// Sets IN1 to IN5 to the binary form of positionIndex + 2, with IN1 as the lowest bit:
        /// index 0 gives 2 (IN2 only), index 5 gives 7 (IN1, IN2, IN3) and index 29 gives 31 (all
        /// five). The same + 2 offset is used for the expert view model's slots.
        /// </summary>
        private static void UpdateValvePositionInputAndOutputs(int positionIndex, ref ValvePosition valvePosition)
        {
            switch (positionIndex)
            {
                #region positionIndex between 0 and 29 included
                case 0:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 0; valvePosition.IN5 = 0;
                    break;
                case 1:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 0; valvePosition.IN5 = 0;
                    break;
                case 2:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 0;
                    break;
                case 3:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 0;
                    break;
                case 4:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 0;
                    break;
                case 5:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 0;
                    break;
                case 6:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 7:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 8:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 9:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 10:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 11:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 12:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 13:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 0;
                    break;
                case 14:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 0; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 15:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 0; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 16:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 17:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 18:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 19:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 20:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 21:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 0; valvePosition.IN5 = 1;
                    break;
                case 22:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 23:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 24:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 25:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 0; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 26:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 27:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 0; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 28:
                    valvePosition.IN1 = 0; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                case 29:
                    valvePosition.IN1 = 1; valvePosition.IN2 = 1; valvePosition.IN3 = 1; valvePosition.IN4 = 1; valvePosition.IN5 = 1;
                    break;
                #endregion
                // Five lines reach at most 31, which covers indexes up to 29 only.
                default:
                    break;
            }
        }

        public override string GetProgramTitle()
        {
            return Resources.ResourceTexts.Valve30positions;
        }

        public override void LoadProgram()
        {
            ((P111ViewModel)_relatedExpertProgramViewModel).LoadProgram();
        }

        /// <summary>
        /// Copies the whole configuration into the related expert view model after any parameter
        /// change, and does nothing while none is attached.
        /// </summary>
        protected override void UpdateExpertProgramParameters()
        {
            // Only homing mode 2 is selected. Torques are cast to uint, dropping fractions, so a
            // HomingTorque of 100.7 sends 100 continuous and 2 * 100 = 200 peak.
            if (_relatedExpertProgramViewModel != null)
            {
                ((P111ViewModel)_relatedExpertProgramViewModel).IsHoming1Checked = false;
                ((P111ViewModel)_relatedExpertProgramViewModel).IsHoming2Checked = true;
                ((P111ViewModel)_relatedExpertProgramViewModel).HomingDirectionRotation = IsDirectionChanged;
                ((P111ViewModel)_relatedExpertProgramViewModel).NumberOfPositions = NumberOfPositions;
                // Stop i goes to expert slot i + 2, so slots 0 and 1 are not written here, and
                // every written slot gets the same MaxSpeed.
                for (int i = 0; i < NumberOfPositions; i++)
                {
                    ((P111ViewModel)_relatedExpertProgramViewModel).P111Positions[i + 2].PositionPulses = ValvePositions.Cast<ValvePosition>().ToList().ElementAt(i).PositionPulse;
                    ((P111ViewModel)_relatedExpertProgramViewModel).P111Positions[i + 2].Speed = MaxSpeed;
                }
                ((P111ViewModel)_relatedExpertProgramViewModel).ContinuousTorque = (uint) HomingTorque;
                ((P111ViewModel)_relatedExpertProgramViewModel).PeakTorque = (uint) 2 * (uint)HomingTorque;
                ((P111ViewModel)_relatedExpertProgramViewModel).HomingSpeed = MaxSpeed / 5;
            }
        }

        /// <summary>
        /// Uses current-culture ToString, which the Parse calls on load read back.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", this.ProjectName);
            xmlWriter.WriteElementString("NumberOfRotationsToCloseValve", this.NumberOfRotationsToCloseValve.ToString());
            xmlWriter.WriteElementString("TimeToCloseValve", this.TimeToCloseValve.ToString());
            xmlWriter.WriteElementString("RatioValveMotor", this.RatioValveMotor.ToString());
            xmlWriter.WriteElementString("HomingTorque", this.HomingTorque.ToString());
            xmlWriter.WriteElementString("IsDirectionChanged", this.IsDirectionChanged.ToString());
            xmlWriter.WriteElementString("NumberOfPositions", this.NumberOfPositions.ToString());
        }

        /// <summary>
        /// Advances one node per pass and dispatches on the element name. Values go through the
        /// public setters, so notifications, rebuilds and expert updates run once per loaded value.
        /// The loop ends when the reader sits on an end element. Unknown names are passed over, and
        /// text that does not parse throws from Parse.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    this.ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "NumberOfRotationsToCloseValve")
                {
                    this.NumberOfRotationsToCloseValve = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "TimeToCloseValve")
                {
                    this.TimeToCloseValve = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RatioValveMotor")
                {
                    this.RatioValveMotor = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "HomingTorque")
                {
                    this.HomingTorque = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsDirectionChanged")
                {
                    this.IsDirectionChanged = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "NumberOfPositions")
                {
                    this.NumberOfPositions = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Reads forward to the next end element, keeping the text of the last text node seen, then
        /// reads once more to step past that end tag; an element with no text yields string.Empty.
        /// </summary>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string value = string.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();

                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }
            xmlReader.Read();

            return value;
        }
    }
}
