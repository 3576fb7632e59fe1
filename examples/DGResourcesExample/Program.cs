/*
 * Sets the resource culture to en-US and looks up a form override, an option-modified string and a
 * message string, printing each. It then puts one button on a form and localizes the form, and
 * loads an image and an embedded font. Last it switches to en-IE and prints the culture name, a
 * string and a number formatted with N1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DG.Resources;

namespace DGResourcesExample
{
    /// <summary>Looks up strings, a form override, an image and a font the way a caller of DG.Resources would.</summary>
    class Program
    {
        static void Main()
        {
            Strings.ChangeResourceCulture("en-US");
            Console.WriteLine("override:       " + Strings.StringGet("frmExample", "Cancel"));
            Console.WriteLine("resource:       " + Strings.StringGet("", "OK", Ops.StripMnemonicAddDots));
            Console.WriteLine("message:        " + Strings.MessageStringGet("", "FileNotFound", "report.xml"));

            Form frm = new Form();
            frm.Name = "frmExample";
            Button btnSave = new Button();
            btnSave.Name = "btnSave";
            btnSave.Text = Strings.StringGet("frmExample", "Save");
            frm.Controls.Add(btnSave);
            // LocalizeInit has to run before LocalizeCommit. The button's text is read back only
            // after the commit, so the printed value is whatever the pair left in btnSave.Text.
            Global.LocalizeInit("frmExample", (object)frm);
            Global.LocalizeCommit((object)frm);
            Console.WriteLine("form mnemonic:  " + btnSave.Text);

            Image img = Images.ImageGet("", "Logo");
            Console.WriteLine("image:          Logo -> " + img.Width + "x" + img.Height + " (MISSING)");
            Font font = Fonts.EmbeddedFont("STAMPACT", 12f);
            Console.WriteLine("font:           " + font.FontFamily.Name + " " + font.Size);

            Strings.ChangeResourceCulture("en-IE");
            Console.WriteLine("culture en-IE:  " + Global.CurrentResourceCultureName + " " + Strings.StringGet("", "Save", Ops.StripMnemonic) + ", " + 1234.5.ToString("N1"));
        }
    }
}
