/*
 * Builds the equipment DataSet's schema in code: its name, its namespace and one EquipmentClass
 * table with three string columns, so that a read with XmlReadMode.IgnoreSchema fills just those
 * columns.
 */
using System.Data;

namespace BelneLia.BatchPlus.DataIO
{
    /// <summary>
    /// The equipment DataSet of a project's .eqm file.
    /// </summary>
    public class BPEquipment : DataSet
    {
        public BPEquipment()
        {
            DataSetName = "BPEquipment";
            Namespace = "http://www.belnelia.com/Batch Plus/EquipmentDataSet";
            DataTable dtEquipmentClass = Tables.Add("EquipmentClass");
            dtEquipmentClass.Columns.Add("EquipmentClassID");
            dtEquipmentClass.Columns.Add("ClassName");
            dtEquipmentClass.Columns.Add("EquipmentType");
        }
    }
}
