/*
 * Backs the motor settings page of a motion controller by exposing two sets of motor settings as
 * bindable properties: the controller's working settings (_motor) and a second copy from
 * ConfigHelperSync (_motorSynch). Each value is coloured with the modified brush when the two
 * copies differ. Navigating to the page with an "ID" parameter picks the controller, hooks
 * PropertyChanged on both settings objects and on the units converter, and registers toolbar
 * callbacks; navigating away commits the Motor category to the dictionary and undoes those hooks.
 * Rated torque, torque constant and rated current can be tied by constant = 1000 × torque /
 * current; one of the three is then recomputed when the others change, and that choice is saved in
 * the configuration. A step-shaped current profile and a rated-current line are rebuilt into two
 * chart channels when peak current, peak time, rated current or cycle time changes, and most
 * helper methods only raise notifications so the view re-reads the getters.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System.Windows.Input;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.Views;
using MCSettings.Views.Wizards;
using Telerik.Windows.Controls;
using Category = MCManager.Models.Category;
using System.ComponentModel;
using MCManager.Models.Chart;
using MCManager.ViewModels.ViewHelpers;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    ///<summary>
    /// The view model that connects the model to the MotorSettingsView
    /// </summary>
    public class MotorSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// The controller whose settings are shown. It is set in OnNavigatedTo from the "ID"
        /// parameter and is null until then, so getters that reach through it only work after
        /// navigation.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Working motor settings taken from ConfigHelper in GetParameters. The editable properties
        /// read and write here, and ResetLocalModelSettingsVariables detaches and clears it when
        /// the page is left.
        /// </summary>
        private SettingsMotor _motor;
        /// <summary>
        /// Settings taken from ConfigHelperSync. They serve as the comparison baseline for the
        /// *Color getters and as a second source of PropertyChanged events.
        /// </summary>
        private SettingsMotor _motorSynch;

        /// <summary>
        /// Possible values of the automatically parameters calculation
        /// </summary>
        public enum CalculateAutomatically
        {
            /// <summary>
            /// The integer value of each member is what SaveCalculateAutomaticallyValue stores and
            /// the constructor casts back, so reordering members changes the meaning of saved
            /// settings. With this member, torque is derived as round(current × constant / 1000).
            /// </summary>
            RatedTorque,
            /// <summary>
            /// The constant is derived as round(1000 × torque / current).
            /// </summary>
            TorqueConstant,
            /// <summary>
            /// The rated current is derived as round(1000 × torque / constant).
            /// </summary>
            RatedCurrent,
            /// <summary>
            /// Nothing is derived, so the three values are edited independently and OperatorSign
            /// shows the unequal sign.
            /// </summary>
            None
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MotorSettingsViewModel()
            : base()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Local model values
            ResetLocalModelSettingsVariables();

            //Chart
            InitI2tChart();

            // Check motor command
            CheckMotorCommand = new DelegateCommand<object>(OnCheckMotor);

            // Calculate I2t values
            CalculateI2tCommand = new DelegateCommand<object>(OnCalculateI2t);

            //Commutation navigation
            CommutationNavigationCommand = new DelegateCommand<object>(OnCommutationNavigate);

            // Reads back the persisted choice as an integer under the same key that
            // SaveCalculateAutomaticallyValue writes.
            _eCalculateAutomatically = (CalculateAutomatically)ConfigurationManager.Instance.GetValue("ParameterAutomaticallyCalculated");
            // Seeding the last choice lets a later AreParameterValuesRelated = true restore it,
            // even though the lines below switch the mode to None.
            _eLastCalculatedAutomatically = _eCalculateAutomatically;

            _isCalculatingAutomaticallyParameters = false;
            // The page starts unrelated. The setter turns the mode to None, which keeps
            // _eLastCalculatedAutomatically, saves nothing and runs no calculation, so _motor is
            // not touched while it is still null.
            AreParameterValuesRelated = false;
        }

        /// <summary>
        /// Are section links available on this page?
        /// </summary>
        public Visibility AreSectionLinksAvailable
        {
            // Visible when DocumentationLinks reports that section links exist, collapsed
            // otherwise.
            get { return (DocumentationLinks.AreSectionLinksAvailable)? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Related page image
        /// </summary>
        public string HeaderImage
        {
            // Resolves the image file name through the shared converter by passing it as the
            // converter parameter. A non-string result becomes null because of the as cast.
            get { return ResourceNames.ImageConverter.Convert(null, null, "motor_48.png", null) as string; }
        }

        public string InfoImage
        {
            get { return ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null) as string; }
        }

        #region Automatically parameters calculation
        /// <summary>
        /// Reentrancy guard for CalculateAutomaticallyParameters. Assigning a derived value to
        /// _motor can raise PropertyChanged, whose handler calls the calculation again; while this
        /// flag is true that nested call does nothing.
        /// </summary>
        private bool _isCalculatingAutomaticallyParameters;

        /// <summary>
        /// Are parameter: Motor Rated Torque, Torque Constant and Motor Rated Current related? So if any value selected by the user changes, the remaining ones are automatically modified.
        /// </summary>
        public bool AreParameterValuesRelated
        {
            // Has no backing field and only mirrors ParameterCalculatedAutomatically: true
            // whenever some parameter is chosen for derivation.
            get { return !(ParameterCalculatedAutomatically == CalculateAutomatically.None); }
            set
            {
                if(value)
                {
                    // Turning the relation on restores the last derived parameter. Through the
                    // ParameterCalculatedAutomatically setter this also recalculates it and saves
                    // the choice.
                    ParameterCalculatedAutomatically = _eLastCalculatedAutomatically;
                }
                else
                {
                    // Turning it off sets None but keeps _eLastCalculatedAutomatically, so
                    // switching on again returns to the same choice.
                    ParameterCalculatedAutomatically = CalculateAutomatically.None;
                }
                // Related properties
                OnPropertyChanged("AreParameterValuesRelated");
                // OperatorSign depends on the mode, so it must be refreshed together with the
                // flag.
                OnPropertyChanged("OperatorSign");
            }
        }

        /// <summary>
        /// Last parameter calculated automatically.
        /// </summary>
        public CalculateAutomatically LastParameterCalculatedAutomatically
        {
            // Read-only here. It changes only when the ParameterCalculatedAutomatically setter
            // receives a value other than None.
            get { return _eLastCalculatedAutomatically; }
        }

        /// <summary>
        /// Parameter calculated automatically
        /// </summary>
        public CalculateAutomatically ParameterCalculatedAutomatically
        {
            get { return _eCalculateAutomatically; }
            set
            {
                _eCalculateAutomatically = value;
                // None is neither recorded as the last choice nor saved, so the stored
                // configuration keeps the last real selection.
                if(_eCalculateAutomatically != CalculateAutomatically.None)
                {
                    _eLastCalculatedAutomatically = _eCalculateAutomatically;
                    // Recalculating right away makes the derived value match the new choice. For
                    // example, switching to TorqueConstant with torque 360 and current 3000 writes
                    // a constant of 120.
                    CalculateAutomaticallyParameters();
                    SaveCalculateAutomaticallyValue();
                }

                OnPropertyChanged("ParameterCalculatedAutomatically");
            }
        }

        /// <summary>
        /// Operator sign
        /// </summary>
        public String OperatorSign
        {
            get
            {
                // Yields " = " when a parameter is derived and " ≠ " when the three values are
                // independent, with a space on each side.
                return " " + ((_eCalculateAutomatically != CalculateAutomatically.None) ? "=" : "≠") + " ";
            }
        }

        /// <summary>
        /// Current derivation mode, including None.
        /// </summary>
        private CalculateAutomatically _eCalculateAutomatically;
        /// <summary>
        /// Last mode other than None. The AreParameterValuesRelated setter uses it to restore the
        /// relation, and it is the value written to the configuration.
        /// </summary>
        private CalculateAutomatically _eLastCalculatedAutomatically;

        /// <summary>
        /// Left hand side text
        /// </summary>
        public string LeftHandSideText
        {
            get { return _leftHandSideText; }
            set
            {
                _leftHandSideText = value;
                // This setter raises no notification for its own name directly; the group refresh,
                // which includes this property, covers it.
                UpdateToolTipsRelatedProperties();
            }
        }
        private string _leftHandSideText;

        /// <summary>
        /// Right hand side top text
        /// </summary>
        public string RightHandSideTopText
        {
            get { return _rightHandSideTopText; }
            set
            {
                _rightHandSideTopText = value;
                // Same pattern as the other formula texts: store the value, then refresh the whole
                // tooltip group.
                UpdateToolTipsRelatedProperties();
            }
        }
        private string _rightHandSideTopText;

        /// <summary>
        /// Right hand side bottom text
        /// </summary>
        public string RightHandSideBottomText
        {
            get { return _rightHandSideBottomText; }
            set
            {
                _rightHandSideBottomText = value;
                UpdateToolTipsRelatedProperties();
            }
        }
        private string _rightHandSideBottomText;

        public string RightHandSideLeftText
        {
            get { return _rightHandSideLeftText; }
            set
            {
                _rightHandSideLeftText = value;
                UpdateToolTipsRelatedProperties();
            }
        }
        private string _rightHandSideLeftText;

        public string RightHandSideRightText
        {
            get { return _rightHandSideRightText; }
            set
            {
                _rightHandSideRightText = value;
                UpdateToolTipsRelatedProperties();
            }
        }
        private string _rightHandSideRightText;

        /// <summary>
        /// Visibility of the division line
        /// </summary>
        public Visibility IsDivisionOperation
        {
            get { return _isDivisionOperation; }
            set
            {
                _isDivisionOperation = value;
                // The visibility is stored as given; the product and division visibilities are set
                // independently of each other.
                UpdateToolTipsRelatedProperties();
            }
        }
        private Visibility _isDivisionOperation;

        /// <summary>
        /// Visibility of the product line
        /// </summary>
        public Visibility IsProductOperation
        {
            get { return _isProductOperation; }
            set
            {
                _isProductOperation = value;
                UpdateToolTipsRelatedProperties();
            }
        }
        private Visibility _isProductOperation;

        #endregion

        #region SettingsMotor

        /// <summary>
        /// Alert message
        /// </summary>
        public String AlertMessage
        {
            // Fixed text, shown while AlertMessageVisibility is Visible.
            get { return "Some units do not match with current selected motor type"; }
        }

        /// <summary>
        /// Visibility of the Velocity and Acceleration units warning
        /// </summary>
        public Visibility AlertMessageVisibility
        {
            get
            {
                Visibility eVisibility;

                // For a linear motor the alert stays hidden only if the position, velocity and
                // acceleration units are all linear. For example, a linear motor with a rotary
                // velocity unit shows the alert.
                if (SettingsMotor.IsLinear(_myMC.ConfigHelper.MotorSettings.MotorType))
                {
                    eVisibility = (UnitsConverter.isLinearUnits(PositionUnits) && UnitsConverter.isLinearUnits(VelocityUnits) && UnitsConverter.isLinearUnits(AccelerationUnits)) ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    // A rotary motor likewise needs all three units to be rotary for the alert to
                    // stay hidden.
                    eVisibility = (UnitsConverter.isRotaryUnits(PositionUnits) && UnitsConverter.isRotaryUnits(VelocityUnits) && UnitsConverter.isRotaryUnits(AccelerationUnits)) ? Visibility.Collapsed : Visibility.Visible;
                }

                return eVisibility;
            }
        }

        /// <summary>
        /// MotorRatedCurrent text
        /// </summary>
        public string MotorRatedCurrentText { get { return _motor.MotorRatedCurrentText; } }

        /// <summary>
        /// MotorRatedCurrent
        /// </summary>
        public uint MotorRatedCurrent
        {
            get { return _motor.MotorRatedCurrent; }
            set
            {
                _motor.MotorRatedCurrent = value;
                // Rated current feeds both the torque relation and the I2t chart, so both are
                // recomputed. When RatedCurrent is the derived parameter, the calculation replaces
                // the typed value with one computed from torque and constant.
                CalculateAutomaticallyParameters();
                CalculateI2tCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of MotorRatedCurrent
        /// </summary>
        public Brush MotorRatedCurrentColor
        {
            get
            {
                // Modified brush when the working value differs from the ConfigHelperSync value,
                // base brush otherwise. The other *Color getters in this class follow the same
                // pattern.
                return (_motor.MotorRatedCurrent != _motorSynch.MotorRatedCurrent) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// MotorRatedTorque text
        /// </summary>
        public string MotorRatedTorqueText { get { return _motor.MotorRatedTorqueText; } }

        /// <summary>
        /// MotorRatedTorque
        /// </summary>
        public uint MotorRatedTorque
        {
            get { return _motor.MotorRatedTorque; }
            set
            {
                _motor.MotorRatedTorque = value;
                // Changing the torque recomputes whichever parameter is derived. If RatedTorque is
                // the derived one, the typed value is replaced at once.
                CalculateAutomaticallyParameters();
            }
        }

        /// <summary>
        /// Color of MotorRatedTorque
        /// </summary>
        public Brush MotorRatedTorqueColor
        {
            get
            {
                return (_motor.MotorRatedTorque != _motorSynch.MotorRatedTorque) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// PeakCurrent text
        /// </summary>
        public string PeakCurrentText { get { return _motor.PeakCurrentText; } }

        /// <summary>
        /// PeakCurrent
        /// </summary>
        public double PeakCurrent
        {
            get { return _motor.PeakCurrent; }
            set
            {
                double dmPeakCurrent = value;
                // The typed value is converted to a drive value relative to the rated current and
                // then converted back. What is stored is the value that survives this round trip,
                // not the raw input.
                double dPeakCurrentValueLimited = SettingsSystemProtections.GetCurrentDriveValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, dmPeakCurrent);
                double dPeakCurrentValueCalculated = SettingsSystemProtections.GetCurrentUserValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, dPeakCurrentValueLimited);

                _motor.PeakCurrent = dPeakCurrentValueCalculated;

                // The peak-current warning depends on the controller's warning list, so its
                // visibility is refreshed after every edit.
                OnPropertyChanged("PeakCurrentWarningVisibility");
                // Peak current is one of the chart inputs.
                CalculateI2tCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of PeakCurrent
        /// </summary>
        public Brush PeakCurrentColor
        {
            get 
            {
                // Exact double comparison, so any difference left by the round trip in the setter
                // counts as modified.
                return (_motor.PeakCurrent != _motorSynch.PeakCurrent) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// PeakCurrent warning visibility
        /// </summary>
        public Visibility PeakCurrentWarningVisibility
        {
            get
            {
                // Visible when the controller's warning list holds at least one PeakCurrentLimited
                // message.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.PeakCurrentLimited).Count() > 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// PeakCurrent warning message
        /// </summary>
        public string PeakCurrentWarningMessage
        {
            // Localized description of the same message content that the visibility check looks
            // for.
            get { return MessageContent.PeakCurrentLimited.GetLocalizedDescription(); }
        }

        /// <summary>
        /// PeakCurrent warning image
        /// </summary>
        public string PeakCurrentWarningImage
        {
            // Severity image for that same message content.
            get { return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.PeakCurrentLimited); }
        }

        /// <summary>
        /// PeakTime
        /// </summary>
        public string PeakTime
        {
            get { return _motor.PeakTime; }
            set 
            {
                _motor.PeakTime = value;
                // Peak time is kept as text, and the chart parses it back with
                // getNumericValueDouble.
                CalculateI2tCommand.Execute(null);
            }
        }

        /// <summary>
        /// Color of PeakTime
        /// </summary>
        public Brush PeakTimeColor
        {
            get
            {
                // Compares the text forms, so "10" and "10.0" count as different.
                return (_motor.PeakTime != _motorSynch.PeakTime) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Inductance text
        /// </summary>
        public string InductanceText { get { return _motor.InductanceText; } }

        /// <summary>
        /// Inductance
        /// </summary>
        public double Inductance
        {
            get { return _motor.Inductance; }
            // Passes straight through, with no unit conversion and no recalculation.
            set { _motor.Inductance = value; }
        }

        /// <summary>
        /// Color of Inductance
        /// </summary>
        public Brush InductanceColor
        {
            get
            {
                return (_motor.Inductance != _motorSynch.Inductance) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// MotorResistance text
        /// </summary>
        public string MotorResistanceText { get { return _motor.MotorResistanceText; } }

        /// <summary>
        /// MotorResistance
        /// </summary>
        public ushort MotorResistance
        {
            get { return _motor.MotorResistance; }
            set { _motor.MotorResistance = value; }
        }

        /// <summary>
        /// Color of MotorResistance
        /// </summary>
        public Brush MotorResistanceColor
        {
            get
            {
                return (_motor.MotorResistance != _motorSynch.MotorResistance) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// MaxMotorSpeed
        /// </summary>
        public double MaxMotorSpeed
        {
            // Stored in drive units and converted to the current user velocity unit on read. The
            // setter converts back before storing.
            get { return _myMC.UnitsConverter.GetVelocityUserValue(_motor.MaxMotorSpeed); }
            set { _motor.MaxMotorSpeed = _myMC.UnitsConverter.GetVelocityDriveValue(value); }
        }

        /// <summary>
        /// Color of MaxMotorSpeed
        /// </summary>
        public Brush MaxMotorSpeedColor
        {
            get
            {
                // Compares drive-unit values, so changing only the display unit does not mark this
                // value modified.
                return (_motor.MaxMotorSpeed != _motorSynch.MaxMotorSpeed) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Stroke
        /// </summary>
        public double Stroke
        {
            get { return _motor.Stroke; }
            set { _motor.Stroke = value; }
        }

        /// <summary>
        /// Color of Stroke
        /// </summary>
        public Brush StrokeColor
        {
            get
            {
                return (_motor.Stroke != _motorSynch.Stroke) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// TorqueConstant text
        /// </summary>
        public string TorqueConstantText { get { return _motor.TorqueConstantText; } }

        /// <summary>
        /// TorqueConstant
        /// </summary>
        public string TorqueConstant
        {
            get { return _motor.TorqueConstant; }
            set 
            {
                _motor.TorqueConstant = value;
                // The constant is kept as text, and the relation code parses it with
                // getNumericValueU32.
                CalculateAutomaticallyParameters();
            }
        }

        /// <summary>
        /// Color of TorqueConstant
        /// </summary>
        public Brush TorqueConstantColor
        {
            get
            {
                return (_motor.TorqueConstant != _motorSynch.TorqueConstant) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// PairPoles
        /// </summary>
        public string PairPoles
        {
            get { return _motor.PairPoles; }
            set { _motor.PairPoles = value; }
        }

        /// <summary>
        /// Color of PairPoles
        /// </summary>
        public Brush PairPolesColor
        {
            get
            {
                return (_motor.PairPoles != _motorSynch.PairPoles) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// LinearPolePitch
        /// </summary>
        public double LinearPolePitch
        {
            get { return _motor.LinearPolePitch; }
            set { _motor.LinearPolePitch = value; }
        }

        /// <summary>
        /// Color of LinearPolePitch
        /// </summary>
        public Brush LinearPolePitchColor
        {
            get
            {
                return (_motor.LinearPolePitch != _motorSynch.LinearPolePitch) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }


        #endregion

        #region SettingsMotorCommutation

        /// <summary>
        /// Commutation resume
        /// </summary>
        public string CommutationResume
        {
            // Summary text for the Commutation category, built from the controller's state.
            get { return CategoryHelper.GetResumeCategoryInfo(Category.Commutation, _myMC); }
        }

        /// <summary>
        /// Visibility of the commutation configuration button
        /// </summary>
        public Visibility ConfigureCommutationVisibility
        {
            // Only brushless motor types show the commutation configuration button; every other
            // type collapses it.
            get { return (!SettingsMotor.IsBrushless(_myMC.ConfigHelper.MotorSettings.MotorType)) ? Visibility.Collapsed : Visibility.Visible; }
        }

        #endregion

        #region SettingsMotorStepper

        /// <summary>
        /// Stepper Microstep Bits
        /// </summary>
        public string StepperMicrostepBits
        {
            // The model stores a numeric code and the view works with its display string;
            // SettingsMotor helpers convert in each direction.
            get { return SettingsMotor.getStepperMicroStepBitsFromValue(_motor.StepperMicrostepBits); }
            set { _motor.StepperMicrostepBits = SettingsMotor.getValueFromStepperMicroStepBits(value); }
        }

        /// <summary>
        /// StepperMicrostepBits values
        /// </summary>
        public ObservableCollection<string> StepperMicrostepBitsValues 
        {
            get { return _motor.StepperMicrostepBitsValues; }
            set { _motor.StepperMicrostepBitsValues = value; }
        }

        /// <summary>
        /// Color of StepperMicrostepBits
        /// </summary>
        public Brush StepperMicrostepBitsColor
        {
            get
            {
                // Compares the numeric codes, not the display strings.
                return (_motor.StepperMicrostepBits != _motorSynch.StepperMicrostepBits) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// UseEnhancedCurrentMode
        /// </summary>
        public bool UseEnhancedCurrentMode
        {
            get { return _motor.UseEnhancedCurrentMode; }
            set { _motor.UseEnhancedCurrentMode = value; }
        }

        /// <summary>
        /// Color of UseEnhancedCurrentMode
        /// </summary>
        public Brush UseEnhancedCurrentModeColor
        {
            get
            {
                return (_motor.UseEnhancedCurrentMode != _motorSynch.UseEnhancedCurrentMode) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Is UseEnhancedCurrentMode visible
        /// </summary>
        public bool IsUseEnhancedCurrentModeVisible
        {
            // Shown only when the selected microstep option differs from the first entry of
            // StepperMicrostepBitsValues and the model allows the mode to be configured. A
            // StepperMicrostepBits change re-raises this through _settings_PropertyChanged.
            get { return (StepperMicrostepBits != StepperMicrostepBitsValues[0]) && (_motor.CanConfigureEnhancedCurrentMode); }
        }

        /// <summary>
        /// Stepper RunCurrent
        /// </summary>
        public string StepperRunCurrent
        {
            get { return _motor.StepperRunCurrent; }
            set
            {
                // Text that does not parse throws here, before anything is stored. Both the
                // parsing and the later ToString use the current culture.
                double dmValue = double.Parse(value);
                // Uses the same drive-value round trip against the rated current as PeakCurrent,
                // so the stored text is the round-tripped value.
                double dValueLimited = SettingsSystemProtections.GetCurrentDriveValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, dmValue);
                double dValueCalculated = SettingsSystemProtections.GetCurrentUserValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, dValueLimited);

                _motor.StepperRunCurrent = dValueCalculated.ToString();
            }
        }

        /// <summary>
        /// Color of StepperRunCurrent
        /// </summary>
        public Brush StepperRunCurrentColor
        {
            get
            {
                return (_motor.StepperRunCurrent != _motorSynch.StepperRunCurrent) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Stepper StandByCurrent
        /// </summary>
        public string StepperStandByCurrent
        {
            get { return _motor.StepperStandByCurrent; }
            set 
            {
                // Same parsing and round trip as StepperRunCurrent.
                double dmValue = double.Parse(value);
                double dValueLimited = SettingsSystemProtections.GetCurrentDriveValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, dmValue);
                double dValueCalculated = SettingsSystemProtections.GetCurrentUserValue(_myMC.ConfigHelper.MotorSettings.MotorRatedCurrent, dValueLimited);

                _motor.StepperStandByCurrent = dValueCalculated.ToString();
            }
        }

        /// <summary>
        /// Color of StepperStandByCurrent
        /// </summary>
        public Brush StepperStandByCurrentColor
        {
            get
            {
                return (_motor.StepperStandByCurrent != _motorSynch.StepperStandByCurrent) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Stepper StepsPerRevolution
        /// </summary>
        public string StepperStepsPerRevolution
        {
            get { return _motor.StepperStepsPerRevolution; }
            set { _motor.StepperStepsPerRevolution = value; }
        }

        /// <summary>
        /// Color of StepperStepsPerRevolution
        /// </summary>
        public Brush StepperStepsPerRevolutionColor
        {
            get
            {
                return (_motor.StepperStepsPerRevolution != _motorSynch.StepperStepsPerRevolution) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        /// <summary>
        /// Stepper degrees per step
        /// </summary>
        public string StepperDegreesPerStepValue
        {
            get 
            {
                // Degrees per step is 360 divided by steps per revolution, rounded to two decimals
                // and formatted in the current culture. For example, 200 steps give 1.8 and 400
                // give 0.9.
                return Math.Round(360.0 / StepperStepsPerRevolution.getNumericValueU16(), 2).ToString() + "º/step";
            }
        }
        #endregion

        #region I2tChart

        /// <summary>
        /// Length of the plotted cycle on the chart's time axis; InitI2tChart sets it to 2000.
        /// </summary>
        private uint _u32CycleTime;

        /// <summary>
        /// Cycle Time
        /// </summary>
        public uint CycleTime
        {
            get { return _u32CycleTime; }
            set
            {
                _u32CycleTime = value;
                OnPropertyChanged("CycleTime");

                // Setting the cycle redraws the chart. A cycle that is not longer than the peak
                // time makes the level for the rest of the cycle 0.
                CalculateI2tCommand.Execute(null);
            }
        }

        /// <summary>
        /// Holds the two channels created by InitI2tChart. Index 0 is the current profile and index
        /// 1 is the rated-current line, and OnCalculateI2t addresses them by these positions.
        /// </summary>
        private ObservableCollection<ColouredChartChannel> _channels;

        public ObservableCollection<ColouredChartChannel> I2tChannels
        {
            get { return _channels; }
            set
            {
                _channels = value;
                OnPropertyChanged("I2tChannels");
            }
        }
        
        /// <summary>
        /// X-axis limits, recomputed by OnCalculateI2t to run from 0 to the cycle time.
        /// </summary>
        private double _dMaxX, _dMinX;

        public double MaxX
        {
            get { return _dMaxX; }
            set
            {
                _dMaxX = value;
                OnPropertyChanged("MaxX");
            }
        }

        public double MinX
        {
            get { return _dMinX; }
            set
            {
                _dMinX = value;
                OnPropertyChanged("MinX");
            }
        }

        /// <summary>
        /// Y-axis limits. The top leaves a margin of 100 above the largest plotted current.
        /// </summary>
        private double _dMaxY, _dMinY;

        public double MaxY
        {
            get { return _dMaxY; }
            set
            {
                _dMaxY = value;
                OnPropertyChanged("MaxY");
            }
        }

        public double MinY
        {
            get { return _dMinY; }
            set
            {
                _dMinY = value;
                OnPropertyChanged("MinY");
            }
        }
        #endregion

        #region Units

        public Visibility IsLinear
        {
            // IsLinear and IsNotLinear are opposite results of the same test on the working motor
            // type.
            get { return (!SettingsMotor.IsLinear(_motor.MotorType)) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility IsNotLinear
        {
            get { return (!SettingsMotor.IsLinear(_motor.MotorType)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility IsRotaryBrushless
        {
            get { return (!SettingsMotor.IsRotaryBrushless(_motor.MotorType)) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility IsLinearBrushless
        {
            get { return (!SettingsMotor.IsLinearBrushless(_motor.MotorType)) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility IsStepper
        {
            // The stepper check matches the exact enum member instead of calling a SettingsMotor
            // helper.
            get { return (_motor.MotorType != MotorTypes.Stepper_Motor) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string PositionUnits
        {
            // Unit names come from the controller's units converter;
            // UnitsConverter_PropertyChanged re-raises them when they change.
            get { return _myMC.UnitsConverter.PositionUnit; }
        }

        public string VelocityUnits
        {
            get { return _myMC.UnitsConverter.VelocityUnit; }
        }

        public string AccelerationUnits
        {
            get { return _myMC.UnitsConverter.AccelerationUnit; }
        }

        public string TorqueUnits
        {
            get { return UnitsConverter.GetTorqueUnits(_myMC); }
        }

        public string RatedTorqueUnits
        {
            get { return UnitsConverter.GetRatedTorqueUnits(_myMC); }
        }

        public string TorqueConstantUnits
        {
            get { return UnitsConverter.GetRatedTorqueUnits(_myMC) + "/A"; }
        }

        public bool IsIntegerVelocity
        {
            get
            {
                return _myMC.UnitsConverter.IsIntegerVelocity();
            }
        }
        #endregion

        #region INavigationAware

        /// <summary>
        /// Is navigation target
        /// </summary>
        /// <param name="navigationContext">Navigation context</param>
        /// <returns>Allow navigation</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for any navigation request to the
            // view.
            return true;
        }

        /// <summary>
        /// On navigated to
        /// </summary>
        /// <param name="navigationContext">Navigation context</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Check for parameters
            if (navigationContext.Parameters["ID"] != null)
            {
                // Update current drive info
                string sMCName = navigationContext.Parameters["ID"];
                // The ID names the controller; it is recorded as the current drive name and used
                // to look up the online controller.
                MCManagerClass.Instance.CurrentDriveInfo.Name = sMCName;
                // Try to set MC object
                _myMC = MCManagerClass.Instance.getOnlineMCByName(sMCName);

                // Register event
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                // The detach just before this keeps a repeated navigation from adding the units
                // handler twice.
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // Get the parameter values
                this.GetParameters();

                // Register to the toolbar actions
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                // Toolbar reads and writes call back into AfterReadWriteParameters, so the page
                // refreshes after them. OnNavigatedFrom clears both delegates.
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                // Get control values from dictionary
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Motor, _myMC);

                // Update parameter values
                AfterReadWriteParameters();

                // Related parameters
                try
                {
                    // The relation starts off, so nothing is derived while the chart is built.
                    // CheckIfParametersAreRelated then switches it on only if the loaded values
                    // already satisfy the relation, so opening the page does not overwrite values
                    // that disagree.
                    AreParameterValuesRelated = false;

                    // Calculate chart
                    CalculateI2tCommand.Execute(null);

                    // Check if parameters are related						
                    this.CheckIfParametersAreRelated();

                    // Calculate automatically parameters that must be calculated
                    CalculateAutomaticallyParameters();
                }
                catch (Exception ex)
                {
                    // Any exception from the relation and chart steps is shown as an error message
                    // and does not propagate out of navigation.
                    MCManagerClass.ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// On navigated from
        /// </summary>
        /// <param name="navigationContext">Navigation context</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Without a controller, which happens when no ID was received, only the toolbar
            // delegates and the local fields are reset.
            if (_myMC != null)
            {
                // Update the dictionary if needed
                if (!_myMC.ConnectionLost)
                {
                    // Commit Changes to dictionary
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Motor, _myMC);
                    // Update tree node modified image
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Motor, _myMC), _myMC);
                }

                // Unregister event
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }
           
            // Unregister event
            Toolbar.Instance.AfterReadParametersDelegate = null;
            // Clearing both delegates stops toolbar reads and writes from calling into a page that
            // is no longer shown.
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // Reset local variables
            ResetLocalModelSettingsVariables();
        }

        /// <summary>
        /// Keep alive
        /// </summary>
        public bool KeepAlive { get { return false; } }
        #endregion

        #region Commands

        // On check motor
        public ICommand CheckMotorCommand { get; private set; }
        /// <summary>
        /// Opens the phase-check window modally, centred over the main window, with the maximize
        /// and minimize buttons hidden and CanClose set to false. ShowDialog blocks until the
        /// window is closed.
        /// </summary>
        public void OnCheckMotor(Object arg)
        {
            MotorPhasesWindow _window = new MotorPhasesWindow();
            _window.Header = "Verify motor phases connection";
            _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _window.Owner = Application.Current.MainWindow;
            _window.HideMaximizeButton = true;
            _window.HideMinimizeButton = true;
            _window.CanClose = false;

            _window.ShowDialog();
        }

        /// <summary>
        /// Calculate I2t
        /// </summary>
        public ICommand CalculateI2tCommand { get; private set; }
        /// <summary>
        /// Rebuilds the chart. The profile holds PeakCurrent for PeakTime, then drops to a lower
        /// level for the rest of the cycle, chosen so that the time-weighted average over CycleTime
        /// equals MotorRatedCurrent.
        /// </summary>
        public void OnCalculateI2t(Object arg)
        {
            try
            {
                // First of all clear channels
                ClearI2tChannels();

                // Step 1
                double dValue;
                // dT is the time left after the peak. A cycle no longer than the peak time leaves
                // no room, so the level falls back to 0.
                double dT = CycleTime - _motor.PeakTime.getNumericValueDouble();
                // Level = (CycleTime × rated − PeakTime × peak) / dT. With cycle 2000, rated 1000,
                // peak 2000 and peak time 500 this gives (2,000,000 − 1,000,000) / 1500 ≈ 666.7. A
                // peak whose area exceeds the cycle's budget gives a negative level, which is
                // clamped to 0 below.
                if (dT > 0)
                    dValue = ((double)CycleTime * _motor.MotorRatedCurrent - _motor.PeakTime.getNumericValueDouble() * _motor.PeakCurrent) / dT;
                else
                    dValue = 0;
                // Check limits
                if (dValue < 0) dValue = 0;

                // Step 2
                _channels.ElementAt(0).ChartPoints.Add(new ChartPoint(
                                                      0,
                                                      _motor.PeakCurrent));
                // Channel 0 traces the step through (0, peak), (PeakTime, peak), (PeakTime, level)
                // and (CycleTime, level); the repeated x value draws the vertical edge.
                _channels.ElementAt(0).ChartPoints.Add(new ChartPoint(
                                                      _motor.PeakTime.getNumericValueDouble(),
                                                      _motor.PeakCurrent));
                _channels.ElementAt(0).ChartPoints.Add(new ChartPoint(
                                                      _motor.PeakTime.getNumericValueDouble(),
                                                      dValue));
                _channels.ElementAt(0).ChartPoints.Add(new ChartPoint(
                                                      CycleTime,
                                                      dValue));
                // Channel 1 is a flat line at the rated current across the whole cycle, for
                // comparison with the profile.
                _channels.ElementAt(1).ChartPoints.Add(new ChartPoint(
                                                      0,
                                                      _motor.MotorRatedCurrent));
                _channels.ElementAt(1).ChartPoints.Add(new ChartPoint(
                                                      CycleTime,
                                                      _motor.MotorRatedCurrent));

                // Points were added to the existing channels, so the collection property is raised
                // again so bindings re-read it.
                OnPropertyChanged("I2tChannels");

                // Step3
                MaxX = _u32CycleTime;
                MinX = 0;
                // The Y range runs from at most 0 up to 100 above the largest of peak, rated and
                // level. The example above gives MaxY 2100 and MinY 0.
                double dMaxY = Math.Max(_motor.PeakCurrent, _motor.MotorRatedCurrent);
                dMaxY = Math.Max(dMaxY, dValue);
                MaxY = dMaxY + 100;
                double dMinY = Math.Min(_motor.PeakCurrent, _motor.MotorRatedCurrent);
                dMinY = Math.Min(dMinY, dValue);
                MinY = Math.Min(0, dMinY);

                
            }
            catch (Exception ex)
            {
                // Any failure is reported under a chart title instead of propagating to the setter
                // or handler that asked for the redraw.
                MCManagerClass.ShowError("I2t Chart", "Unable to recalculate chart values: " + ex.Message);
            }
        }

        /// <summary>
        /// Command to go to commutation
        /// </summary>
        public ICommand CommutationNavigationCommand { get; set; }

        /// <summary>
        /// Commutation navigate
        /// </summary>
        /// <param name="arg">Navigate arguments</param>
        public void OnCommutationNavigate(Object arg)
        {
            // Update current navigation info
            NavigationInfo _newNavInfo = new NavigationInfo();
            // The new target keeps the current controller's type and object id and swaps only the
            // page, using the Commutation category's page.
            _newNavInfo.type = _myMC.NavInfo.type;
            _newNavInfo.object_id = _myMC.NavInfo.object_id;
            _newNavInfo.page_url = CategoryHelper.GetPageURIFromCategory(Category.Commutation);
            // Navigation goes through the tree, and the matching node is then selected so the tree
            // shows the new page.
            Tree.Instance.RequestNavigate(_newNavInfo);

            // Select new node
            Tree.Instance.SelectNode(CategoryHelper.GetNodeCategoryPath(Category.Commutation, _myMC));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Method invoked after some action (Read or Write Parameters) has made
        /// </summary>
        private void AfterReadWriteParameters()
        {
            // Update parameter values
            this.UpdateParameterValues();

            // Update visibilities
            this.UpdateVisibilities();

            // Update ToolTips
            this.UpdateToolTipsRelatedProperties();

            // Update I2t chart
            this.UpdateI2tProperties();

            // Update colors
            this.UpdateParameterColors();
        }

        /// <summary>
        /// Update properties of the model when a property changes
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for changes on both _motor and _motorSynch. It relies on view-model properties
            // sharing the model's property names and having sibling getters named with a "Color"
            // suffix.
            this.OnPropertyChanged(e.PropertyName);

            // A change on either copy can flip the comparison, so the colour is refreshed as well.
            this.OnPropertyChanged(e.PropertyName + "Color");

            // These three form the torque relation. CalculateAutomaticallyParameters itself
            // assigns one of them, and its guard flag is what stops this from looping.
            if (e.PropertyName == "MotorRatedTorque" || e.PropertyName == "TorqueConstant" || e.PropertyName == "MotorRatedCurrent")
            {
                CalculateAutomaticallyParameters();
            }

            // Chart inputs. A change on the ConfigHelperSync copy also triggers a redraw, although
            // the chart reads only _motor.
            if (e.PropertyName == "MotorRatedCurrent" || e.PropertyName == "PeakCurrent" || e.PropertyName == "PeakTime")
            {
                CalculateI2tCommand.Execute(null);
            }

            // Rated current is the reference for the peak-current check, so the warning image,
            // visibility and message are refreshed for it and for PeakCurrent alike.
            if(e.PropertyName == "MotorRatedCurrent")
            {
                this.OnPropertyChanged("PeakCurrentWarningImage");
                this.OnPropertyChanged("PeakCurrentWarningVisibility");
                this.OnPropertyChanged("PeakCurrentWarningMessage");
            }
            
            if(e.PropertyName == "PeakCurrent")
            {
                this.OnPropertyChanged("PeakCurrentWarningImage");
                this.OnPropertyChanged("PeakCurrentWarningVisibility");
                this.OnPropertyChanged("PeakCurrentWarningMessage");
            }

            if (e.PropertyName == "MotorType")
            {
                // Commutation applies only to brushless types, so a type change can show or hide
                // the button.
                this.OnPropertyChanged("ConfigureCommutationVisibility"); 
            }

            if (e.PropertyName == "StepperMicrostepBits")
            {
                this.OnPropertyChanged("IsUseEnhancedCurrentModeVisible");
            }

            if (e.PropertyName == "StepperStepsPerRevolution")
            {
                this.OnPropertyChanged("StepperDegreesPerStepValue");
            }
        }

        /// <summary>
        /// Method invoked when some value of the units changes
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update parameter values
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                // A unit change alters converted values such as MaxMotorSpeed and the unit labels,
                // so values, tooltips and chart bindings are re-read. Colours are not refreshed
                // here.
                this.UpdateParameterValues();

                this.UpdateToolTipsRelatedProperties();

                this.UpdateI2tProperties();
            }
        }

        /// <summary>
        /// Detaches the handler from both settings objects before dropping them. The objects come
        /// from the controller's config helpers, so a remaining subscription would keep raising
        /// events into this view model and keep it reachable.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_motor != null)
            {
                _motor.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_motorSynch != null)
            {
                _motorSynch.PropertyChanged -= _settings_PropertyChanged;
            }

            _motor = null;
            _motorSynch = null;
        }

        /// <summary>
        /// Update parameter values
        /// </summary>
        private void UpdateParameterValues()
        {
            // Update parameter values
            OnPropertyChanged("AreParameterValuesRelated");
            // Only raises notifications and leaves the model untouched; bindings re-read each
            // getter, which also re-applies unit conversion.
            OnPropertyChanged("LastParameterCalculatedAutomatically");
            OnPropertyChanged("ParameterCalculatedAutomatically");
            OnPropertyChanged("OperatorSign");

            OnPropertyChanged("MotorRatedCurrentText");
            OnPropertyChanged("MotorRatedCurrent");
            OnPropertyChanged("MotorRatedTorqueText");
            OnPropertyChanged("MotorRatedTorque");
            OnPropertyChanged("PeakCurrentText");
            OnPropertyChanged("PeakCurrent");
            OnPropertyChanged("PeakTime");
            OnPropertyChanged("InductanceText");
            OnPropertyChanged("Inductance");
            OnPropertyChanged("MotorResistanceText");
            OnPropertyChanged("MotorResistance");
            OnPropertyChanged("MaxMotorSpeed");
            OnPropertyChanged("Stroke");
            OnPropertyChanged("TorqueConstantText");
            OnPropertyChanged("TorqueConstant");
            OnPropertyChanged("PairPoles");
            OnPropertyChanged("LinearPolePitch");

            // Stepper-specific values, raised whatever the motor type.
            OnPropertyChanged("StepperMicrostepBits");
            OnPropertyChanged("StepperMicrostepBitsValues");
            OnPropertyChanged("UseEnhancedCurrentMode");
            OnPropertyChanged("StepperRunCurrent");
            OnPropertyChanged("StepperStandByCurrent");
            OnPropertyChanged("StepperStepsPerRevolution");
            OnPropertyChanged("StepperDegreesPerStepValue");

            OnPropertyChanged("PositionUnits");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("TorqueUnits");
            OnPropertyChanged("RatedTorqueUnits");
            OnPropertyChanged("TorqueConstantUnits");
            OnPropertyChanged("IsIntegerVelocity");

            OnPropertyChanged("PeakCurrentWarningMessage");
            OnPropertyChanged("PeakCurrentWarningImage");
        }

        /// <summary>
        /// Update visibilities
        /// </summary>
        private void UpdateVisibilities()
        {
            // Update visibilities
            OnPropertyChanged("IsUseEnhancedCurrentModeVisible");
            // Visibility getters depend on the motor type, the units and the warning list, so all
            // of them are re-evaluated after a read or write.
            OnPropertyChanged("ConfigureCommutationVisibility");
            OnPropertyChanged("AlertMessageVisibility");
            OnPropertyChanged("VelocityUnitsWarningVisibility");
            OnPropertyChanged("PeakCurrentWarningVisibility");
            OnPropertyChanged("IsLinear");
            OnPropertyChanged("IsNotLinear");
            OnPropertyChanged("IsRotaryBrushless");
            OnPropertyChanged("IsLinearBrushless");
            OnPropertyChanged("IsStepper");
            OnPropertyChanged("PeakCurrentWarningVisibility");

        }

        /// <summary>
        /// Update parameter colors
        /// </summary>
        private void UpdateParameterColors()
        {
            // Update colors
            OnPropertyChanged("MotorRatedCurrentColor");
            // Colour getters compare the two settings copies. A toolbar read or write can change
            // either copy, so each colour is re-evaluated.
            OnPropertyChanged("MotorRatedTorqueColor");
            OnPropertyChanged("TorqueConstantColor");
            OnPropertyChanged("PeakCurrentColor");
            OnPropertyChanged("PeakTimeColor");
            OnPropertyChanged("InductanceColor");
            OnPropertyChanged("MotorResistanceColor");
            OnPropertyChanged("MaxMotorSpeedColor");
            OnPropertyChanged("StrokeColor");
            OnPropertyChanged("PairPolesColor");
            OnPropertyChanged("LinearPolePitchColor");

            OnPropertyChanged("StepperMicrostepBitsColor");
            OnPropertyChanged("UseEnhancedCurrentModeColor");
            OnPropertyChanged("StepperRunCurrentColor");
            OnPropertyChanged("StepperStandByCurrentColor");
            OnPropertyChanged("StepperStepsPerRevolutionColor");

        }

        /// <summary>
        /// Update ToolTips related properties
        /// </summary>
        private void UpdateToolTipsRelatedProperties()
        {
            // Raises the formula tooltip parts as one group. Each of their setters calls this, so
            // setting one part notifies all seven.
            OnPropertyChanged("LeftHandSideText");
            OnPropertyChanged("RightHandSideTopText");
            OnPropertyChanged("RightHandSideBottomText");
            OnPropertyChanged("RightHandSideLeftText");
            OnPropertyChanged("RightHandSideRightText");
            OnPropertyChanged("IsDivisionOperation");
            OnPropertyChanged("IsProductOperation");
        }

        /// <summary>
        /// Update I2t Chart related properties
        /// </summary>
        private void UpdateI2tProperties()
        {
            // Re-reads the chart bindings without recomputing points; points are built only in
            // OnCalculateI2t.
            OnPropertyChanged("CycleTime");
            OnPropertyChanged("I2tChannels");
            OnPropertyChanged("MaxX");
            OnPropertyChanged("MinX");
            OnPropertyChanged("MaxY");
            OnPropertyChanged("MinY");
        }

        /// <summary>
        /// Get parameters
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Get actual configuration
                _motor = _myMC.ConfigHelper.MotorSettings;
                // The handler is attached to the working copy here and to the ConfigHelperSync
                // copy below, so changes on either side refresh the page.
                _motor.PropertyChanged += _settings_PropertyChanged;

                // Get sync configuration
                _motorSynch = _myMC.ConfigHelperSync.MotorSettings;
                _motorSynch.PropertyChanged += _settings_PropertyChanged;

                // Update parameter values
                this.AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                // A failure while fetching or hooking the settings is reported, and whichever
                // fields were already assigned stay as they are.
                MCManagerClass.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Check if parameters are related
        /// </summary>
        private void CheckIfParametersAreRelated()
        {
            // Try to calculate if parameters are related
            bool bAreParametersRelated;
            // Any exception while reading the three values counts as not related.
            try
            {
                uint u32TorqueConstant = TorqueConstant.getNumericValueU32();
                uint u32MotorRatedTorque = MotorRatedTorque;
                uint u32MotorRatedCurrent = MotorRatedCurrent;

                // The values are related when the constant equals round(1000 × torque / current).
                // Torque 360 and current 3000 give 120, so a constant of 120 matches and 121 does
                // not. A zero current gives infinity or NaN in double arithmetic, which never
                // equals the constant, so the result is false rather than an exception.
                bAreParametersRelated = (u32TorqueConstant == Math.Round(1000.0 * u32MotorRatedTorque / u32MotorRatedCurrent, 0));
            }
            catch(Exception)
            {
                bAreParametersRelated = false;
            }

            // Assigning true restores the last derived parameter, which recalculates and saves it;
            // assigning false sets None.
            AreParameterValuesRelated = bAreParametersRelated;
        }

        /// <summary>
        /// Calculate automatically parameters
        /// </summary>
        private void CalculateAutomaticallyParameters()
        {
            // Skips the work while a calculation is already running. This absorbs the nested call
            // that comes back through _settings_PropertyChanged when a derived value is assigned.
            if (!_isCalculatingAutomaticallyParameters)
            {
                _isCalculatingAutomaticallyParameters = true;
                switch (_eCalculateAutomatically)
                {
                    case CalculateAutomatically.RatedTorque:
                        // MotorRatedTorque is calculated from TorqueConstant and MotorRatedCurrent
                        try
                        {
                            uint u32TorqueConstant = _motor.TorqueConstant.getNumericValueU32();
                            // Torque = round(current × constant / 1000). For example, current 3000
                            // and constant 120 give 360; the rounded double is cast to uint.
                            _motor.MotorRatedTorque = (uint)Math.Round(_motor.MotorRatedCurrent * u32TorqueConstant / 1000.0, 0);
                            if (Double.IsNaN(_motor.MotorRatedTorque))
                            {
                                _motor.MotorRatedTorque = 0;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception stores 0 as the derived torque.
                            _motor.MotorRatedTorque = 0;
                        }

                        OnPropertyChanged("MotorRatedTorque");
                        OnPropertyChanged("MotorRatedTorqueColor");
                        break;

                    case CalculateAutomatically.TorqueConstant:
                        // TorqueConstant is calculated from MotorRatedTorque and MotorRatedCurrent
                        try
                        {
                            uint u32MotorRatedTorque = _motor.MotorRatedTorque;
                            // Constant = round(1000 × torque / current), written back as text. For
                            // example, torque 360 and current 3000 give "120".
                            _motor.TorqueConstant = Math.Round(1000.0 * u32MotorRatedTorque / _motor.MotorRatedCurrent, 0).ToString();

                            // Zero torque with zero current makes 0/0, which is NaN. A "NaN" or
                            // empty text is stored as "0".
                            if (_motor.TorqueConstant == "NaN" || _motor.TorqueConstant == "") 
                            {
                                _motor.TorqueConstant = "0";
                            }


                        }
                        catch (Exception)
                        {
                            // Any exception stores "0" as the derived constant.
                            _motor.TorqueConstant = "0";
                        }

                        OnPropertyChanged("TorqueConstant");
                        OnPropertyChanged("TorqueConstantColor");
                        break;

                    case CalculateAutomatically.RatedCurrent:
                        // MotorRatedCurrent is calculated from MotorRatedTorque and TorqueConstant
                        try
                        {
                            uint u32TorqueConstant = _motor.TorqueConstant.getNumericValueU32();
                            uint u32MotorRatedTorque = _motor.MotorRatedTorque;

                            // Rated current = 1000 × torque / constant, rounded. For example,
                            // torque 500 and constant 250 give 2000. A zero constant produces
                            // infinity or NaN, which is stored as 0 instead of being cast to uint.
                            double dMotorRatedCurrent = Math.Round(1000.0 * u32MotorRatedTorque / u32TorqueConstant, 0);
                            _motor.MotorRatedCurrent = (Double.IsNaN(dMotorRatedCurrent) || Double.IsInfinity(dMotorRatedCurrent)) ? 0 : (uint)dMotorRatedCurrent;

                            // This compares a uint, which is never NaN, so the branch never runs.
                            if (Double.IsNaN(_motor.MotorRatedCurrent))
                            { 
                                _motor.MotorRatedCurrent = 0; 
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception stores 0 as the rated current.
                            _motor.MotorRatedCurrent = 0;
                        }

                        OnPropertyChanged("MotorRatedCurrent");
                        OnPropertyChanged("MotorRatedCurrentColor");
                        // Only this case redraws the chart, because rated current is the one
                        // derived value the chart reads.
                        CalculateI2tCommand.Execute(null);
                        break;

                    // Leaves all three values as they are.
                    case CalculateAutomatically.None:
                        // Do nothing
                        break;
                }
                // Calculation errors in each case are caught inside that case, so they do not skip
                // this reset of the guard.
                _isCalculatingAutomaticallyParameters = false;
            }
        }

        private void SaveCalculateAutomaticallyValue()
        {
            // Stores the last choice other than None as an integer under the key the constructor
            // reads, then asks the configuration manager to save.
            ConfigurationManager.Instance.SetValue("ParameterAutomaticallyCalculated", (int) _eLastCalculatedAutomatically);
            ConfigurationManager.Instance.SaveConfiguration();
        }

        /// <summary>
        /// Init I2t chart
        /// </summary>
        private void InitI2tChart()
        {
            // Init variables 

            _u32CycleTime = 2000;
            // The X axis starts at the default cycle. MaxY 10 is only the initial range before the
            // first calculation.
            MaxX = _u32CycleTime;
            MinX = 0;

            MaxY = 10;
            MinY = 0;

            // Init channels and add properties
            _channels = new ObservableCollection<ColouredChartChannel>();
            // Two channels in a fixed order, each with its own brush: index 0 for the profile and
            // index 1 for the rated line. OnCalculateI2t addresses them by these indexes.
            ColouredChartChannel oChannel = new ColouredChartChannel(null);
            oChannel.ChannelBrush = (Brush)(new BrushConverter().ConvertFrom("#FF1B9DDE"));
            _channels.Add(oChannel);
            ColouredChartChannel oChannel2 = new ColouredChartChannel(null);
            oChannel2.ChannelBrush = (Brush)(new BrushConverter().ConvertFrom("#FFE01414"));
            _channels.Add(oChannel2);

            // Update property I2tChannels
            OnPropertyChanged("I2tChannels");
        }

        /// <summary>
        /// Empties each channel's points so a recalculation does not append to the previous
        /// profile. Channels without a point list are skipped.
        /// </summary>
        private void ClearI2tChannels()
        {
            foreach(ColouredChartChannel oChannel in _channels)
            {
                if(oChannel.ChartPoints != null)
                {
                    oChannel.ChartPoints.Clear();
                }
            }
        }
        #endregion

    }
}
