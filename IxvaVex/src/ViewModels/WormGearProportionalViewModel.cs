/*
 * Holds the settings of a proportional worm gear application as bindable properties and turns them
 * into parameters of a related P201 expert program. Each setter stores its value and raises change
 * notifications for itself and for the values derived from it. It then calls
 * UpdateExpertProgramParameters, which does nothing until the base class holds a related expert
 * view model. SpeedMax and TorqueMax are computed on each read and, as a side effect, set the
 * background brushes that AreLoadProgramAndExpertModeButtonsEnabled checks. Settings are written
 * to XML one element each and read back through the same setters, so each loaded value reaches the
 * expert program as it arrives.
 */
namespace IxvaVex.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Xml;
    using IxvaVex.Views;
    using MCLIB_NET;
    using MCManager.Models;
    using System.Windows.Media;
    using IxvaVex.Resources;
    using System.Windows.Controls;
    using System.Windows;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Inherits _projName and _relatedExpertProgramViewModel from ApplicativeProgramViewModel. When
    /// the latter is set it must be a P201ViewModel, because UpdateExpertProgramParameters casts it
    /// without checking.
    /// </summary>
    internal class WormGearProportionalViewModel : ApplicativeProgramViewModel
    {
        private int _numberOfPositions;
        private bool _isStopMecanique;
        private bool _isRotationClockwise;

        private double _offsetPosition1;
        private double _stroke;
        private double _screwStep;
        private double _mechanicalRatioNumerator;
        private double _mechanicalRatioDenominator;
        private double _efficiency;
        private double _maxLinearSpeed;
        private double _maxForce;
        /// <summary>
        /// Cached results of the I5/I6 getters; each getter recomputes its field from _stroke, so
        /// these only hold the last value computed or set.
        /// </summary>
        private double _i5Position1V;
        private double _i5Position001V;
        private double _i6Position1V;
        private double _i6Position001V;
        /// <summary>
        /// Gray marks a value within its limit and Red one over it; the button flag compares them
        /// against the shared Brushes.Gray instance by reference.
        /// </summary>
        private Brush _speedBackgroundColor;
        private Brush _torqueBackgroundColor;

        /// <summary>
        /// Assigns backing fields directly rather than through the setters, so no change
        /// notifications are raised and UpdateExpertProgramParameters is not called while the
        /// object is built.
        /// </summary>
        public WormGearProportionalViewModel(MotionController motionController)
            : base(motionController)
        {
            _projName = "P201";
            _numberOfPositions = 30;
            _isStopMecanique = true;
            _isRotationClockwise = true;

            _offsetPosition1 = 10;
            _stroke = 300;
            _screwStep = 2;
            _mechanicalRatioNumerator = 2;
            _mechanicalRatioDenominator = 1;
            _efficiency = 100;
            _maxLinearSpeed = 10;
            _maxForce = 1000;

            // Same formulas as the I5/I6 getters; with the default stroke of 300, 0.984375 * 300 /
            // 10 gives 29.53125 and 0.015625 * 300 / 10 gives 0.46875 before rounding to three
            // places.
            _i5Position1V = Math.Round(0.984375d * _stroke / 10d, 3);
            _i5Position001V = Math.Round(0.984375d * _stroke / 1000d, 3);
            _i6Position1V = Math.Round(0.015625d * _stroke / 10d, 3);
            _i6Position001V = Math.Round(0.015625d * _stroke / 1000d, 3);

            // Gray matches the default settings, which give SpeedMax 600 and TorqueMax 318, both
            // under their thresholds.
            _speedBackgroundColor = Brushes.Gray;
            _torqueBackgroundColor = Brushes.Gray;
        }

        public ICollectionView WormGearPositions
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the project name
        /// </summary>
        public string ProjectName
        {
            get
            {
                return _projName;
            }

            set
            {
                // Does not call UpdateExpertProgramParameters; the name is not among the values
                // that method reads.
                _projName = value;
                this.OnPropertyChanged(() => this.ProjectName);
            }
        }

        /// <summary>
        /// Gets or sets the number of position for the program
        /// </summary>
        public int NumberOfPositions
        {
            get
            {
                return _numberOfPositions;
            }

            set
            {
                _numberOfPositions = value;
                this.OnPropertyChanged(() => this.NumberOfPositions);

                this.UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Chooses the homing mode that UpdateExpertProgramParameters selects: the second homing
        /// flag when true, the fourth when false.
        /// </summary>
        public bool IsStopMecanique
        {
            get
            {
                return _isStopMecanique;
            }

            set
            {
                _isStopMecanique = value;
                this.OnPropertyChanged(() => this.IsStopMecanique);

                this.UpdateExpertProgramParameters();
            }
        }
        /// <summary>
        /// Sets the sign of HomingOffset1 and, inverted, HomingDirectionRotation in the expert
        /// program.
        /// </summary>
        public bool IsRotationClockwise
        {
            get
            {
                return _isRotationClockwise;
            }

            set
            {
                _isRotationClockwise = value;
                this.OnPropertyChanged(() => this.IsRotationClockwise);

                this.UpdateExpertProgramParameters();
            }
        }
        public double OffsetPosition1
        {
            get
            {
                return _offsetPosition1;
            }

            set
            {
                _offsetPosition1 = value;
                this.OnPropertyChanged(() => this.OffsetPosition1);
                this.UpdateExpertProgramParameters();
            }
        }
        public double Stroke
        {
            get
            {
                return _stroke;
            }

            set
            {
                _stroke = value;
                this.OnPropertyChanged(() => this.Stroke);
                // The four I5/I6 values are derived from the stroke, so bound views must re-read
                // them.
                this.OnPropertyChanged(() => this.I5Position1V);
                this.OnPropertyChanged(() => this.I5Position001V);
                this.OnPropertyChanged(() => this.I6Position1V);
                this.OnPropertyChanged(() => this.I6Position001V);
                this.UpdateExpertProgramParameters();
            }
        }
        public double ScrewStep
        {
            get
            {
                return _screwStep;
            }

            set
            {
                _screwStep = value;
                this.OnPropertyChanged(() => this.ScrewStep);
                // The button flag is notified after SpeedMax and TorqueMax because it only reads
                // the brushes those getters set; it does not recompute them.
                this.OnPropertyChanged(() => this.SpeedMax);
                this.OnPropertyChanged(() => this.TorqueMax);
                this.OnPropertyChanged(() => this.AreLoadProgramAndExpertModeButtonsEnabled);

                this.UpdateExpertProgramParameters();
            }
        }

        public double MechanicalRatioNumerator
        {
            get
            {
                return _mechanicalRatioNumerator;
            }

            set
            {
                _mechanicalRatioNumerator = value;
                this.OnPropertyChanged(() => this.MechanicalRatioNumerator);
                this.OnPropertyChanged(() => this.SpeedMax);
                this.OnPropertyChanged(() => this.TorqueMax);
                this.OnPropertyChanged(() => this.AreLoadProgramAndExpertModeButtonsEnabled);

                this.UpdateExpertProgramParameters();
            }
        }

        public double MechanicalRatioDenominator
        {
            get
            {
                return _mechanicalRatioDenominator;
            }

            set
            {
                _mechanicalRatioDenominator = value;
                this.OnPropertyChanged(() => this.MechanicalRatioDenominator);
                this.OnPropertyChanged(() => this.SpeedMax);
                this.OnPropertyChanged(() => this.TorqueMax);
                this.OnPropertyChanged(() => this.AreLoadProgramAndExpertModeButtonsEnabled);

                this.UpdateExpertProgramParameters();
            }
        }
        public double Efficiency
        {
            get
            {
                return _efficiency;
            }

            set
            {
                _efficiency = value;
                this.OnPropertyChanged(() => this.Efficiency);
                // Efficiency enters only TorqueMax, so SpeedMax is not notified here.
                this.OnPropertyChanged(() => this.TorqueMax);
                this.OnPropertyChanged(() => this.AreLoadProgramAndExpertModeButtonsEnabled);

                this.UpdateExpertProgramParameters();
            }
        }
        public double MaxLinearSpeed
        {
            get
            {
                return _maxLinearSpeed;
            }

            set
            {
                _maxLinearSpeed = value;
                this.OnPropertyChanged(() => this.MaxLinearSpeed);
                // Linear speed enters only SpeedMax, so TorqueMax is not notified here.
                this.OnPropertyChanged(() => this.SpeedMax);
                this.OnPropertyChanged(() => this.AreLoadProgramAndExpertModeButtonsEnabled);

                this.UpdateExpertProgramParameters();
            }
        }
        public double MaxForce
        {
            get
            {
                return _maxForce;
            }

            set
            {
                _maxForce = value;
                this.OnPropertyChanged(() => this.MaxForce);
                // Force enters only TorqueMax, so SpeedMax is not notified here.
                this.OnPropertyChanged(() => this.TorqueMax);
                this.OnPropertyChanged(() => this.AreLoadProgramAndExpertModeButtonsEnabled);

                this.UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// MaxLinearSpeed * (numerator / denominator) * 60 / ScrewStep, rounded to two decimals,
        /// computed on every read. Results above 4000 turn SpeedBackgroundColor red and all others
        /// gray. Defaults: 10 * 2 * 60 / 2 = 600. A ScrewStep of 0 with positive speed gives
        /// positive infinity, which counts as over the limit.
        /// </summary>
        public double SpeedMax
        {
            get
            {
                double result = Math.Round((MaxLinearSpeed * (MechanicalRatioNumerator / MechanicalRatioDenominator) * 60) / ScrewStep, 2);
                if (result > 4000)
                {
                    SpeedBackgroundColor = Brushes.Red;
                }
                else
                {
                    SpeedBackgroundColor = Brushes.Gray;
                }

                return result;
            }
        }

        /// <summary>
        /// MaxForce * ScrewStep / (2π * ratio * Efficiency / 100), rounded to a whole number and
        /// then doubled, so a finite result is always even. Above 1000 turns TorqueBackgroundColor
        /// red. Defaults: 1000 * 2 / (2π * 2 * 1) ≈ 159.15, rounded to 159, doubled to 318.
        /// Efficiency 0 with positive force and step gives infinity.
        /// </summary>
        public double TorqueMax
        {
            get
            {
                double result = 2 * Math.Round(((1 / (2 * Math.PI))) * MaxForce * ScrewStep / ((MechanicalRatioNumerator / MechanicalRatioDenominator) * (Efficiency / 100d)), 0);
                if (result > 1000)
                {
                    TorqueBackgroundColor = Brushes.Red;
                }
                else
                {
                    TorqueBackgroundColor = Brushes.Gray;
                }

                return result;
            }
        }

        /// <summary>
        /// The getter recomputes the field from _stroke on every read, so a value passed to the
        /// setter is replaced the next time the property is read.
        /// </summary>
        public double I5Position1V
        {
            get
            {
                _i5Position1V = Math.Round(0.984375d * _stroke / 10d, 3);
                return _i5Position1V;
            }

            set
            {
                _i5Position1V = value;
                this.OnPropertyChanged(() => this.I5Position1V);
                this.UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Same pattern as I5Position1V divided by 1000 instead of 10; the default stroke gives
        /// 0.2953125, rounded to 0.295.
        /// </summary>
        public double I5Position001V
        {
            get
            {
                _i5Position001V = Math.Round(0.984375d * _stroke / 1000d, 3);
                return _i5Position001V;
            }

            set
            {
                _i5Position001V = value;
                this.OnPropertyChanged(() => this.I5Position001V);
                this.UpdateExpertProgramParameters();
            }
        }
        /// <summary>
        /// Same recomputation from _stroke, using 0.015625 instead of 0.984375.
        /// </summary>
        public double I6Position1V
        {
            get
            {
                _i6Position1V = Math.Round(0.015625d * _stroke / 10d, 3);
                return _i6Position1V;
            }

            set
            {
                _i6Position1V = value;
                this.OnPropertyChanged(() => this.I6Position1V);
                this.UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Default stroke gives 0.0046875, rounded to 0.005.
        /// </summary>
        public double I6Position001V
        {
            get
            {
                _i6Position001V = Math.Round(0.015625d * _stroke / 1000d, 3);
                return _i6Position001V;
            }

            set
            {
                _i6Position001V = value;
                this.OnPropertyChanged(() => this.I6Position001V);
            }
        }

        /// <summary>
        /// Written by the SpeedMax getter, so every read of SpeedMax raises a change notification
        /// for this property, even when the brush is unchanged.
        /// </summary>
        public Brush SpeedBackgroundColor
        {
            get 
            {
                return _speedBackgroundColor; 
            }

            set 
            { 
                _speedBackgroundColor = value; 
                OnPropertyChanged("SpeedBackgroundColor"); 
            }
        }

        /// <summary>
        /// Written by the TorqueMax getter in the same way as SpeedBackgroundColor.
        /// </summary>
        public Brush TorqueBackgroundColor
        {
            get 
            {
                return _torqueBackgroundColor;
            }
            set
            {
                _torqueBackgroundColor = value;
                OnPropertyChanged("TorqueBackgroundColor");
            }
        }

        /// <summary>
        /// True only when both brushes are the gray instance, meaning the last evaluated SpeedMax
        /// was at most 4000 and TorqueMax at most 1000.
        /// </summary>
        public bool AreLoadProgramAndExpertModeButtonsEnabled
        {
            get
            {
                return (SpeedBackgroundColor == Brushes.Gray && TorqueBackgroundColor == Brushes.Gray);
            }
        }

        /// <summary>
        /// Pushes the current settings to the related P201 expert view model. The homing flags are
        /// set before the try block, so they are applied even when a later conversion throws.
        /// </summary>
        protected override void UpdateExpertProgramParameters()
        {
            if (_relatedExpertProgramViewModel != null)
            {
                // Exactly one of the six homing flags ends up true in either branch.
                if(IsStopMecanique)
                {
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming1Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming2Checked = true;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming3Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming4Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming5Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming6Checked = false;
                }
                else
                {
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming1Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming2Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming3Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming4Checked = true;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming5Checked = false;
                    ((P201ViewModel)_relatedExpertProgramViewModel).IsHoming6Checked = false;
                }
                // Any exception is swallowed, such as Convert.ToInt32 overflowing when ScrewStep
                // or MechanicalRatioDenominator is 0; assignments before it stay and those after
                // it are skipped. Reading TorqueMax and SpeedMax here also refreshes both brushes.
                // With defaults: HomingOffset1 = 10 * 2 * 4096 / 2 = 40960, negated for
                // counter-clockwise. TotalApplicationStroke = 300 * 2 * 2048 = 1228800.
                // ContinuousTorque = 318 / 2 = 159, also copied to HomingTorque, and PeakTorque is
                // 318. HomingSpeed = 10 * 2 * 60 / 10 = 120. Profile1Speed is 600 and
                // Profile2Speed is 120.
                try
                {
                    ((P201ViewModel)_relatedExpertProgramViewModel).HomingOffset1 = Convert.ToInt32(OffsetPosition1 * (MechanicalRatioNumerator / MechanicalRatioDenominator) * 4096d / ScrewStep * (IsRotationClockwise ? 1 : -1));
                    ((P201ViewModel)_relatedExpertProgramViewModel).HomingDirectionRotation = !IsRotationClockwise;
                    ((P201ViewModel)_relatedExpertProgramViewModel).TotalApplicationStroke = Math.Round(Stroke * (MechanicalRatioNumerator / MechanicalRatioDenominator) * (4096d / ScrewStep));
                    ((P201ViewModel)_relatedExpertProgramViewModel).ContinuousTorque = (uint)(TorqueMax / 2);
                    ((P201ViewModel)_relatedExpertProgramViewModel).PeakTorque = TorqueMax;
                    ((P201ViewModel)_relatedExpertProgramViewModel).HomingSpeed = ((MaxLinearSpeed * (MechanicalRatioNumerator / MechanicalRatioDenominator)) * 60d) / (ScrewStep * 5d);
                    ((P201ViewModel)_relatedExpertProgramViewModel).HomingTorque = ((P201ViewModel)_relatedExpertProgramViewModel).ContinuousTorque;
                    ((P201ViewModel)_relatedExpertProgramViewModel).Profile1Acceleration = 1000;
                    ((P201ViewModel)_relatedExpertProgramViewModel).Profile2Acceleration = 100;
                    ((P201ViewModel)_relatedExpertProgramViewModel).Profile1Deceleration = 500;
                    ((P201ViewModel)_relatedExpertProgramViewModel).Profile2Deceleration = 500;
                    ((P201ViewModel)_relatedExpertProgramViewModel).Profile1Speed = this.SpeedMax;
                    ((P201ViewModel)_relatedExpertProgramViewModel).Profile2Speed = SpeedMax / 5;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Title comes from the localized resource texts.
        /// </summary>
        public override string GetProgramTitle()
        {
            return ResourceTexts.WormGearProportional;
        }

        /// <summary>
        /// Writes one element per setting in a fixed order. Numbers are formatted with the current
        /// culture, and LoadApplicationSettings parses them with the current culture as well.
        /// </summary>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", this.ProjectName);
            xmlWriter.WriteElementString("IsStopMecanique", this.IsStopMecanique.ToString());
            xmlWriter.WriteElementString("IsRotationClockwise", this.IsRotationClockwise.ToString());
            xmlWriter.WriteElementString("OffsetPosition1", this.OffsetPosition1.ToString());
            xmlWriter.WriteElementString("Stroke", this.Stroke.ToString());
            xmlWriter.WriteElementString("ScrewStep", this.ScrewStep.ToString());
            xmlWriter.WriteElementString("MechanicalRatioNumerator", this.MechanicalRatioNumerator.ToString());
            xmlWriter.WriteElementString("MechanicalRatioDenominator", this.MechanicalRatioDenominator.ToString());
            xmlWriter.WriteElementString("MaxLinearSpeed", this.MaxLinearSpeed.ToString());
            xmlWriter.WriteElementString("MaxForce", this.MaxForce.ToString());
            xmlWriter.WriteElementString("Efficiency", this.Efficiency.ToString());
            xmlWriter.WriteElementString("NumberOfPositions", this.NumberOfPositions.ToString());
        }

        /// <summary>
        /// Reads nodes until the reader stands on an end element; each recognized name hands the
        /// reader to GetValueForNode, which consumes that element. Unknown names are skipped, and a
        /// missing element leaves its current value. Each assignment goes through its setter, so
        /// notifications fire and the expert program is updated once per loaded value. Empty
        /// element text reaches the parsers as an empty string, which bool.Parse, double.Parse and
        /// int.Parse reject with a FormatException.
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
                else if (xmlReader.Name == "IsStopMecanique")
                {
                    this.IsStopMecanique = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "IsRotationClockwise")
                {
                    this.IsRotationClockwise = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "OffsetPosition1")
                {
                    this.OffsetPosition1 = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Stroke")
                {
                    this.Stroke = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "ScrewStep")
                {
                    this.ScrewStep = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MechanicalRatioNumerator")
                {
                    this.MechanicalRatioNumerator = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MechanicalRatioDenominator")
                {
                    this.MechanicalRatioDenominator = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxLinearSpeed")
                {
                    this.MaxLinearSpeed = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxForce")
                {
                    this.MaxForce = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "Efficiency")
                {
                    this.Efficiency = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "NumberOfPositions")
                {
                    this.NumberOfPositions = int.Parse(GetValueForNode(xmlReader));
                }
            }
        }

        /// <summary>
        /// Advances until it reaches an end element, keeping the value of the last text node
        /// passed, and returns an empty string if none is met.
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

            // Steps past the end tag, so the caller's loop condition does not stop on this
            // element's end.
            xmlReader.Read();

            return value;
        }
    }
}
