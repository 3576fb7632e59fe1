using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

namespace DG.Resources
{
  public class LocalizationEncoder
  {
    #region Encoding/Decoding

    private const string ESCAPE_CHAR = "\\";
    private const string NEW_LINE = ESCAPE_CHAR + "n";
    private const string RETURN = ESCAPE_CHAR + "r";
    private const string CARRIAGE_RETURN = ESCAPE_CHAR + "r" + ESCAPE_CHAR + "n";
    private const string AMPERSAND = "&";
    private const string DOUBLE_QUOTE = ESCAPE_CHAR + "\"";
    private const string SINGLE_QUOTE = ESCAPE_CHAR + "'";
    private const string QUESTION_MARK = "?";
    private const string TAB = ESCAPE_CHAR + "t";

    public static string Encode(string sInput)
    {
      foreach (string s in SpecialChars) {
        // Each escape sequence is replaced by an entity, for example "\n" becomes "&newline;".
        // Both CARRIAGE_RETURN and NEW_LINE encode to "&newline;", so Decode cannot tell them
        // apart.
        sInput = sInput.Replace(s, GetSpecialCode(s));
      }
      return (sInput);
    }

    /// <summary>
    /// Decodes a string already encoded by this class.
    /// </summary>
    /// <param name="sInput">String to decode</param>
    /// <returns>Decoded string.</returns>
    public static string Decode(string sInput)
    {
      foreach (string s in SpecialChars) {
        // Because CARRIAGE_RETURN is first in the list and shares "&newline;", every "&newline;"
        // is decoded to "\r\n", never to "\n". The escape sequences come back as real control
        // characters, not as the escaped text Encode was given.
        sInput = sInput.Replace(GetSpecialCode(s), GetOriginalCode(s));
      }

      return (sInput);
    }

    /// <summary>
    /// Strip out our special character tagging strings, leaving NEW_LINE and RETURN
    /// </summary>
    /// <param name="sInput">String to lose char tags from</param>
    /// <returns>String without &special; tags</returns>
    public static string StripCharTags(string sInput)
    {
      string sSC;
      foreach (string s in SpecialChars) {
        sSC = GetSpecialCode(s);
        // Every entity in SpecialChars is removed, including "&newline;" and "&return;".
        sInput = sInput.Replace(sSC, string.Empty);
      }
      return (sInput);
    }

    /// <summary>
    /// Indicates whether the string passed as an argument is one of the characters that is
    /// handled by this class.
    /// </summary>
    /// <param name="sChar">String to check.</param>
    /// <returns>True if it is a special character, false otherwise.</returns>
    static private bool IsSpecialChar(string sChar)
    {
      foreach (string s in SpecialChars) {
        if (sChar == s) {
          return (true);
        }
      }
      return (false);
    }

    /// <summary>
    /// Gets the replacement string corresponding to a special character in the original string.
    /// </summary>
    /// <param name="sInput">Char for which the replacement should be found.</param>
    /// <returns>String to replace the original character.</returns>
    static private string GetSpecialCode(string sInput)
    {
      switch (sInput) {
        case AMPERSAND:
          return ("&amp;");
        case NEW_LINE:
          return ("&newline;");
        case RETURN:
          return ("&return;");
        case DOUBLE_QUOTE:
          return ("&quot;");
        case SINGLE_QUOTE:
          return ("&rsquo;");
        case QUESTION_MARK:
          return ("&quest;");
        case CARRIAGE_RETURN:
          return ("&newline;");
        case TAB:
          return ("&tab;");
        default:
          return ("&error;"); // signifying error
      }
    }

    /// <summary>
    /// Gets the original code corresponding to a special character in the original string.
    /// </summary>
    /// <param name="sInput">Char in the encoded string for which the original should be found.</param>
    /// <returns>Original string.</returns>
    static private string GetOriginalCode(string sInput)
    {
      switch (sInput) {
        case NEW_LINE:
          return ("\n");
        case RETURN:
          return ("\r");
        case CARRIAGE_RETURN:
          return ("\r\n");
        case AMPERSAND:
          return ("&");
        case DOUBLE_QUOTE:
          return ("\"");
        case SINGLE_QUOTE:
          return ("'");
        case QUESTION_MARK:
          return ("?");
        case TAB:
          return ("\t");
        default:
          return ("&error;"); // signifying error
      }
    }

