/*
 * Loads a parameters XML file when constructed and looks up a parameter's text by drive id and
 * parameter id. Instance creates one shared object on first access, and XmlParameters can swap in
 * another document that later lookups then read. Convert and ConvertBack throw instead of
 * converting.
 */
using MCManager.ViewModels.ViewHelpers;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace IxvaVex.ViewModels.ViewHelpers
{
    class ParametersConverter : BaseConverter, System.Windows.Data.IValueConverter
    {
        private XmlDocument _xmlParameters;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static ParametersConverter instance;
        public ParametersConverter()
        {
            _xmlParameters = new XmlDocument();
            // The relative path resolves against the process's current directory, and a missing or
            // malformed file makes construction throw.
            _xmlParameters.Load("config/Parameters.xml");
        }

        public static ParametersConverter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ParametersConverter();
                }
                return instance;
            }
        }

        public XmlDocument XmlParameters
        {
            get
            {
                return _xmlParameters;
            }

            set
            {
                _xmlParameters = value;
            }
        }

        public XmlNodeList getNodes()
        {
            // The XPath is absolute, so only Drive elements directly under a root named Parameters
            // match.
            return XmlParameters.DocumentElement.SelectNodes("/Parameters/Drive");
        }

        public string getParametersById(string product_num, string id)
        {
            string result = "";
            XmlNode node = getNodes().Cast<XmlNode>()
                .Where(d => d.Attributes["id"] != null && d.Attributes["id"].Value == product_num)
                .SelectMany(d => d.SelectNodes("Parameter").Cast<XmlNode>())
                .FirstOrDefault(p => p.Attributes["id"] != null && p.Attributes["id"].Value == id);
            // The first attribute must also be the id, so <Parameter name="a" id="5"> looked up
            // with "5" still returns an empty string.
            if (node != null && node.Attributes.Item(0).Value.Equals(id))
            {
                result = node.InnerText;
            }
            return result;
        }
    }
}
