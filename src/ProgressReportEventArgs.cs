/*
 * Carries optional status text for one progress report; ImportManager_OnProgressReport shows the
 * text only when it is non-empty.
 */
using System;

namespace BelneLia.BatchPlus.Xml
{
	/// <summary>
	/// Summary description for ProgressReportEventArgs.
	/// </summary>
	public class ProgressReportEventArgs: EventArgs
	{
		public ProgressReportEventArgs()
		{
		}

		private string strProgressString;

        public string ProgressString
        {
            set { this.strProgressString = value; }
            get { return strProgressString; }
        }
	}
}
