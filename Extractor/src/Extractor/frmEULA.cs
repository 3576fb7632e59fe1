/*
 * Init must be called after construction: it sets the captions from the map's strings, with
 * built-in defaults, and loads the license text from the given stream. The caller shows the form
 * as a dialog and reads which button closed it.
 */
using System.IO;
using System.Windows.Forms;

namespace Extractor
{
    /// <summary>Shows the EULA text; Accept answers DialogResult.Yes and Decline DialogResult.No.</summary>
    public class frmEULA : Form
    {
        private TextBox txtEULA;
        private Button cmdAccept;
        private Button cmdDecline;

        public frmEULA()
        {
            InitializeComponent();
        }

        public void Init(install install, Stream stream)
        {
            Text = install.GetString("eulatitle", "License Agreement");
            cmdAccept.Text = install.GetString("accept", "I &Accept");
            cmdDecline.Text = install.GetString("decline", "I &Decline");
            // A multiline TextBox breaks lines only at \r\n, so endings are normalized, and the
            // two Replace steps keep existing \r\n from doubling. Disposing the reader also closes
            // the caller's stream.
            using (StreamReader reader = new StreamReader(stream))
                txtEULA.Text = reader.ReadToEnd().Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        private void InitializeComponent()
        {
            this.txtEULA = new TextBox();
            this.cmdAccept = new Button();
            this.cmdDecline = new Button();
            this.SuspendLayout();
            this.txtEULA.Multiline = true;
            this.txtEULA.ReadOnly = true;
            this.txtEULA.ScrollBars = ScrollBars.Vertical;
            this.txtEULA.Location = new System.Drawing.Point(10, 10);
            this.txtEULA.Size = new System.Drawing.Size(460, 300);
            this.txtEULA.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cmdAccept.DialogResult = DialogResult.Yes;
            this.cmdAccept.Location = new System.Drawing.Point(290, 320);
            this.cmdAccept.Size = new System.Drawing.Size(85, 25);
            this.cmdAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdDecline.DialogResult = DialogResult.No;
            this.cmdDecline.Location = new System.Drawing.Point(385, 320);
            this.cmdDecline.Size = new System.Drawing.Size(85, 25);
            this.cmdDecline.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ClientSize = new System.Drawing.Size(480, 355);
            this.Controls.Add(this.txtEULA);
            this.Controls.Add(this.cmdAccept);
            this.Controls.Add(this.cmdDecline);
            this.AcceptButton = this.cmdAccept;
            this.CancelButton = this.cmdDecline;
            this.ActiveControl = this.cmdAccept;
            this.Name = "frmEULA";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