    /// <summary>
    /// A new list is built on each read. Its order sets the replacement order in Encode, Decode and
    /// StripCharTags.
    /// </summary>
    static private List<string> SpecialChars
    {
      get
      {
        List<string> ret = new List<string>();
        // CARRIAGE_RETURN must come before NEW_LINE and RETURN. Otherwise its "\r" and "\n" halves
        // would be encoded separately and never map to the combined entry.
        ret.Add(CARRIAGE_RETURN);
        ret.Add(NEW_LINE);
        ret.Add(DOUBLE_QUOTE);
        ret.Add(RETURN);
        //not handling '&' because it interferes with the encodings.
        ret.Add(SINGLE_QUOTE);
        ret.Add(QUESTION_MARK);
        ret.Add(TAB);
        return ret;
      }
    }

    #endregion
  }

  public class Serialization
  {
    public class Form
    {
      [XmlAttribute(AttributeName = "name")]
      public string name = "";

      public List<Control> Controls = new List<Control>();
    }

    public class Control
    {
      [XmlAttribute(AttributeName = "name")]
      public string name = "";

      public int MnemonicPosition = -1;
    }
  }

  public class Path
  {
    private static string _sConfigRootPath = null;

    public static string ConfigRootPath
    {
      get
      {
        // Resolved once and cached, including when it stays null. The order is the web
        // application's root, then the entry assembly's folder, then the working directory when running
        // inside excel.exe.
        if (_sConfigRootPath == null) {
          if (System.Web.HttpContext.Current != null) {
            _sConfigRootPath = System.Web.HttpContext.Current.Server.MapPath("~");
          }
          else if (Assembly.GetEntryAssembly() != null) {
            _sConfigRootPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
          }
          else if (Process.GetCurrentProcess().MainModule.ModuleName.ToLower() == "excel.exe") {
            _sConfigRootPath = Process.GetCurrentProcess().StartInfo.WorkingDirectory;
          }
        }

        return _sConfigRootPath;
      }
    }

    public static string Combine(string sPathFragment1, string sPathFragment2)
    {
      string delim = "\\";
      // Forward slashes become backslashes. Every delimiter at the join is trimmed so exactly one
      // backslash remains. For "C:\app\" and "\config" the result is "C:\app\config". GetFullPath
      // then resolves relative or ".." parts.
      if (sPathFragment1.IndexOf("/") > -1 ||
        sPathFragment2.IndexOf("/") > -1) {
        sPathFragment1 = sPathFragment1.Replace("/", "\\");
        sPathFragment2 = sPathFragment2.Replace("/", "\\");
      }
      if (sPathFragment1.EndsWith(delim)) {
        sPathFragment1 = sPathFragment1.TrimEnd(delim[0]);
      }
      if (sPathFragment2.StartsWith(delim)) {
        sPathFragment2 = sPathFragment2.TrimStart(delim[0]);
      }
      return System.IO.Path.GetFullPath(sPathFragment1 + delim + sPathFragment2);
    }
  }

  public class Global
  {
    private static string[] _arAvailableLanguages = new string[] { "en-US", "en-GB", "es-LA", "fr-CA" };
    private static CultureInfo _enUSCulture = null;
    public static CultureInfo SystemCulture;
    // Set in the static constructor from the system culture.
    private static CultureInfo CurrentResourceCulture;

    /// <summary>
    /// Writes the static default culture fields of CultureInfo by reflection, so threads created
    /// later start with this culture too. Two field-name sets are tried, and each set's failure is
    /// ignored on its own so either one may succeed.
    /// </summary>
    static void SetDefaultCulture(CultureInfo culture)
    {
      Type type = typeof(System.Globalization.CultureInfo);
      try {

        type.InvokeMember("s_userDefaultCulture",
            System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,
            null,
            culture,
            new object[] { culture });

        type.InvokeMember("s_userDefaultUICulture",
            System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,
            null,
            culture,
            new object[] { culture });
      }
      catch { }
      try {
        type.InvokeMember("m_userDefaultCulture",
        System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,
        null,
        culture,
        new object[] { culture });
        type.InvokeMember("m_userDefaultUICulture",
          System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic,
          null,
          culture,
          new object[] { culture });
      }
      catch { }
    }

