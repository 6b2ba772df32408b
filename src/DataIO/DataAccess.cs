using System.Data;

namespace BelneLia.BatchPlus.DataIO
{
    /// <summary>
    /// Reads chosen tables of a Batch Plus file into a DataSet that defines them.
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// Reads the file into dataSet, which defines the tables wanted, and returns the XML data
        /// of the named tables.
        /// </summary>
        public string GetXmlDataFromTables(string strFilePath, string[] strTableNames, DataSet dataSet)
        {
            dataSet.ReadXml(strFilePath, XmlReadMode.IgnoreSchema);
            DataSet dsTables = new DataSet(dataSet.DataSetName);
            dsTables.Namespace = dataSet.Namespace;
            foreach (string strTableName in strTableNames)
            {
                dsTables.Tables.Add(dataSet.Tables[strTableName].Copy());
            }
            return dsTables.GetXml();
        }
    }
}
