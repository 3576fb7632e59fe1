/*
 * Progress window for a staged job: InitStage sets the bar's range and resets it, AdvanceStep
 * moves it by one or to a given value, and each call also shows a step message. The form has no
 * control box; the code closes it through ShutDown.
 */
using System.Windows.Forms;

namespace Extractor
{
    /// <summary>A small window with a stage message and a step progress bar.</summary>
    public class frmPleaseWait : Form, IProgressIndicator
    {
        private Label lblMessage;
        private ProgressBar progBar;

        public frmPleaseWait(install install)
        {
            InitializeComponent();
            Text = install.GetString("pleasewait", "Please wait...");
        }

        public void InitStage(int iMaxSteps, string sInitialStepMessage)
        {
            progBar.Maximum = iMaxSteps;
            progBar.Value = 0;
            UpdateMessage(sInitialStepMessage);
        }

        public void AdvanceStep(string sNewStepMessage)
        {
            AdvanceStep(sNewStepMessage, progBar.Value + 1);
        }

        public void AdvanceStep(string sNewStepMessage, int iStepProgressVal)
        {
            // The value is capped at Maximum, so extra steps leave the bar full instead of making
            // the ProgressBar throw; with 3 steps, a fourth AdvanceStep sets 3.
            progBar.Value = System.Math.Min(iStepProgressVal, progBar.Maximum);
            UpdateMessage(sNewStepMessage);
        }

        /// <summary>Shows the message; a call from another thread is handed to the form's thread.</summary>
        public void UpdateMessage(string sMessage)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the update and returns at once, so the calling thread does
                // not wait for the UI thread.
                BeginInvoke(new System.Action<string>(UpdateMessage), sMessage);
                return;
            }
            lblMessage.Text = sMessage;
            // DoEvents lets the label repaint even while the UI thread is kept busy between steps.
            Application.DoEvents();
        }

        public void ShutDown()
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.progBar = new ProgressBar();
            this.SuspendLayout();
            this.lblMessage.Location = new System.Drawing.Point(10, 10);
            this.lblMessage.Size = new System.Drawing.Size(360, 30);
            this.progBar.Location = new System.Drawing.Point(10, 45);
            this.progBar.Size = new System.Drawing.Size(360, 20);
            this.ClientSize = new System.Drawing.Size(380, 75);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.progBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.Name = "frmPleaseWait";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