    static Global()
    {
      // Captured once, before any change made here, so SystemCulture keeps the culture the process
      // started with.
      SystemCulture = CultureInfo.CurrentCulture;
      CurrentResourceCulture = SystemCulture;
      InternalResetCurrentResourceCulture(SystemCulture, true, true);
    }

    public static string[] AvailableLanguages
    {
      get { return _arAvailableLanguages; }
    }

    public static CultureInfo enUSCulture
    {
      get
      {
        if (_enUSCulture == null) {
          _enUSCulture = CultureInfo.GetCultureInfo("en-US");
        }
        return _enUSCulture;
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static bool InternalResetCurrentResourceCulture(CultureInfo info)
    {
      bool bSetThreadsCulture = true;
      return (InternalResetCurrentResourceCulture(info, bSetThreadsCulture, false));
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static bool InternalResetCurrentResourceCulture(CultureInfo info, bool bSetThreadsCulture)
    {			
			return (InternalResetCurrentResourceCulture(info, bSetThreadsCulture, false));
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private static bool InternalResetCurrentResourceCulture(CultureInfo info, bool bSetThreadsCulture, bool bForceReset)
    {
      bool bRet = false;
      try {
        // The culture name is compared without regard to case. The same culture is not reapplied
        // unless bForceReset is set; the static constructor sets it so thread cultures are always
        // applied once.
        if (bForceReset || string.Compare(CurrentResourceCulture.Name, info.Name, true) != 0) {
          Global.CurrentResourceCulture = info;
          if (bSetThreadsCulture) {
            SetThreadsCulture(info);
          }
          bRet = true;
        }
        else {
          bRet = false;
        }
      }
      catch (Exception ex) {
        Trace.WriteLine(ex.ToString());
        Global.CurrentResourceCulture = info;
        if (bSetThreadsCulture) {
          SetThreadsCulture(info);
        }
        bRet = true;
      }
      return bRet;
    }


    /// <summary>
    /// Sets the current threads Culture and UICulture to match the CurrentResourceCulture
    /// on the Dictionary.
    /// </summary>
    static void SetThreadsCulture(CultureInfo info)
    {
      Thread.CurrentThread.CurrentCulture = info;
      Thread.CurrentThread.CurrentUICulture = info;

      SetDefaultCulture(info);
    }

    public static string CurrentResourceCultureName
    {
      get
      {
        return CurrentResourceCulture.Name;
      }
    }

    public static string TranslateString(string sEnglish)
    {
      return sEnglish;
    }
    #region Localization Overrides
    static private void GetNestedControlsOnContainer(Control ctrl, Dictionary<string, Control> list)
    {
      // Controls are keyed by Name, so only the first control met with a given name is kept. Later
      // controls with the same name, or a second unnamed one, get no suspend, resume or override.
      if (!list.ContainsKey(ctrl.Name)) {
        list.Add(ctrl.Name, ctrl);
      }
      for (int iControl = 0; iControl < ctrl.Controls.Count; iControl++) {
        // recursively add all the controls on this control
        GetNestedControlsOnContainer(ctrl.Controls[iControl], list);
      }
    }


    static private void DisableLayoutOnForm(Control frm, bool bSuspend)
    {
      if (bSuspend) {
        // The form itself is in the dictionary as the root entry, so on suspend it is suspended
        // twice. On resume it gets ResumeLayout(false) in the loop and ResumeLayout(true) below.
        frm.SuspendLayout();
      }
      Dictionary<string, Control> dicControl = new Dictionary<string, Control>();
      GetNestedControlsOnContainer(frm, dicControl);
      foreach (KeyValuePair<string, Control> kvControl in dicControl) {
        if (bSuspend) {
          kvControl.Value.SuspendLayout();
        }
        else {
          // Children are resumed without an immediate layout pass, and the whole form is laid out
          // once by ResumeLayout(true) below.
          kvControl.Value.ResumeLayout(false);
          if (kvControl.Value is IDGLayoutControl) {
            ((IDGLayoutControl)kvControl.Value).EnableLayout(true);
          }
        }
      }
      if (!bSuspend) {
        frm.ResumeLayout(true);
        Random rand = new Random();
        // The width is nudged by one pixel up or down so the form lays out again after layout
        // resumes. Only the width changes, and the direction is random.
        int iSmidge = (rand.Next() % 2 == 0) ? 1 : -1;
        frm.SetBounds(frm.Left, frm.Top, frm.Width + iSmidge, frm.Height);
      }
    }

    static public void LocalizeInit(string sParent, object obj)
    {
      if (obj is Form) {
        LocalizeInit(sParent, (Form)obj);
      }
    }

    static public void LocalizeInit(string sParent, Control frm)
    {
      bool bSuppressLayout = true;
      LocalizeInit(sParent, frm, bSuppressLayout);
    }

    /// <summary>
    /// Begins a localization pass: it suspends layout on the form and on every nested control. A
    /// later LocalizeCommit with the same bSuppressLayout value must resume them.
    /// </summary>
    static public void LocalizeInit(string sParent, Control frm, bool bSuppressLayout)
    {
      if (bSuppressLayout) {
        DisableLayoutOnForm(frm, true);
      }
    }

    static public void LocalizeCommit(object obj)
    {
      if (obj is Form) {
        LocalizeCommit((Form)obj);
      }
    }

    static public void LocalizeCommit(Control frm)
    {
      bool bSuppressLayout = true;
      LocalizeCommit(frm, bSuppressLayout);
    }

    static public void LocalizeCommit(Control frm, bool bSuppressLayout)
    {
      // Overrides are applied while layout is still suspended by LocalizeInit, so mnemonic text
      // changes cause no layout until the resume below.
      ProcessFormOverrides(frm);
      if (bSuppressLayout) {
        DisableLayoutOnForm(frm, false);
      }
    }

    static private void ProcessFormOverrides(Control frm)
    {
      // Any failure while locating, reading or applying overrides is swallowed, so a missing or
      // bad override file leaves the form as it is.
      try {
        Serialization.Form form = null;

        string sConfigRootPath = Path.Combine(Path.ConfigRootPath, "config");
        // The override file is config\<culture name without hyphens>\<form Name>.xml under the
        // config root. For culture "fr-CA" and form "MainForm" this gives
        // config\frCA\MainForm.xml.
        string sConfigFile = Path.Combine(sConfigRootPath, CurrentResourceCultureName.Replace("-", "") + "\\" + frm.Name + ".xml");
        Stream stream = null;
        if (File.Exists(sConfigFile)) {

          // Load the config file into memory
          using (stream = File.Open(sConfigFile, FileMode.Open, FileAccess.Read))
          {

            // now pull the form off the stream and use it to make the changes
            if (stream != null) {
              XmlSerializer serializer = new XmlSerializer(typeof(Serialization.Form));
              form = (Serialization.Form)serializer.Deserialize(stream);
            }
          }
        }
        if (form != null) {

          // get the controls on the form we're processing.
          Dictionary<string, Control> dicControl = new Dictionary<string, Control>();
          GetNestedControlsOnContainer(frm, dicControl);

          // iterate through the control overrides defined on the form in the XML
          foreach (Serialization.Control control in form.Controls) {
            // A control that the XML names but the form lacks is skipped.
            if (control.MnemonicPosition >= 0 && dicControl.ContainsKey(control.name)) {
              ChangeMnemonic(dicControl[control.name], control.MnemonicPosition);
            }
          }
        }
      }
      catch (Exception) {
        // just fall through
      }
    }

    static private void ChangeMnemonic(Control ctrl, int iNewPosition)
    {
      if (ctrl != null && iNewPosition > 0) {
        string sText = Strings.StripMnemonic(ctrl.Text);
        if (iNewPosition <= sText.Length) {
          // Text has any existing mnemonic stripped first, then '&' goes before the character at
          // one-based position iNewPosition. For Text "File" and position 1 the result is "&File".
          // Position 0 changes nothing.
          ctrl.Text = sText.Insert(iNewPosition - 1, "&");
        }
      }
    }

    #endregion

    public interface IDGLayoutControl
    {
      void EnableLayout(bool bEnable);
    }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
  public class DGLanguageKey : System.Attribute
  {
    public string Key;
    public DGLanguageKey(string key)
    {
      Key = key;
    }
  }

}
