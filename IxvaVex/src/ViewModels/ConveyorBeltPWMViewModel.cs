using IxvaVex.Resources;
using MCManager.Models;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Conveyor belt driven by a PWM speed setpoint: the settings are those of the related V101 program (IN5/IN6 PWM, output type 2), which the view sets.
    /// </summary>
    public class ConveyorBeltPWMViewModel : ApplicativeProgramViewModel
    {
        public ConveyorBeltPWMViewModel(MotionController motionController) : base(motionController)
        {
            _projName = "V101";
        }

        public override string GetProgramTitle()
        {
            return ResourceTexts.ConveyorBeltPWM;
        }

        /// <summary>
        /// Nothing of this program is passed to the expert program.
        /// </summary>
        protected override void UpdateExpertProgramParameters()
        {
        }

        public override void SaveApplicationSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("ProjectName", ProjectName);
        }

        /// <summary>
        /// Expects the reader on the settings element; stops at its end tag.
        /// </summary>
        public override void LoadApplicationSettings(XmlReader xmlReader)
        {
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                xmlReader.Read();
                if (xmlReader.Name == "ProjectName")
                {
                    ProjectName = xmlReader.ReadElementContentAsString();
                }
            }
        }
    }
}
