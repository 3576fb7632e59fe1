/*
 * Builds a two-column editing grid from a list of parameter objects, giving each visible parameter
 * a label and an editor control chosen by its type. Assigning DataSource rebuilds the grid.
 * Leaving any editor writes every editor's value back into those same parameter objects,
 * formatting dates and times with en-US rules and re-encrypting encrypted passwords. Each editor's
 * Name holds the parameter name and its Tag holds the parameter type, and SyncToObject uses these
 * to map controls back to parameters. A nested panel pairs a text box with a button that opens a
 * file or folder dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Extractor
{
    public class ParameterListCtrl : UserControl
    {
        /// <summary>
        /// The caller's list is kept by reference, so SyncToObject's writes to each parameter's
        /// Value are seen by whoever supplied the list.
        /// </summary>
        private List<parameter> _Parameters = null;

        /// <summary>
        /// One fixed culture both parses incoming date and time strings and formats them back, so
        /// the stored text does not depend on the machine's regional settings.
        /// </summary>
        CultureInfo enUSCulture = new CultureInfo("en-US");

        private System.ComponentModel.IContainer components = null;

        public ParameterListCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only: setting it discards and recreates every editor. A null list makes the
        /// foreach in SyncFromObject throw.
        /// </summary>
        public List<parameter> DataSource
        {
            set { 
                _Parameters = value;
                SyncFromObject();
            }
        }

        /// <summary>
        /// Labels cannot take focus, so starting the tab search from the first label lands on the
        /// editor after it. With no visible parameters there is no label and nothing is selected.
        /// </summary>
        public void SelectFirstField()
        {
            foreach (Control c in this.tableLayoutPanel1.Controls)
            {
                if (c is Label)
                {
                    SelectNextControl(c, true, true, true, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Wired to every editor's Leave event, and it re-reads all editors, not only the one just
        /// left.
        /// </summary>
        void ctrl_SyncBack(object sender, EventArgs e)
        {
            SyncToObject();
        }

        private void SyncFromObject()
        {
            // Iterating backwards keeps indices valid if disposing removes a control from the
            // collection; Clear then empties whatever remains.
            for (int c = tableLayoutPanel1.Controls.Count - 1; c >= 0; c--)
                tableLayoutPanel1.Controls[c].Dispose();
            tableLayoutPanel1.Controls.Clear();

            // i is both the table row and the base for TabIndex, and it grows only for visible
            // parameters, so hidden ones leave no empty rows.
            int i=0;
            foreach (parameter p in _Parameters)
            {
                // Hidden parameters get no editor, so SyncToObject never changes their Value.
                if (p.type == parameter.enmParameterType.hidden)
                    continue;

                Label l = new Label();
                l.Anchor = AnchorStyles.Left;
                l.AutoSize = true;
                l.Location = new System.Drawing.Point(3, 6);
                l.Size = new System.Drawing.Size(35, 13);
                l.Name = "lbl" + p.name;
                l.TabIndex = i;
                l.Text = p.Description;

                Control ctrl;
                switch (p.type)
                {
                    // The stored value is encrypted. It is shown decrypted here, and SyncToObject
                    // encrypts it again on write-back.
                    case parameter.enmParameterType.passwordenc:
                        ctrl = new TextBox();
                        ((TextBox)ctrl).PasswordChar = '*';
                        ((TextBox)ctrl).Text = install.ParameterEncryptor.Decrypt(p.Value);
                        break;
                    case parameter.enmParameterType.password:
                        ctrl = new TextBox();
                        ((TextBox)ctrl).PasswordChar = '*';
                        ((TextBox)ctrl).Text = p.Value;
                        break;
                    // DateTime.Parse throws on a value that does not parse under en-US rules,
                    // which aborts the rebuild part-way.
                    case parameter.enmParameterType.date:
                        ctrl = new DateTimePicker();
                        ((DateTimePicker)ctrl).Format = DateTimePickerFormat.Short;
                        ((DateTimePicker)ctrl).Value = DateTime.Parse(p.Value, enUSCulture);
                        break;
                    case parameter.enmParameterType.time:
                        ctrl = new DateTimePicker();
                        ((DateTimePicker)ctrl).Format = DateTimePickerFormat.Time;
                        ((DateTimePicker)ctrl).ShowCheckBox = false;
                        ((DateTimePicker)ctrl).ShowUpDown = true;
                        ((DateTimePicker)ctrl).Value = DateTime.Parse(p.Value, enUSCulture);
                        break;
                    case parameter.enmParameterType.datetime:
                        ctrl = new DateTimePicker();
                        ((DateTimePicker)ctrl).Format = DateTimePickerFormat.Short;
                        ((DateTimePicker)ctrl).ShowCheckBox = false;
                        ((DateTimePicker)ctrl).Value = DateTime.Parse(p.Value, enUSCulture);
                        break;
                    // The combo keeps the default editable style, so Text may hold a value that is
                    // not one of the two items.
                    case parameter.enmParameterType.truefalse:
                        ctrl = new ComboBox();
                        ((ComboBox)ctrl).Items.Add("True");
                        ((ComboBox)ctrl).Items.Add("False");
                        ((ComboBox)ctrl).Text = p.Value;
                        break;
                    case parameter.enmParameterType.check:
                        ctrl = new CheckBox();
                        // TryParse sets val to false when parsing fails, so the initial true is
                        // always overwritten: an empty or unparsable value shows unchecked.
                        bool val = true;
                        Boolean.TryParse(p.Value, out val);
                        ((CheckBox)ctrl).Checked = val;
                        break;
                    case parameter.enmParameterType.integer:
                        // Minimum and Maximum are set before Value, so the parsed int is inside
                        // the range when it is assigned.
                        ctrl = new NumericUpDown();
                        int ival = 0;
                        // If parsing fails, the value is 0. The range is widened first, so any int
                        // fits.
                        int.TryParse(p.Value, out ival);
                        ((NumericUpDown)ctrl).Minimum = int.MinValue;
                        ((NumericUpDown)ctrl).Maximum = int.MaxValue;
                        ((NumericUpDown)ctrl).Value = ival;
                        break;
                    case parameter.enmParameterType.list:
                        ctrl = new ComboBox();
                        // Options are comma-separated and trimmed, so "a, b ,c" gives the items a,
                        // b and c. A null options string throws here.
                        String[] options = p.options.Split(',');
                        foreach (String o in options)
                        {
                            ((ComboBox)ctrl).Items.Add(o.Trim());
                        }
                        ((ComboBox)ctrl).Text = p.Value.Trim();
                        break;
                    case parameter.enmParameterType.file:
                        // WrapperPanel overrides Text to reach its inner text box, so the generic
                        // ctrl.Text read in SyncToObject works for it.
                        ctrl = new WrapperPanel("FileBrowser");
                        ((WrapperPanel)ctrl).Text = p.Value;
                        break;
                    case parameter.enmParameterType.folder:
                        ctrl = new WrapperPanel("FolderBrowser");
                        ((WrapperPanel)ctrl).Text = p.Value;
                        break;
                    // This covers text and any type not listed above. Such values are written back
                    // only if SyncToObject's switch also handles that type.
                    default:
                        ctrl = new TextBox();
                        ((TextBox)ctrl).Text = p.Value;
                        break;
                }

                // SyncToObject switches on this Tag and uses this Name as the key back to the
                // parameter.
                ctrl.Leave += new EventHandler(ctrl_SyncBack);
                ctrl.Name = p.name;
                ctrl.Tag = p.type;
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                ctrl.Margin = new Padding(0);
                ctrl.Size = new System.Drawing.Size(350, 20);
                ctrl.TabIndex = i+1;

                // The label goes in column 0 and the editor in column 1 of the same row. The
                // post-increment moves to the next row only after both are added.
                tableLayoutPanel1.Controls.Add(l, 0, i);
                tableLayoutPanel1.Controls.Add(ctrl, 1, i++);
            }

        }

        /// <summary>
        /// Gathers each editor's value into a dictionary keyed by control name, then copies the
        /// values into parameters with matching names. Two editors with the same name make Add
        /// throw.
        /// </summary>
        private void SyncToObject()
        {
            System.Collections.Generic.Dictionary<string, string> vals = new System.Collections.Generic.Dictionary<string, string>();
            foreach (Control ctrl in tableLayoutPanel1.Controls)
            {
                if (ctrl is Label)
                    continue;
                // Skips any control without a parameter-type Tag, such as labels, which get no
                // Tag.
                if (!(ctrl.Tag is parameter.enmParameterType))
                    continue;

                switch ((parameter.enmParameterType)ctrl.Tag)
                {
                    case parameter.enmParameterType.text:
                        vals.Add(ctrl.Name, ctrl.Text);
                        break;
                    case parameter.enmParameterType.file:
                        vals.Add(ctrl.Name, ctrl.Text);
                        break;
                    case parameter.enmParameterType.folder:
                        vals.Add(ctrl.Name, ctrl.Text);
                        break;
                    case parameter.enmParameterType.list:
                        vals.Add(ctrl.Name, ((ComboBox)ctrl).Text);
                        break;
                    case parameter.enmParameterType.integer:
                        // The decimal value has no fraction here, so 42 is written as "42".
                        vals.Add(ctrl.Name, ((NumericUpDown)ctrl).Value.ToString());
                        break;
                    case parameter.enmParameterType.check:
                        // Written as "True" or "False", which Boolean.TryParse accepts when the
                        // grid is rebuilt.
                        vals.Add(ctrl.Name, ((CheckBox)ctrl).Checked ? "True" : "False");
                        break;
                    case parameter.enmParameterType.truefalse:
                        vals.Add(ctrl.Name, ((ComboBox)ctrl).Text);
                        break;
                    case parameter.enmParameterType.time:
                        // Uses 12-hour time with AM/PM, so 14:05 becomes "02:05 PM". The date part
                        // is dropped, so on reload the time parses onto the current date.
                        vals.Add(ctrl.Name, ((DateTimePicker)ctrl).Value.ToString("hh:mm tt", enUSCulture));
                        break;
                    case parameter.enmParameterType.date:
                        // Two-digit month and day with a four-digit year; the time of day is
                        // dropped.
                        vals.Add(ctrl.Name, ((DateTimePicker)ctrl).Value.ToString("MM/dd/yyyy", enUSCulture));
                        break;
                    case parameter.enmParameterType.datetime:
                        // The en-US general format keeps both the date and a 12-hour time with
                        // seconds.
                        vals.Add(ctrl.Name, ((DateTimePicker)ctrl).Value.ToString(enUSCulture));
                        break;
                    case parameter.enmParameterType.password:
                        vals.Add(ctrl.Name, ctrl.Text);
                        break;
                    case parameter.enmParameterType.passwordenc:
                        vals.Add(ctrl.Name, install.ParameterEncryptor.Encrypt(ctrl.Text));
                        break;
                }
            }

            // Parameters that have no editor, whether hidden or of a type missing from the switch
            // above, keep their existing Value.
            foreach (parameter p in this._Parameters)
            {
                if (vals.ContainsKey(p.name))
                {
                    p.Value = vals[p.name];
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels sit in an auto-sized column and editors in a fixed 350-pixel column. The panel
        /// grows and shrinks with the rows it holds.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 350F));
            this.tableLayoutPanel1.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(284, 2);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // ParameterListCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ParameterListCtrl";
            this.Size = new System.Drawing.Size(443, 157);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// A text box with a "(...)" button that opens a folder or file dialog, chosen by the panel
        /// type string. Pressing Insert, Apps or Down in the text box clicks the button.
        /// </summary>
        private class WrapperPanel : Panel
        {
            private TextBox txtValue;
            private Button btnPopup;

            /// <summary>
            /// Only "FolderBrowser" and "FileBrowser" give the button an action; any other value
            /// makes a click do nothing.
            /// </summary>
            private string _sPanelType = "";

            public WrapperPanel(string sPanelType)
            {
                _sPanelType = sPanelType;
                InitializeComponent();
            }

            private void InitializeComponent()
            {
                this.SuspendLayout();
                this.txtValue = new TextBox();
                this.btnPopup = new Button();
                this.btnPopup.Text = "(...)";
                this.btnPopup.AutoSize = true;
                this.btnPopup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                this.btnPopup.Dock = DockStyle.Right;
                this.btnPopup.Margin = new Padding(0);
                this.btnPopup.Click += new EventHandler(btnPopup_Click);
                this.btnPopup.Resize +=new EventHandler(btnPopup_Place);
                this.btnPopup.Move +=new EventHandler(btnPopup_Place);

                this.txtValue.Margin = new Padding(0);
                this.txtValue.Dock = DockStyle.Left;
                btnPopup.TabStop = false;
                txtValue.KeyDown +=
                    delegate(Object o, KeyEventArgs e)
                    {
                        if ( e.KeyCode == Keys.Insert ||
                             e.KeyCode == Keys.Apps ||
                            (e.KeyCode == Keys.Down ) )
                        {
                            e.SuppressKeyPress = true;
                            e.Handled = true;
                            btnPopup.PerformClick();
                        }
                    };


                this.Controls.Add(this.txtValue);
                this.Controls.Add(this.btnPopup);

                this.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.Padding = new Padding(0);

                this.ResumeLayout();
            }


            /// <summary>
            /// The text box is docked left and does not stretch on its own, so it is resized to end
            /// 2 pixels before the button whenever the button moves or resizes.
            /// </summary>
            void btnPopup_Place(object sender, EventArgs e)
            {
                this.txtValue.Width = ((Button)sender).Left - 2;
            }


            /// <summary>
            /// Passes through to the inner text box, so callers read and set the path as if the
            /// panel were a plain text editor.
            /// </summary>
            public override string Text
            {
                get
                {
                    return this.txtValue.Text;
                }
                set
                {
                    this.txtValue.Text = value;
                }
            }

            /// <summary>
            /// Each dialog starts from the current text. Cancel leaves the text unchanged.
            /// </summary>
            private void btnPopup_Click(object sender, EventArgs e)
            {
                switch (_sPanelType)
                {
                    case "FolderBrowser":
                        using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                        {
                            folderBrowserDialog.SelectedPath = this.txtValue.Text;
                            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                            {
                                this.txtValue.Text = folderBrowserDialog.SelectedPath;
                            }
                        }
                        break;
                    case "FileBrowser":
                        using (OpenFileDialog f = new OpenFileDialog())
                        {
                            // Existence checks are off, so a file or path that does not exist yet
                            // can be chosen.
                            f.AddExtension = false;
                            f.CheckFileExists = false;
                            f.CheckPathExists = false;
                            f.FileName = this.txtValue.Text;
                            if (f.ShowDialog(this) == DialogResult.OK)
                            {
                                this.txtValue.Text = f.FileName;
                            }
                        }
                        break;
                }
            }
        }
    }
}
