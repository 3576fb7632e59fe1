/*
 * Dialog for one package's parameters: Init sets captions from the map's strings and binds the
 * control to the event's list. OK and Cancel close it with the matching DialogResult, which the
 * host turns into the event's Cancel flag.
 */
using System.Windows.Forms;

namespace Extractor
{
    /// <summary>Edits a package's parameters in a ParameterListCtrl, with OK and Cancel.</summary>
    public class frmParameters : Form
    {
        private Label lblPrompt;
        private ParameterListCtrl ctlParameters;
        private Button cmdOK;
        private Button cmdCancel;

        public frmParameters()
        {
            InitializeComponent();
        }

        public void Init(install install, install.CollectParametersEventArgs args)
        {
            Text = install.GetString("parameterstitle", "Parameters");
            lblPrompt.Text = install.GetString("parametersprompt", "Please supply the settings below (* is required).");
            cmdOK.Text = install.GetString("ok", "OK");
            cmdCancel.Text = install.GetString("cancel", "Cancel");
            // args.Parameters is the package's own list, not a copy, so the control works on the
            // same objects whose Value SetXmlValue later substitutes.
            ctlParameters.DataSource = args.Parameters;
            ctlParameters.SelectFirstField();
        }

        private void InitializeComponent()
        {
            this.lblPrompt = new Label();
            this.ctlParameters = new ParameterListCtrl();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            this.lblPrompt.Location = new System.Drawing.Point(10, 10);
            this.lblPrompt.Size = new System.Drawing.Size(540, 20);
            this.ctlParameters.Location = new System.Drawing.Point(10, 35);
            this.ctlParameters.Size = new System.Drawing.Size(540, 200);
            this.ctlParameters.AutoScroll = true;
            this.ctlParameters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Location = new System.Drawing.Point(380, 245);
            this.cmdOK.Size = new System.Drawing.Size(80, 25);
            this.cmdOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(470, 245);
            this.cmdCancel.Size = new System.Drawing.Size(80, 25);
            this.cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ClientSize = new System.Drawing.Size(560, 280);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.ctlParameters);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.Name = "frmParameters";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
