// Stand-in for another vendor's COM converter of binary operation objects (ICSBDKExport), which
// can't be had. It does not convert binary objects: a source file that is already XML is handed
// back as it is, and anything else fails as the COM object would, with a COMException.
using System.Runtime.InteropServices;
using System.Xml;

namespace ICSBDKExport
{
    /// <summary>
    /// Converts a source file with binary operation objects to XML.
    /// </summary>
    public class AXPConverterICS
    {
        /// <summary>
        /// Returns the text of the XML file at the given path.
        /// </summary>
        public string ConvertAXP(ref string sourceFilePath)
        {
            XmlDocument xmlDocSource = new XmlDocument();
            try
            {
                xmlDocSource.Load(sourceFilePath);
            }
            catch (XmlException ex)
            {
                throw new COMException(ex.Message, ex);
            }
            return xmlDocSource.OuterXml;
        }
    }
}
