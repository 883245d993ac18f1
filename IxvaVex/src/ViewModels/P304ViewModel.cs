using MCManager.Models;
using System.Xml;

namespace IxvaVex.ViewModels
{
    /// <summary>
    /// Expert program P304 (offered with the hardware mode only): the code holds no settings and
    /// no program registers for it, so loading it only stops the running program.
    /// </summary>
    public class P304ViewModel : ProgramViewModel
    {
        public P304ViewModel(MotionController motionController) : base(motionController)
        {
            _projName = "P304";
        }

        public override string GetProgramTitle()
        {
            return "P304";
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
