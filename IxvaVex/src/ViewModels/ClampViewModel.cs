using IxvaVex.Resources;
using MCLIB_NET;
using MCManager.Models;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Clamp application built on the C101 expert program. It turns a maximum force and a
    /// clamp/motor ratio into a torque setpoint, then copies that setpoint into the expert program
    /// as its input 6 maximum.
    /// </summary>
    public class ClampViewModel : ApplicativeProgramViewModel
    {
        double _maxForce = 1;
        double _ratioClampMotor = 1;
        bool _isDirectionChanged = false;
        Brush _torqueBackgroundColor = Brushes.Gray;

        #region Constructor
        public ClampViewModel(MotionController motionController) : base(motionController)
        {
            // This is the same default project name as C101ViewModel, whose LoadProgram is the one
            // that writes to the drive.
            _projName = "C101";
        }

        #endregion

        #region Properties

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
        /// MaxForce
        /// </summary>
        public double MaxForce
        {
            get { return _maxForce; }
            set
            {
                _maxForce = value;
                OnPropertyChanged(() => MaxForce);
                // The button flag is notified after TorqueSetpoint because it reads
                // TorqueBackgroundColor, and that colour only changes when the TorqueSetpoint
                // getter runs.
                OnPropertyChanged(() => TorqueSetpoint);
                OnPropertyChanged(() => AreLoadProgramAndExpertModeButtonsEnabled);
                UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// RatioClampMotor
        /// </summary>
        public double RatioClampMotor
        {
            get { return _ratioClampMotor; }
            set
            {
                _ratioClampMotor = value;
                OnPropertyChanged(() => RatioClampMotor);
                OnPropertyChanged(() => TorqueSetpoint);
                OnPropertyChanged(() => AreLoadProgramAndExpertModeButtonsEnabled);
                UpdateExpertProgramParameters();
            }
        }

        /// <summary>
        /// Torque setpoint. This value is not enterable and is calculated with the next formula:
        /// Torque setpoint = Maximum Force / Ratio Clamp / Motor * 1000
        /// </summary>
        public double TorqueSetpoint
        {
            get
            {
                // With MaxForce 2 and ratio 1 the result is 2000, which stays gray. MaxForce 3
                // gives 3000, which turns red. A ratio of 0 gives infinity, which turns red, or
                // NaN when MaxForce is also 0; NaN fails the comparison and stays gray.
                double torqueSetPoint = MaxForce / RatioClampMotor * 1000;
                //Color to indicate if the value is above the maximum allowed value
                if (torqueSetPoint > 2000)
                {
                    // Reading this property sets TorqueBackgroundColor and raises its
                    // notification. Every read, from a binding or from
                    // UpdateExpertProgramParameters, refreshes the colour.
                    TorqueBackgroundColor = Brushes.Red;
                    return torqueSetPoint;
                }
                TorqueBackgroundColor = Brushes.Gray;
                return torqueSetPoint;
            }
        }

        /// <summary>
        /// Background color used by the Torque Setpoint textbox
        /// </summary>
        public Brush TorqueBackgroundColor
        {
            get { return _torqueBackgroundColor; }
            set
            {
                _torqueBackgroundColor = value;
                OnPropertyChanged(() => TorqueBackgroundColor);
            }
        }

        /// <summary>
        /// IsDirectionChanged
        /// </summary>
        public bool IsDirectionChanged
        {
            get { return _isDirectionChanged; }
            set
            {
                _isDirectionChanged = value;
                OnPropertyChanged(() => IsDirectionChanged);
            }
        }

        /// <summary>
        /// Required to know if Load program & Expert mode buttons should be enabled or disabled.
        /// If Torque setpoint greater than allowed => Buttons disabled
        /// Else => Buttons enabled
        /// </summary>
        public bool AreLoadProgramAndExpertModeButtonsEnabled
        {
            get
            {
                // This compares references against Brushes.Gray. This class only assigns
                // Brushes.Gray or Brushes.Red, and the field starts gray, so the buttons start
                // enabled.
                if (TorqueBackgroundColor == Brushes.Gray)
                    return true;
                return false;
            }
        }

        #endregion

        #region Functions

        public override string GetProgramTitle()
        {
            return ResourceTexts.Clamp;
        }

        /// <summary>
        /// When clicking on "Load program" simply launch the "Load program" function of C101 to apply changes on drive.
        /// </summary>
        public override void LoadProgram()
        {
            ((C101ViewModel)_relatedExpertProgramViewModel).LoadProgram();
        }

        /// <summary>
        /// When the changes are made, have to update the Expert mode program too
        /// </summary>
        protected override void UpdateExpertProgramParameters()
        {
            //Torque limitation based of the value calculated from settings provided by the user.
            if (_relatedExpertProgramViewModel != null)
                ((C101ViewModel)_relatedExpertProgramViewModel).Input6MaxValue = TorqueSetpoint;
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            // Element names must match the strings tested in LoadApplicationSettings. Numbers are
            // written with ToString and read with double.Parse, both in the current culture, so a
            // file reads back only under the same number format.
            xmlWriter.WriteElementString("ProjectName", ProjectName);
            xmlWriter.WriteElementString("IsDirectionChanged", IsDirectionChanged.ToString());
            xmlWriter.WriteElementString("MaxForce", MaxForce.ToString());
            xmlWriter.WriteElementString("RatioClampMotor", RatioClampMotor.ToString());
        }
        
        /// <summary>
        /// Load
        /// </summary>
        /// <param name="xmlReader"></param>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            // Expects the reader positioned just inside the parent element. Each GetValueForNode
            // call moves past the child's end tag, so the first end tag this loop stops on is the
            // parent's.
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    ProjectName = GetValueForNode(xmlReader);
                }
                else if (xmlReader.Name == "IsDirectionChanged")
                {
                    // bool.Parse accepts the "True"/"False" that bool.ToString writes. Any other
                    // text throws FormatException.
                    IsDirectionChanged = bool.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "MaxForce")
                {
                    // Going through the setter recomputes the setpoint and pushes it into the
                    // expert program, once after MaxForce and again after RatioClampMotor.
                    MaxForce = double.Parse(GetValueForNode(xmlReader));
                }
                else if (xmlReader.Name == "RatioClampMotor")
                {
                    RatioClampMotor = double.Parse(GetValueForNode(xmlReader));
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Get the value for a given xml node
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <returns></returns>
        private string GetValueForNode(XmlReader xmlReader)
        {
            string value = string.Empty;

            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                //Only if Node Type is Text
                if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    value = xmlReader.Value;
                }
            }
            // Without this Read the reader would stay on the child's end tag, and the caller's
            // loop would stop after the first setting.
            xmlReader.Read();//IMPORTANT otherwise Start Elem to be always included in the condition
            return value;
        }
        #endregion
    }
}
