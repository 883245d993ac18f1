using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace MCManager.Models
{
    /// <summary>
    /// The drive's configuration file: a Drive element with the value of every object that can be
    /// read and written. The element is added at the end of the file, so a plug-in may write its
    /// own section first (IxvaVex writes its Program element, and hands the toolbar the rest of the
    /// file to load).
    /// </summary>
    public partial class MotionController
    {
        private const String CONFIG_DRIVE = "Drive";
        private const String CONFIG_OBJECT = "Object";

        /// <summary>
        /// Adds the drive's settings, edits included, at the end of the file (a new file when there
        /// is none).
        /// </summary>
        public void SaveConfigurationFile(String sFileName)
        {
            foreach (Category category in CategoryHelper.PageCategories)
            {
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(category, this);
            }
            XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment, Indent = true };
            using (StreamWriter streamWriter = new StreamWriter(sFileName, true))
            using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, settings))
            {
                xmlWriter.WriteStartElement(CONFIG_DRIVE);
                xmlWriter.WriteAttributeString("Name", Name);
                foreach (MCObject obj in RegisterList.SelectMany(o => new[] { o }.Concat(o.SubObjects))
                                                     .Where(o => o.AccessType == AccessTypeValue.ReadWrite && !String.IsNullOrEmpty(o.Value)))
                {
                    xmlWriter.WriteStartElement(CONFIG_OBJECT);
                    xmlWriter.WriteAttributeString("Index", obj.Index);
                    xmlWriter.WriteAttributeString("SubIndex", obj.SubIndex);
                    xmlWriter.WriteAttributeString("Value", obj.Value);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Takes the values of the file's objects as the drive's edited values, to be written to
        /// the drive; a drive opened from a file holds them as its own values.
        /// </summary>
        public void LoadConfigurationFile(String sFileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlReader xmlReader = XmlReader.Create(sFileName, settings))
            {
                while (xmlReader.ReadToFollowing(CONFIG_OBJECT))
                {
                    MCObject obj = getObjectByIndex(xmlReader.GetAttribute("Index"), xmlReader.GetAttribute("SubIndex"));
                    if (obj != null && obj.AccessType == AccessTypeValue.ReadWrite)
                    {
                        obj.Value = xmlReader.GetAttribute("Value");
                        if (NavInfo.type != MotionControllerType.Online)
                        {
                            obj.SyncValue = obj.Value;
                        }
                    }
                }
            }
            foreach (Category category in CategoryHelper.PageCategories)
            {
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(category, this);
            }
        }
    }
}
