using System.Xml;
using BelneLia.BatchPlus.Xml;

namespace BelneLia.BatchPlus.Common
{
    /// <summary>
    /// Extension object (urn:TransformHelper) that maps the names of a source to Batch Plus
    /// names. The mapping file holds Operation elements with Source and Target attributes.
    /// </summary>
    public class TransformHelper
    {
        private XmlDocument m_xmlDocMapping = new XmlDocument();

        /// <summary>
        /// Loads the mapping file. An empty path means no mapping; a relative one resolves as
        /// BPXslTransform resolves style sheets.
        /// </summary>
        public TransformHelper(string mappingFilePath)
        {
            if (!string.IsNullOrEmpty(mappingFilePath))
                m_xmlDocMapping.Load(BPXslTransform.ResolveXslFilePath(mappingFilePath));
        }

        /// <summary>
        /// Returns the Batch Plus operation name that the mapping gives for a source operation
        /// title, or the title itself when the mapping has none.
        /// </summary>
        public string MapOperationName(string strSourceTitle)
        {
            foreach (XmlElement xmlElemOperation in m_xmlDocMapping.SelectNodes("//Operation"))
            {
                if (xmlElemOperation.GetAttribute("Source") == strSourceTitle)
                    return xmlElemOperation.GetAttribute("Target");
            }
            return strSourceTitle;
        }
    }
}
