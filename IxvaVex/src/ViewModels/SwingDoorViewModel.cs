using MCManager.Models;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Swing door: the code holds no settings and no related expert program for it.
    /// </summary>
    public class SwingDoorViewModel : ApplicativeProgramViewModel
    {
        public SwingDoorViewModel(MotionController motionController) : base(motionController)
        {
            _projName = "Swing door";
        }

        public override string GetProgramTitle()
        {
            return "Swing door";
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
