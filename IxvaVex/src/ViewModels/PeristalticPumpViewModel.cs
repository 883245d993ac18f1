/*
 * Turns a peristaltic pump's flow, mechanical ratio and four dose and time pairs into motor speeds
 * and position targets, then pushes them, with fixed ramps and speed limits, into a related expert
 * program view model. The constructor reads the drive's product code over the network, loads that
 * product's defaults for the inputs, computes the derived values, builds four coding speed ranges
 * and then forwards everything. Each input setter recomputes all four speeds and positions and
 * forwards them again, and the flow setter also rescales the flow bounds of the speed ranges. The
 * ranges must exist before anything is forwarded, because forwarding reads rows 0 to 3 of that
 * list.
 */
using IxvaVex.Models;
using MCManager.Models;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Data;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Derived speeds and positions are written through their own setters, so every recompute
    /// raises change notifications for each of them.
    /// </summary>
    class PeristalticPumpViewModel : ApplicativeProgramViewModel
    {
        #region Fields

        /// <summary>
        /// Product code read from the drive; its decimal string is the key for every parameter
        /// lookup in the constructor.
        /// </summary>
        uint ProductCodeValue;

        /// <summary>
        /// Flow is a divisor in every speed and position formula, so zero gives infinite or NaN
        /// results.
        /// </summary>
        double _flow;
        /// <summary>
        /// Multiplies every speed and position, so doubling it doubles all eight derived values.
        /// </summary>
        double _ratio;

        /// <summary>
        /// Slot 1 inputs and outputs; dose and time are inputs, while speed and position are only
        /// written by UpdateDoseSettingsAndCoding.
        /// </summary>
        double _dose1;
        double _time1;
        double _speedMotor1;
        double _position1;

        /// <summary>
        /// Slots 2 to 4 follow the same pattern as slot 1, with the same formulas.
        /// </summary>
        double _dose2;
        double _time2;
        double _speedMotor2;
        double _position2;
        double _dose3;
        double _time3;
        double _speedMotor3;
        double _position3;
        double _dose4;
        double _time4;
        double _speedMotor4;
        double _position4;

        #endregion



        #region Properties

        /// <summary>
        /// Default WPF view over CodingSpeedRangeList, re-fetched after each rescale.
        /// </summary>
        public System.ComponentModel.ICollectionView CodingSpeedRangeListView { get; set; }
        /// <summary>
        /// Expected to hold exactly four rows, indexed 0 to 3 by UpdateCodingSpeedRange and
        /// UpdateExpertProgramParameters.
        /// </summary>
        public List<CodingSpeedRange> CodingSpeedRangeList { get; set; }

        #endregion



        #region Constructors

        public PeristalticPumpViewModel(MotionController motionController) : base(motionController)
        {
            // Get product code value to init parametersConverter
            MCObject pc = _motionController.getObjectByIndex("0x1018", "0x02");
            // The returned object, not the one looked up from the dictionary, supplies the value
            // that is converted below.
            pc = _motionController.readMCObjectFromNetwork(pc);

            // Interprets the read value as an unsigned 32-bit number.
            ProductCodeValue = DataConverter.getNumericValueU32(pc.Value);

            // Get ParametersConverter instance
            ViewHelpers.ParametersConverter parametersConverter = ViewHelpers.ParametersConverter.Instance;

            // Assigned to the field directly, so no ProjectName notification is raised here.
            _projName = "V201";
            // double.Parse throws if a lookup yields null or text that is not a number in the
            // current culture, so a product with missing entries fails construction.
            _flow = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Flow"));
            _ratio = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_MechanicalRatio"));
            _dose1 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Dose1"));
            _dose2 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Dose2"));
            _dose3 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Dose3"));
            _dose4 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Dose4"));
            _time1 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Time1"));
            _time2 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Time2"));
            _time3 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Time3"));
            _time4 = double.Parse(parametersConverter.getParametersById(ProductCodeValue.ToString(), "PeristalticPump_Time4"));

            // Speeds and positions must be computed before forwarding; AddCodingSpeedRange must
            // also run first, because UpdateExpertProgramParameters indexes rows 0 to 3 of the
            // list it creates.
            UpdateDoseSettingsAndCoding();

            // Flow bounds are not rescaled here; UpdateCodingSpeedRange runs only when Flow is
            // set, so until then the rows keep the values given to their constructors.
            AddCodingSpeedRange();

            UpdateExpertProgramParameters();
        }

        #endregion



        #region Methods

        /// <summary>
        /// Backed by the base class field that the constructor sets to "V201".
        /// </summary>
        public string ProjectName
        {
            get { return _projName; }
            set
            {
                _projName = value;
                OnPropertyChanged(() => ProjectName);
            }
        }

        /// <summary>
        /// Notifications for speeds and positions fire before the recompute; the setters used by
        /// UpdateDoseSettingsAndCoding fire them again with the new values.
        /// </summary>
        public double Flow
        {
            get
            {
                return _flow;
            }
            set
            {
                _flow = value;
                OnPropertyChanged(() => Flow);
                OnPropertyChanged(() => SpeedMotor1);
                OnPropertyChanged(() => SpeedMotor2);
                OnPropertyChanged(() => SpeedMotor3);
                OnPropertyChanged(() => SpeedMotor4);
                OnPropertyChanged(() => Position1);
                OnPropertyChanged(() => Position2);
                OnPropertyChanged(() => Position3);
                OnPropertyChanged(() => Position4);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();

                // Runs only from this setter, since the coding range flows depend on flow alone
                // and not on the ratio.
                UpdateCodingSpeedRange();
            }
        }

        /// <summary>
        /// Does not rescale the coding ranges, unlike Flow.
        /// </summary>
        public double Ratio
        {
            get
            {
                return _ratio;
            }
            set
            {
                _ratio = value;
                OnPropertyChanged(() => Ratio);
                OnPropertyChanged(() => SpeedMotor1);
                OnPropertyChanged(() => SpeedMotor2);
                OnPropertyChanged(() => SpeedMotor3);
                OnPropertyChanged(() => SpeedMotor4);
                OnPropertyChanged(() => Position1);
                OnPropertyChanged(() => Position2);
                OnPropertyChanged(() => Position3);
                OnPropertyChanged(() => Position4);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Affects only slot 1 in its notifications, yet the call below recomputes and forwards all
        /// four slots.
        /// </summary>
        public double Dose1
        {
            get
            {
                return _dose1;
            }
            set
            {
                _dose1 = value;
                OnPropertyChanged(() => Dose1);
                OnPropertyChanged(() => SpeedMotor1);
                OnPropertyChanged(() => Position1);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Time is a divisor in the speed formula only; positions do not depend on it.
        /// </summary>
        public double Time1
        {
            get
            {
                return _time1;
            }
            set
            {
                _time1 = value;
                OnPropertyChanged(() => Time1);
                OnPropertyChanged(() => SpeedMotor1);
                OnPropertyChanged(() => Position1);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// The getter rounds to two decimals, while the stored value stays unrounded and is what
        /// UpdateExpertProgramParameters forwards.
        /// </summary>
        public double SpeedMotor1
        {
            get
            {
                return Math.Round(_speedMotor1, 2);
            }
            set
            {
                // A value set here is not forwarded and is overwritten at the next input change.
                _speedMotor1 = value;
                OnPropertyChanged(() => SpeedMotor1);
            }
        }

        /// <summary>
        /// Set directly, this is not forwarded and is overwritten at the next input change.
        /// </summary>
        public double Position1
        {
            get
            {
                return _position1;
            }
            set
            {
                _position1 = value;
                OnPropertyChanged(() => Position1);
            }
        }

        public double Dose2
        {
            get
            {
                return _dose2;
            }
            set
            {
                _dose2 = value;
                OnPropertyChanged(() => Dose2);
                OnPropertyChanged(() => SpeedMotor2);
                OnPropertyChanged(() => Position2);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        public double Time2
        {
            get
            {
                return _time2;
            }
            set
            {
                _time2 = value;
                OnPropertyChanged(() => Time2);
                OnPropertyChanged(() => SpeedMotor2);
                OnPropertyChanged(() => Position2);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        public double SpeedMotor2
        {
            get
            {
                return Math.Round(_speedMotor2, 2);
            }
            set
            {
                _speedMotor2 = value;
                OnPropertyChanged(() => SpeedMotor2);
            }
        }

        public double Position2
        {
            get
            {
                return _position2;
            }
            set
            {
                _position2 = value;
                OnPropertyChanged(() => Position2);
            }
        }

        public double Dose3
        {
            get
            {
                return _dose3;
            }
            set
            {
                _dose3 = value;
                OnPropertyChanged(() => Dose3);
                OnPropertyChanged(() => SpeedMotor3);
                OnPropertyChanged(() => Position3);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        public double Time3
        {
            get
            {
                return _time3;
            }
            set
            {
                _time3 = value;
                OnPropertyChanged(() => Time3);
                OnPropertyChanged(() => SpeedMotor3);
                OnPropertyChanged(() => Position3);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        public double SpeedMotor3
        {
            get
            {
                return Math.Round(_speedMotor3, 2);
            }
            set
            {
                _speedMotor3 = value;
                OnPropertyChanged(() => SpeedMotor3);
            }
        }

        public double Position3
        {
            get
            {
                return _position3;
            }
            set
            {
                _position3 = value;
                OnPropertyChanged(() => Position3);
            }
        }

        public double Dose4
        {
            get
            {
                return _dose4;
            }
            set
            {
                _dose4 = value;
                OnPropertyChanged(() => Dose4);
                OnPropertyChanged(() => SpeedMotor4);
                OnPropertyChanged(() => Position4);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        public double Time4
        {
            get
            {
                return _time4;
            }
            set
            {
                _time4 = value;
                OnPropertyChanged(() => Time4);
                OnPropertyChanged(() => SpeedMotor4);
                OnPropertyChanged(() => Position4);

                UpdateDoseSettingsAndCoding();

                UpdateExpertProgramParameters();
            }
        }

        public double SpeedMotor4
        {
            get
            {
                return Math.Round(_speedMotor4, 2);
            }
            set
            {
                _speedMotor4 = value;
                OnPropertyChanged(() => SpeedMotor4);
            }
        }

        public double Position4
        {
            get
            {
                return _position4;
            }
            set
            {
                _position4 = value;
                OnPropertyChanged(() => Position4);
            }
        }

        /// <summary>
        /// Builds the four coding speed rows and exposes both the list and its default view,
        /// raising notifications so bindings pick up the new instances.
        /// </summary>
        void AddCodingSpeedRange()
        {
            List<CodingSpeedRange> _codingSpeedRangeList = new List<CodingSpeedRange>();
            // In every row the last two numbers are the third and fourth divided by 50.
            _codingSpeedRangeList.Add(new CodingSpeedRange(0, 0, 0, 3000, 0, 60));
            _codingSpeedRangeList.Add(new CodingSpeedRange(1, 0, 0, 1000, 0, 20));
            _codingSpeedRangeList.Add(new CodingSpeedRange(0, 1, 900, 2000, 18, 40));
            _codingSpeedRangeList.Add(new CodingSpeedRange(1, 1, 1800, 3000, 36, 60));

            // GetDefaultView gives the view WPF uses for this list instance, so bindings to either
            // property share the same view.
            CodingSpeedRangeListView = CollectionViewSource.GetDefaultView(_codingSpeedRangeList);
            CodingSpeedRangeList = _codingSpeedRangeList;

            OnPropertyChanged(() => CodingSpeedRangeListView);
            OnPropertyChanged(() => CodingSpeedRangeList);
        }

        /// <summary>
        /// Rescales each row's flow bounds from its speed bounds as flow times speed over 1000;
        /// with flow 20 and MaxSpeed 3000, MaxFlow becomes 20 × 3 = 60.
        /// </summary>
        void UpdateCodingSpeedRange()
        {
            CodingSpeedRangeList[0].MinFlow = _flow * (CodingSpeedRangeList[0].MinSpeed / 1000);
            CodingSpeedRangeList[0].MaxFlow = _flow * (CodingSpeedRangeList[0].MaxSpeed / 1000);
            CodingSpeedRangeList[1].MinFlow = _flow * (CodingSpeedRangeList[1].MinSpeed / 1000);
            CodingSpeedRangeList[1].MaxFlow = _flow * (CodingSpeedRangeList[1].MaxSpeed / 1000);
            CodingSpeedRangeList[2].MinFlow = _flow * (CodingSpeedRangeList[2].MinSpeed / 1000);
            CodingSpeedRangeList[2].MaxFlow = _flow * (CodingSpeedRangeList[2].MaxSpeed / 1000);
            CodingSpeedRangeList[3].MinFlow = _flow * (CodingSpeedRangeList[3].MinSpeed / 1000);
            CodingSpeedRangeList[3].MaxFlow = _flow * (CodingSpeedRangeList[3].MaxSpeed / 1000);

            // The list instance is unchanged, so this fetches the default view of the same list;
            // the notifications below make bindings re-read the row values.
            CodingSpeedRangeListView = CollectionViewSource.GetDefaultView(CodingSpeedRangeList);

            OnPropertyChanged(() => CodingSpeedRangeListView);
            OnPropertyChanged(() => CodingSpeedRangeList);
        }

        /// <summary>
        /// Speed is (dose / flow) × (60 / time) × ratio, and position is dose × 4096 / flow ×
        /// ratio. With dose 10, flow 2, time 30 and ratio 1, the speed is 5 × 2 × 1 = 10 and the
        /// position is 10 × 4096 / 2 = 20480.
        /// </summary>
        void UpdateDoseSettingsAndCoding()
        {
            // Literal 60 divides a double, so this is floating-point division; a time of zero
            // gives infinity rather than an exception.
            SpeedMotor1 = (_dose1 / _flow) * (60 / _time1) * _ratio;
            SpeedMotor2 = (_dose2 / _flow) * (60 / _time2) * _ratio;
            SpeedMotor3 = (_dose3 / _flow) * (60 / _time3) * _ratio;
            SpeedMotor4 = (_dose4 / _flow) * (60 / _time4) * _ratio;

            // Time does not enter the position, so changing only a time value leaves positions
            // unchanged.
            Position1 = (_dose1) * 4096 / _flow * _ratio;
            Position2 = (_dose2) * 4096 / _flow * _ratio;
            Position3 = (_dose3) * 4096 / _flow * _ratio;
            Position4 = (_dose4) * 4096 / _flow * _ratio;
        }

        /// <summary>
        /// Returns the localized title from the resource texts.
        /// </summary>
        public override string GetProgramTitle()
        {
            return (IxvaVex.Resources.ResourceTexts.PeristalticPump);
        }

        /// <summary>
        /// Unlike UpdateExpertProgramParameters this does no null check, so it relies on the
        /// related view model being set and being a V201ViewModel.
        /// </summary>
        public override void LoadProgram()
        {
            (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).LoadProgram();
        }

        /// <summary>
        /// Copies positions and unrounded speeds into the expert program, with fixed values for the
        /// gap time and for all acceleration and deceleration values. It also copies the speed
        /// bounds, not the flow bounds, of rows 0 to 3 as minimum and maximum velocities.
        /// </summary>
        protected override void UpdateExpertProgramParameters()
        {
            // When no expert program is linked, nothing is forwarded, and the values are pushed
            // again at the next input change.
            if (_relatedExpertProgramViewModel != null)
            {
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MinGpiTime = 500;

                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Pulses1 = _position1;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Pulses2 = _position2;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Pulses3 = _position3;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Input6PMaxValue = _position4;

                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Velocity1 = _speedMotor1;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Velocity2 = _speedMotor2;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Velocity3 = _speedMotor3;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Velocity4 = _speedMotor4;

                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpAcceleration1 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpAcceleration2 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpAcceleration3 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpAcceleration4 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpDeceleration1 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpDeceleration2 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpDeceleration3 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).SpDeceleration4 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Acceleration1 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Acceleration2 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Acceleration3 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Acceleration4 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Deceleration1 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Deceleration2 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Deceleration3 = 8000;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).Deceleration4 = 8000;

                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MinVelocity1 = CodingSpeedRangeList[0].MinSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MinVelocity2 = CodingSpeedRangeList[1].MinSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MinVelocity3 = CodingSpeedRangeList[2].MinSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MinVelocity4 = CodingSpeedRangeList[3].MinSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MaxVelocity1 = CodingSpeedRangeList[0].MaxSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MaxVelocity2 = CodingSpeedRangeList[1].MaxSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MaxVelocity3 = CodingSpeedRangeList[2].MaxSpeed;
                (_relatedExpertProgramViewModel as ViewModels.V201ViewModel).MaxVelocity4 = CodingSpeedRangeList[3].MaxSpeed;
            }
        }

        /// <summary>
        /// No setting is read or written here. All values come from the per-product parameters
        /// loaded in the constructor.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
        }

        /// <summary>
        /// Writes no element or attribute of its own, only the whitespace below.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // A line break, so the Program element ends with a full end tag on a line of its own,
            // where the IxvaVex load finds the drive's section that follows it.
            xmlWriter.WriteWhitespace(Environment.NewLine);
        }
        #endregion
    }
}
