/*
 * Models a valve with four stops given as percentages of full travel and mirrors them into a
 * related P101 expert view model. Each setter stores its value, then announces it and every
 * derived value that reads it. It then pushes the whole configuration to the expert view model.
 * Position values, MaxSpeed and ValveTorque are computed on read. The last two also switch warning
 * brushes to red above fixed limits, and the enable flag for loading and expert mode is derived
 * from those brushes. Settings round-trip through XML, one element per property, and load through
 * the same setters.
 */
using MCManager.Models;
using System.Windows;
using IxvaVex.Models;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace IxvaVex.ViewModels
{
    public class Valve4PositionsViewModel : ApplicativeProgramViewModel
    {
        /// <summary>
        /// Stops as percentages of full travel; defaults are 0, 25, 75 and 100.
        /// </summary>
        private double _position1Percentage;
        private double _position2Percentage;
        private double _position3Percentage;
        private double _position4Percentage;
        private double _numberOfRotationsToCloseValve;
        private double _timeToCloseValve;
        private double _ratioValveMotor;
        private double _homingTorque;
        private bool _isDirectionChanged;
        /// <summary>
        /// Changed only as a side effect of reading MaxSpeed and ValveTorque; both start gray,
        /// which leaves the enable flag true.
        /// </summary>
        private Brush _speedMaxBackgroundColor;
        private Brush _torqueBackgroundColor;

        public Valve4PositionsViewModel(MotionController motionController)
            :base(motionController)
        {
            // The expert view model is not updated here, only by later setter calls.
            _position1Percentage = 0;
            _position2Percentage = 25;
            _position3Percentage = 75;
            _position4Percentage = 100;
            _projName = "P101";
            _numberOfRotationsToCloseValve = 0.25;
            _timeToCloseValve = 1;
            _ratioValveMotor = 50;
            _homingTorque = 100;
            _isDirectionChanged = false;
            _speedMaxBackgroundColor = Brushes.Gray;
            _torqueBackgroundColor = Brushes.Gray;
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


        public double NumberOfRotationsToCloseValve
        {
            get { return _numberOfRotationsToCloseValve; }
            set 
            { 
                _numberOfRotationsToCloseValve = value;
                OnPropertyChanged(() => NumberOfRotationsToCloseValve);
                OnPropertyChanged(() => MaxSpeed);
                // The enable flag reads the brushes, which change only when MaxSpeed or
                // ValveTorque is read, so the flag reflects a new value only after those getters
                // have run with it.
                OnPropertyChanged(() => AreLoadProgramAndExpertModeButtonsEnabled);
				// Every position value scales with travel, so all four are refreshed.
				OnPropertyChanged(() => Position1Value);
				OnPropertyChanged(() => Position2Value);
				OnPropertyChanged(() => Position3Value);
				OnPropertyChanged(() => Position4Value);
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
                // Position values do not read the time, so only speed and the enable flag are
                // refreshed.
                OnPropertyChanged(() => AreLoadProgramAndExpertModeButtonsEnabled);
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
                OnPropertyChanged(() => Position1Value);
                OnPropertyChanged(() => Position2Value);
                OnPropertyChanged(() => Position3Value);
                OnPropertyChanged(() => Position4Value);
				OnPropertyChanged(() => ValveTorque);
                OnPropertyChanged(() => AreLoadProgramAndExpertModeButtonsEnabled);
                UpdateExpertProgramParameters();
            }
        }

        public double MaxSpeed
        {
            get 
            { 
                double maxSpeed = NumberOfRotationsToCloseValve * RatioValveMotor * 60 / TimeToCloseValve;
                // The limit is strict: exactly 4000 stays gray. Defaults give 0.25 * 50 * 60 / 1 =
                // 750, while a ratio of 400 gives 6000 and turns the brush red.
                if (maxSpeed > 4000)
                {
                    SpeedMaxBackgroundColor = Brushes.Red;
                }
                else
                {
                    SpeedMaxBackgroundColor = Brushes.Gray;
                }
                return maxSpeed;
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
                OnPropertyChanged(() => AreLoadProgramAndExpertModeButtonsEnabled);
                UpdateExpertProgramParameters();
            }
        }

		public double ValveTorque
		{
			get
			{
                // Defaults give 2 * 100 * 50 / 1000 = 10; at the default homing torque of 100 the
                // brush turns red only for a ratio above 5000.
                double valveTorque = 2 * HomingTorque * RatioValveMotor / 1000;
                if (valveTorque > 1000)
                {
                    TorqueBackgroundColor = Brushes.Red;
                }
                else
                {
                    TorqueBackgroundColor = Brushes.Gray;
                }
                return valveTorque;
			}			
		}

        public bool IsDirectionChanged
        {
            get { return _isDirectionChanged; }
            set 
            { 
                _isDirectionChanged = value;
                OnPropertyChanged(() => IsDirectionChanged);
				// Direction flips the sign of every position value, so all four are refreshed.
				OnPropertyChanged(() => Position1Value);
				OnPropertyChanged(() => Position2Value);
				OnPropertyChanged(() => Position3Value);
				OnPropertyChanged(() => Position4Value);
                UpdateExpertProgramParameters();
            }
        }

        public double Position1Percentage
        {
            get { return _position1Percentage; }
            set 
            { 
                _position1Percentage = value;
                OnPropertyChanged(() => Position1Percentage);
                // Only the matching position value reads this percentage.
                OnPropertyChanged(() => Position1Value);
                UpdateExpertProgramParameters();
            }
        }

        public double Position2Percentage
        {
            get { return _position2Percentage; }
            set 
            { 
                _position2Percentage = value;
                OnPropertyChanged(() => Position2Percentage);
                OnPropertyChanged(() => Position2Value);
                UpdateExpertProgramParameters();
            }
        }

        public double Position3Percentage
        {
            get { return _position3Percentage; }
            set 
            { 
                _position3Percentage = value;
                OnPropertyChanged(() => Position3Percentage);
                OnPropertyChanged(() => Position3Value);
                UpdateExpertProgramParameters();
            }
        }

        public double Position4Percentage
        {
            get { return _position4Percentage; }
            set 
            { 
                _position4Percentage = value;
                OnPropertyChanged(() => Position4Percentage);
                OnPropertyChanged(() => Position4Value);
                UpdateExpertProgramParameters();
            }
        }


        public double Position1Value
        {
			get
			{
                // Full travel in pulses times the percentage, negated when the direction is
                // changed. Defaults give 0.25 * 50 * 4096 = 51200 at 100 percent, so positions 2
                // and 3 are 12800 and 38400. Unlike the 30-stop model, nothing is rounded.
                return NumberOfRotationsToCloseValve * RatioValveMotor * 4096 * (Position1Percentage / 100) * (IsDirectionChanged ? -1 : 1);
			}			
        }

        public double Position2Value
        {
            get
            {
                return NumberOfRotationsToCloseValve * RatioValveMotor * 4096 * (Position2Percentage / 100) * (IsDirectionChanged ? -1 : 1);
			}			
        }

        public double Position3Value
        {
            get
            {
                return NumberOfRotationsToCloseValve * RatioValveMotor * 4096 * (Position3Percentage / 100) * (IsDirectionChanged ? -1 : 1);
			}			
        }

        public double Position4Value
        {
            get
            {
                return NumberOfRotationsToCloseValve * RatioValveMotor * 4096 * (Position4Percentage / 100) * (IsDirectionChanged ? -1 : 1);
			}			
        }


        public Brush SpeedMaxBackgroundColor
        {
            get { return _speedMaxBackgroundColor; }
            set 
            { 
                _speedMaxBackgroundColor = value;
                OnPropertyChanged(() => SpeedMaxBackgroundColor);
            }
        }

        public Brush TorqueBackgroundColor
        {
            get { return _torqueBackgroundColor; }
            set 
            { 
                _torqueBackgroundColor = value;
                OnPropertyChanged(() => TorqueBackgroundColor);
            }
        }

        public bool AreLoadProgramAndExpertModeButtonsEnabled
        {
            get 
            {
                // Brushes are compared by reference against the Brushes.Gray values the getters
                // assign. The flag reads no speed or torque itself, so it reflects whatever the
                // brushes held after the last getter reads.
                return (SpeedMaxBackgroundColor == Brushes.Gray && TorqueBackgroundColor == Brushes.Gray);
            }
        }

        public override string GetProgramTitle()
        {
            return Resources.ResourceTexts.Valve4positions;
        }

        /// <summary>
        /// The cast requires the related view model to be a P101ViewModel.
        /// </summary>
        public override void LoadProgram()
        {
            ((P101ViewModel)_relatedExpertProgramViewModel).LoadProgram();
        }

        /// <summary>
        /// Pushes the full configuration after every change and does nothing while no expert view
        /// model is attached. Homing mode 2 alone is selected, and all four stops get the same
        /// MaxSpeed. Torques are truncated to uint, with peak twice continuous, and homing speed is
        /// MaxSpeed / 5, which is 150 with defaults. Reading MaxSpeed here also refreshes the speed
        /// brush.
        /// </summary>
        protected override void UpdateExpertProgramParameters()
        {
            if (_relatedExpertProgramViewModel != null)
            {
                ((P101ViewModel)_relatedExpertProgramViewModel).IsHoming1Checked = false;
                ((P101ViewModel)_relatedExpertProgramViewModel).IsHoming2Checked = true;
                ((P101ViewModel)_relatedExpertProgramViewModel).IsHoming3Checked = false;
                ((P101ViewModel)_relatedExpertProgramViewModel).HomingDirectionRotation = IsDirectionChanged;
                ((P101ViewModel)_relatedExpertProgramViewModel).E1Position = Position1Value;
                ((P101ViewModel)_relatedExpertProgramViewModel).E2Position = Position2Value;
                ((P101ViewModel)_relatedExpertProgramViewModel).E3Position = Position3Value;
                ((P101ViewModel)_relatedExpertProgramViewModel).E4Position = Position4Value;
                ((P101ViewModel)_relatedExpertProgramViewModel).E1Speed = MaxSpeed;
                ((P101ViewModel)_relatedExpertProgramViewModel).E2Speed = MaxSpeed;
                ((P101ViewModel)_relatedExpertProgramViewModel).E3Speed = MaxSpeed;
                ((P101ViewModel)_relatedExpertProgramViewModel).E4Speed = MaxSpeed;
                ((P101ViewModel)_relatedExpertProgramViewModel).ContinuousTorque = (uint) HomingTorque;
                ((P101ViewModel)_relatedExpertProgramViewModel).PeakTorque = (uint) 2 * (uint)HomingTorque;
                ((P101ViewModel)_relatedExpertProgramViewModel).HomingSpeed = MaxSpeed / 5;
            }
        }

        /// <summary>
        /// Current-culture ToString output is read back by the Parse calls in
        /// LoadApplicationSettings.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", this.ProjectName);
            xmlWriter.WriteElementString("NumberOfRotationsToCloseValve", this.NumberOfRotationsToCloseValve.ToString());
            xmlWriter.WriteElementString("TimeToCloseValve", this.TimeToCloseValve.ToString());
            xmlWriter.WriteElementString("RatioValveMotor", this.RatioValveMotor.ToString());
            xmlWriter.WriteElementString("HomingTorque", this.HomingTorque.ToString());

            xmlWriter.WriteElementString("Position1Percentage", this.Position1Percentage.ToString());
            xmlWriter.WriteElementString("Position2Percentage", this.Position2Percentage.ToString());
            xmlWriter.WriteElementString("Position3Percentage", this.Position3Percentage.ToString());
            xmlWriter.WriteElementString("Position4Percentage", this.Position4Percentage.ToString());
            xmlWriter.WriteElementString("IsDirectionChanged", this.IsDirectionChanged.ToString());
        }

        /// <summary>
        /// Advances one node per pass and assigns matched elements through the setters, so each
        /// loaded value re-runs notifications and the expert push. It stops once the reader sits on
        /// an end element, and text that does not parse throws from Parse.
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
                else if (xmlReader.Name == "Position1Percentage")
                {
                    this.Position1Percentage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Position2Percentage")
                {
                    this.Position2Percentage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Position3Percentage")
                {
                    this.Position3Percentage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Position4Percentage")
                {
                    this.Position4Percentage = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsDirectionChanged")
                {
                    this.IsDirectionChanged = bool.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Collects the last text node before the next end element, then steps past that end tag;
        /// an element with no text yields string.Empty.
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
