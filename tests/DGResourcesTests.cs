/*
 * Tests DG.Resources: string lookup and formatting, culture changes, the encoder, path joining,
 * mnemonic override files, images and fonts. DGConfig's static constructor runs once per app
 * domain, on the first Ensure call from a test-class constructor. It writes the override files
 * under config/enUS and config/enGB before any lookup can cache what it reads. String lookup goes
 * from the named parent's override to the empty parent's override, then to the embedded resources,
 * and finally to a bracketed key. ImagesAndFontsTests need no config, so they do not call Ensure.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DG.Resources;
using Xunit;

namespace Tests
{
    /// <summary>Writes the config files that the library reads, once, before its first lookup caches them.</summary>
    public static class DGConfig
    {
        static DGConfig()
        {
            // The culture is set to en-US first, so the enUS folder written below is the one read.
            Strings.ChangeResourceCulture("en-US");
            // The test host has no entry assembly: the root is the test folder, as an entry assembly there would give it.
            typeof(DG.Resources.Path).GetField("_sConfigRootPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            // The folder comes from ConfigRootPath after the field is set, so it matches what the
            // library reads.
            string dir = System.IO.Path.Combine(DG.Resources.Path.ConfigRootPath, "config", "enUS");
            Directory.CreateDirectory(dir);
            // The parent '' applies to every form, and the parent 'frmOrders' applies only to that
            // form. Greeting's display decodes to "Hello <@01 who>". PlaceholdersAndOpsFormatting
            // expects the whole bracketed placeholder, text included, to be replaced by the first
            // argument: "Hello Ann".
            File.WriteAllText(System.IO.Path.Combine(dir, "customstrings.xml"),
                "<root><parent name=''><string languagekey='Cancel' display='Stop'/><string languagekey='Greeting' display='Hello &lt;@01 who&gt;'/></parent>" +
                "<parent name='frmOrders'><string languagekey='Cancel' display='Abandon order'/></parent></root>");
            // MnemonicPosition counts from 1. btnNone is listed here but is not on the test form.
            File.WriteAllText(System.IO.Path.Combine(dir, "frmMnemonic.xml"),
                "<Form name='frmMnemonic'><Controls><Control name='btnSave'><MnemonicPosition>2</MnemonicPosition></Control>" +
                "<Control name='btnNone'><MnemonicPosition>1</MnemonicPosition></Control><Control name='btnLater'><MnemonicPosition>1</MnemonicPosition></Control></Controls></Form>");
            Directory.CreateDirectory(dir.Replace("enUS", "enGB"));
            // The en-GB file overrides only Cancel. Every other key falls through to the
            // resources.
            File.WriteAllText(System.IO.Path.Combine(dir.Replace("enUS", "enGB"), "customstrings.xml"), "<root><parent name=''><string languagekey='Cancel' display='Halt'/></parent></root>");
        }

        /// <summary>
        /// The body is empty. Calling it is enough to run the static constructor once.
        /// </summary>
        public static void Ensure() { }
    }

    public class StringsTests
    {
        public StringsTests() { DGConfig.Ensure(); }

        [Fact]
        public void CustomStringsOverrideForNamedParentThenEmptyParent()
        {
            // frmOrders takes its own override. Other forms, and the empty parent, take the ''
            // override. "cancel" still matches Cancel, so key lookup ignores case.
            Assert.Equal("Abandon order", Strings.StringGet("frmOrders", "Cancel"));
            Assert.Equal("Stop", Strings.StringGet("frmOther", "Cancel"));
            Assert.Equal("Stop", Strings.StringGet("", "cancel"));
        }

        [Fact]
        public void ResourcesAnswerWhatNoOverrideHasAndMissingKeysAreBracketedAndLogged()
        {
            // These keys have no override, so they come from the resources, mnemonic included.
            // Save depends on the form: frmExample has its own text and other forms get the
            // general one.
            Assert.Equal("&OK", Strings.StringGet("", "OK"));
            Assert.Equal("&Save Changes", Strings.StringGet("frmExample", "Save"));
            Assert.Equal("&Save", Strings.StringGet("frmOther", "Save"));
            Assert.Equal("[NoSuchKey]", Strings.StringGet("", "NoSuchKey"));

            // The listener is removed in finally so later tests do not write into this log.
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try { Strings.ShowMissingKeysLog(); listener.Flush(); }
            finally { Trace.Listeners.Remove(listener); }
            Assert.Contains("NoSuchKey", log.ToString());
        }

        [Fact]
        public void PlaceholdersAndOpsFormatting()
        {
            Assert.Equal("12 files copied to C:\\out", Strings.StringGet("", "FilesCopied", Ops.None, 12, "C:\\out"));
            Assert.Equal("Hello Ann", Strings.StringGet("", "Greeting", Ops.None, "Ann"));
            // "&OK" has its mnemonic stripped and a colon added: "OK:".
            Assert.Equal("OK:", Strings.StringGet("", "OK", Ops.StripMnemonicAddColon));
            // The colon comes before the footnote marks: "Name" becomes "Name:**".
            Assert.Equal("Name:**", Strings.FormatString("Name", Ops.AddFootnoteAddColon));
            Assert.Equal("Save...", Strings.FormatString("&Save", Ops.StripMnemonicAddDots));
            // "&&" is a literal ampersand, so StripMnemonic leaves "A&&B" alone. With both
            // Question and Exclamation set, only "?" is appended.
            Assert.Equal("A&&B?", Strings.FormatString("A&&B", Ops.StripMnemonic | Ops.Question | Ops.Exclamation));
            Assert.Equal("The file a.txt was not found.\r\nCheck the path and try again.", Strings.MessageStringGet("", "FileNotFound", "a.txt"));
            // The error text keeps its two trailing spaces.
            Assert.Equal("Unexpected error...  ", Strings.ErrorStringGet("UnexpectedException"));
            // An empty key gives "", not "[]".
            Assert.Equal("", Strings.StringGet("", ""));
        }

        [Fact]
        public void ConvertStringToLocalizationKey()
        {
            Ops ops;
            // "Save &As..." becomes "SaveAs" and reports only AddDots. "customerName:" is
            // capitalised to "CustomerName" and reports StripMnemonic and AddColon.
            Assert.Equal("SaveAs", Strings.ConvertStringToLocalizationKey("Save &As...", out ops));
            Assert.Equal(Ops.AddDots, ops);
            Assert.Equal("CustomerName", Strings.ConvertStringToLocalizationKey("customerName:", out ops));
            Assert.Equal(Ops.StripMnemonic | Ops.AddColon, ops);
        }

        [Fact]
        public void ProcessLocalizationCommandStrings()
        {
            // Each [XL8:op:key] token is replaced by the formatted string, and brackets without
            // XL8 are left as they are. A fourth field is passed as the argument, and an op name
            // that does not parse throws ArgumentException.
            Assert.Equal("Press OK: or [other]", Strings.ProcessLocalizationCommandStrings("Press [XL8:StripMnemonicAddColon:OK] or [other]"));
            Assert.Equal("Say Hello Bob", Strings.ProcessLocalizationCommandStrings("Say [XL8:None:Greeting:Bob]"));
            Assert.Throws<ArgumentException>(() => Strings.ProcessLocalizationCommandStrings("[XL8:NoSuchOp:OK]"));
        }

        [Fact]
        public void CultureChangeFallsBackToEnglishResources()
        {
            try
            {
                Assert.Equal("Stop", Strings.StringGet("", "Cancel"));
                // "en_GB" is normalised to "en-GB". OK has no en-GB override, so it falls back to
                // the English resources, while Cancel takes the en-GB "Halt".
                Strings.ChangeResourceCulture("en_GB");
                Assert.Equal("en-GB", Global.CurrentResourceCultureName);
                Assert.Equal("&OK", Strings.StringGet("", "OK"));
                Assert.Equal("Halt", Strings.StringGet("", "Cancel"));
                // An unknown culture leaves the current one, en-GB, in place.
                Strings.ChangeResourceCulture("xx-NOPE");
                Assert.Equal("en-GB", Global.CurrentResourceCultureName);
            }
            finally { Strings.ChangeResourceCulture("en-US"); }
        }
    }

    public class LocalizationTests
    {
        public LocalizationTests() { DGConfig.Ensure(); }

        [Fact]
        public void EncoderEncodesDecodesAndStripsEntities()
        {
            // The input holds a literal backslash followed by n or t, not control characters.
            // Encode turns each into an entity, and Decode turns &newline; into CRLF.
            Assert.Equal("a&newline;b&tab;c&quest;", LocalizationEncoder.Encode("a\\nb\\tc?"));
            Assert.Equal("a\r\nb\tc?", LocalizationEncoder.Decode("a&newline;b&tab;c&quest;"));
            // StripCharTags removes each entity completely instead of decoding it.
            Assert.Equal("abc", LocalizationEncoder.StripCharTags("a&newline;b&quot;c"));
        }

        [Fact]
        public void PathCombineJoinsWithOneBackslash()
        {
            // A trailing slash on one part and a leading backslash on the other still join with no
            // doubled backslash.
            string combined = DG.Resources.Path.Combine("/app/", "\\config");
            Assert.EndsWith("config", combined);
            Assert.DoesNotContain("\\\\", combined);
        }

        [Fact]
        public void OverrideFileMovesMnemonicsAndSkipsAMissingControl()
        {
            Form frm = new Form();
            frm.Name = "frmMnemonic";
            Button btnSave = new Button { Name = "btnSave", Text = "&Save" };
            Button btnLater = new Button { Name = "btnLater", Text = "Later" };
            frm.Controls.Add(btnSave);
            frm.Controls.Add(btnLater);

            // The (object) casts choose the object overloads. LocalizeInit reads the form's
            // override file, and LocalizeCommit applies it to the controls.
            Global.LocalizeInit("", (object)frm);
            Global.LocalizeCommit((object)frm);

            // Position 2 puts the & before the second character, "S&ave", and position 1 before
            // the first, "&Later". btnNone is missing from the form and is skipped without an
            // error.
            Assert.Equal("S&ave", btnSave.Text);
            Assert.Equal("&Later", btnLater.Text);
        }
    }

    public class ImagesAndFontsTests
    {
        [Fact]
        public void ImageAndIconFallBackToMissing()
        {
            // An unknown image name gives a 16-pixel-wide fallback image.
            Image img = Images.ImageGet("Grid", "NoSuchImage");
            Assert.Equal(16, img.Width);
            Assert.NotNull(Images.IconGet("", "NoSuchIcon"));
        }

        [Fact]
        public void ImageListHolderHoldsTheCommonImages()
        {
            ImageList list = Images.ImageListGet("", "commonimages");
            Assert.True(list.Images.ContainsKey("MISSING"));
        }

        [Fact]
        public void EmbeddedFontByFamilyElseSystemFont()
        {
            // The family name is matched exactly, case included. "learchitect" falls back to a
            // system font, which still keeps the requested 12-point size.
            Assert.Equal("LeArchitect", Fonts.EmbeddedFont("LeArchitect", 10f).FontFamily.Name);
            Assert.Equal("octin prison free", Fonts.EmbeddedFont("octin prison free", 10f).FontFamily.Name);
            Font fallback = Fonts.EmbeddedFont("learchitect", 12f);
            Assert.NotEqual("learchitect", fallback.FontFamily.Name);
            Assert.Equal(12f, fallback.Size);
        }
    }
}
