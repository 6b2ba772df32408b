/*
 * Carries an insert request both ways: the import manager sets ProcedureNode, and an InsertReact
 * handler writes back the chosen unit procedure name, ID and operation position for the sender to
 * read.
 */
using System;
using System.Xml;

namespace BelneLia.BatchPlus.Xml
{
	/// <summary>
	/// Summary description for InsertReactEventArgs.
	/// </summary>
	public class InsertReactEventArgs: EventArgs
	{
        /// <summary>
        /// The name and ID start empty and the position starts at 0, which is what the sender sees
        /// when the handler leaves them unset.
        /// </summary>
        private string strParentUPName = string.Empty;
        private string strParentUPID = string.Empty;
        private int nOperationPosition;
        private System.Xml.XmlNode procedureNode;
        public InsertReactEventArgs()
        {
        }
        public int OperationPosition
        {
            set{nOperationPosition = value;}
            get{return nOperationPosition;}
        }
		public string ParentUPName
		{
			set{strParentUPName = value;}
			get{return strParentUPName;}
		}
        public string ParentUPID
        {
            set
            {
                strParentUPID = value;
            }
            get
            {
                return strParentUPID;
            }
        }
        public System.Xml.XmlNode ProcedureNode
        {
            set { this.procedureNode = value; }
            get{ return procedureNode;}
        }
	}
}
