/*
 * Builds, all in code, a fixed-size dialog that offers the configured source file types in a
 * drop-down list beside a path box with a browse button. After the dialog closes, the caller reads
 * SelectedFileType and SelectFilePath. When the dialog is shown with ShowDialog, OK and Cancel
 * close it through their DialogResult values, and Enter and Escape press them. The path goes out
 * exactly as it was typed or browsed to, without any check.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace BelneLia.BatchPlus.Xml
{
    /// <summary>
    /// Asks for the type of an XML source, among the configured file types, and its file.
    /// </summary>
    public class SourceFileDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ComboBox comboBoxFileType;
        private System.Windows.Forms.TextBox textBoxFilePath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        /// <summary>
        /// Lists the Name of each FileType node; the first is selected.
        /// </summary>
        public SourceFileDialog(XmlNodeList fileTypeNodes)
        {
            this.comboBoxFileType = new System.Windows.Forms.ComboBox();
            this.textBoxFilePath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            // DropDownList allows no typed text, so SelectedFileType can only be one of the listed
            // names, or empty when none is selected.
            this.comboBoxFileType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFileType.Location = new System.Drawing.Point(12, 12);
            this.comboBoxFileType.Size = new System.Drawing.Size(360, 21);
            // Each node is cast to XmlElement, so the list must hold only elements; any other node
            // type throws InvalidCastException.
            foreach (XmlElement xmlElemFileType in fileTypeNodes)
            {
                // A FileType without a Name attribute adds an empty string, as GetAttribute
                // returns empty for a missing attribute.
                this.comboBoxFileType.Items.Add(xmlElemFileType.GetAttribute("Name"));
            }
            // Setting SelectedIndex on an empty list would throw, so with no types nothing is
            // selected.
            if (this.comboBoxFileType.Items.Count > 0)
                this.comboBoxFileType.SelectedIndex = 0;
            this.textBoxFilePath.Location = new System.Drawing.Point(12, 44);
            this.textBoxFilePath.Size = new System.Drawing.Size(279, 20);
            this.buttonBrowse.Location = new System.Drawing.Point(297, 42);
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(216, 80);
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(297, 80);
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 115);
            this.Controls.Add(this.comboBoxFileType);
            this.Controls.Add(this.textBoxFilePath);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select XML Source";
        }

        /// <summary>
        /// The chosen file type's name.
        /// </summary>
        public string SelectedFileType
        {
            get { return this.comboBoxFileType.Text; }
        }

        /// <summary>
        /// The path that the user typed or browsed to.
        /// </summary>
        public string SelectFilePath
        {
            get { return this.textBoxFilePath.Text; }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // A new OpenFileDialog is made for each click and disposed afterwards; the path box
            // changes only when the user confirms a file, so Cancel keeps whatever was typed.
            OpenFileDialog odlgSource = new OpenFileDialog();
            // The filter lists XML files first, so they are the default choice, with all files as
            // the second choice.
            odlgSource.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
            if (odlgSource.ShowDialog() == DialogResult.OK)
                this.textBoxFilePath.Text = odlgSource.FileName;
            odlgSource.Dispose();
        }
    }
}
