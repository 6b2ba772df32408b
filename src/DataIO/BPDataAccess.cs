using System.Data;
using System.IO;
using System.Xml;

namespace BelneLia.BatchPlus.DataIO
{
    /// <summary>
    /// Reads and writes the Batch Plus files (.prj, .mtl, .eqm, .stp, .exs). Each file holds one
    /// DataSet written as XML.
    /// </summary>
    public class BPDataAccess
    {
        /// <summary>
        /// Returns the XML data of a step file, with its schema when blnIncludeSchema is set.
        /// </summary>
        public string GetStepXmlData(string strStepFilePath, bool blnIncludeSchema)
        {
            return GetFileXmlData(strStepFilePath, blnIncludeSchema);
        }

        /// <summary>
        /// Returns the XML data of a project file, with its schema when blnIncludeSchema is set.
        /// </summary>
        public string GetProjectXmlData(string strProjectFilePath, bool blnIncludeSchema)
        {
            return GetFileXmlData(strProjectFilePath, blnIncludeSchema);
        }

        /// <summary>
        /// Returns one document, root BatchPlusData, that holds the data of each file in order.
        /// </summary>
        public string GetBatchPlusXmlData(string[] strFilePaths, bool blnIncludeSchema)
        {
            XmlDocument xmlDocData = new XmlDocument();
            xmlDocData.AppendChild(xmlDocData.CreateElement("BatchPlusData"));
            foreach (string strFilePath in strFilePaths)
            {
                XmlDocument xmlDocFile = new XmlDocument();
                xmlDocFile.LoadXml(GetFileXmlData(strFilePath, blnIncludeSchema));
                xmlDocData.DocumentElement.AppendChild(xmlDocData.ImportNode(xmlDocFile.DocumentElement, true));
            }
            return xmlDocData.OuterXml;
        }

        /// <summary>
        /// Returns the exported step's data: the first BPStep of the given BPData document, as it
        /// is. Its nested BatchPlusVersion elements share one name, which a DataSet can't infer,
        /// so no schema is inferred for it and blnIncludeSchema adds none.
        /// </summary>
        public string ExportBPStepToXml(string strBPData, bool blnIncludeSchema)
        {
            XmlDocument xmlDocBPData = new XmlDocument();
            xmlDocBPData.LoadXml(strBPData);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocBPData.NameTable);
            nsmgr.AddNamespace("s", "http://www.belnelia.com/Batch Plus/StepDataSet");
            return xmlDocBPData.SelectSingleNode("//s:BPStep", nsmgr).OuterXml;
        }

        /// <summary>
        /// Writes the exported step's data to the exported step file.
        /// </summary>
        public void SetExportedStepAccessData(string strExportedStepData, string strExportedStepPath)
        {
            XmlDocument xmlDocStep = new XmlDocument();
            xmlDocStep.LoadXml(strExportedStepData);
            xmlDocStep.Save(strExportedStepPath);
        }

        private static string GetFileXmlData(string strFilePath, bool blnIncludeSchema)
        {
            DataSet dsFile = new DataSet();
            dsFile.ReadXml(strFilePath);
            return GetXml(dsFile, blnIncludeSchema);
        }

        private static string GetXml(DataSet dataSet, bool blnIncludeSchema)
        {
            StringWriter writer = new StringWriter();
            dataSet.WriteXml(writer, blnIncludeSchema ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
            return writer.ToString();
        }
    }
}
