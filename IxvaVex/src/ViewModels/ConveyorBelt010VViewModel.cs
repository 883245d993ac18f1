using IxvaVex.Resources;
using MCManager.Models;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Conveyor belt driven by a 0-10 V speed setpoint: the settings are those of the related V101 program (output type 2), which the view sets.
    /// </summary>
    public class ConveyorBelt010VViewModel : ApplicativeProgramViewModel
    {
        public ConveyorBelt010VViewModel(MotionController motionController) : base(motionController)
        {
            _projName = "V101";
        }

        public override string GetProgramTitle()
        {
            return ResourceTexts.ConveyorBelt010V;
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
