using System;
using System.Windows.Forms;

namespace BelneLia.BatchPlus.Xml
{
    /// <summary>
    /// Shows the progress of an import: a label over a progress bar.
    /// </summary>
    public class ProgressDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelProgress;
        private System.Windows.Forms.ProgressBar progressBar;

        public ProgressDialog(string caption)
        {
            this.labelProgress = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelProgress.Location = new System.Drawing.Point(12, 12);
            this.labelProgress.Size = new System.Drawing.Size(360, 20);
            this.progressBar.Location = new System.Drawing.Point(12, 40);
            this.progressBar.Size = new System.Drawing.Size(360, 20);
            this.ClientSize = new System.Drawing.Size(384, 72);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = caption;
        }

        /// <summary>
        /// The text shown over the progress bar.
        /// </summary>
        public string LabelText
        {
            set { this.labelProgress.Text = value; }
        }

        /// <summary>
        /// Sets the bar's range and step, puts it back to the start and sets the caption.
        /// </summary>
        public void ResetProgressBar(int min, int max, int step, string caption)
        {
            this.progressBar.Minimum = min;
            this.progressBar.Maximum = max;
            this.progressBar.Step = step;
            this.progressBar.Value = min;
            this.Text = caption;
        }

        /// <summary>
        /// Advances the bar by one step and lets the dialog show it, as no message loop runs
        /// during an import.
        /// </summary>
        public void StepProgressBar()
        {
            this.progressBar.PerformStep();
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
