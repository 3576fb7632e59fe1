using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Xml;

using System.Text;
using System.Windows.Forms;

using System.Globalization;

using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace DG.Resources
{
    /// <summary>
    /// String Localization resource wrapper with support for Custom Strings
    /// </summary>
    /// <remarks>
    /// string resources can be localized either by editing a copy of the existing string resource files
    /// or using custom strings to override the default strings, for specific parent nodes (locations / dialogs)
    /// Custom strings are read from a file named customstrings.xml
    /// in the folder config\[culture name without the dash] below the configuration root path (ex: config\enUS\customstrings.xml)
    /// 
    /// [Code]
    /// <?xml version="1.0" encoding="utf-8" ?>
    /// <root>
    /// <!-- strings in a parent with an empty name apply to all parents (dialogs) -->
    ///  <parent name="">
    ///   <string languagekey="CARRY_FORWARD_UNITS" display="FORWARD [@1@] UNITS"/>
    ///   <string languagekey="CARRY_FORWARD_UNIT" display="FORWARD [@1@] UNIT"/>
    ///  </parent>
    /// 
    /// <!-- strings in a named parent override strings only for that parent (dialog) -->
    ///  <parent name="frmTimeLog">
    ///   <string languagekey="CARRY_FORWARD_UNITS" display="FORWARD [@1@] UNITS"/>
    ///   <string languagekey="CARRY_FORWARD_UNIT" display="FORWARD [@1@] UNIT"/>
    ///  </parent>
    /// </root>
    /// [/Code]
    /// 
    /// To change the culture the strings are looked up for:
    /// [CODE]
    ///     Strings.ChangeResourceCulture("en_US");
    /// [/CODE]
    /// </remarks>
    public class Strings
    {

        /// <summary>
        /// an enum that flags which parts of the resource can be custom overridden
        /// </summary>
        private enum ResourceLib
        {
            commonstrings = 0,
            errorstrings = 1,
            messagestrings = 2,
        }

        #region change locale by language only

        /// <summary>
        /// Gets a CultureInfo for the given culture, if it exists already it is reused
        /// </summary>
        /// <param name="sCultureID"></param>
        /// <returns></returns>
        public static CultureInfo GetSpecificCulture(string sCultureID)
        {
            // Underscores become dashes so "en_US" and "en-US" share one cache entry and one
            // CultureInfo.
            if (sCultureID.Contains("_"))
                sCultureID = sCultureID.Replace("_", "-");

            if (!_SpecificCultures.ContainsKey(sCultureID))
            {
                // CreateSpecificCulture throws on an unknown name; ChangeResourceCulture swallows
                // that, leaving the culture unchanged.
                _SpecificCultures.Add(sCultureID, CultureInfo.CreateSpecificCulture(sCultureID));
            }
            return _SpecificCultures[sCultureID];
        }


        /// <summary>
        /// Changes which resource the string look up to.
        /// </summary>
        /// <param name="sNewCultureID"></param>
        public static void ChangeResourceCulture(string sNewCultureID)
        {
            try
            {
                // Resource managers are loaded only when the global culture actually changed; any
                // failure, including a bad culture name, is swallowed.
                if (Global.InternalResetCurrentResourceCulture(GetSpecificCulture(sNewCultureID)))
                    ResetRM();
            }
            catch
            {
            }
        }
        #endregion

        #region convert strings to localization key

        /// <summary>
        /// Converts a string variant to a standard windows language key for localization
        /// </summary>
        /// <param name="sText">a string variant that represents a literal text value displayed to user</param>
        /// <remarks>
        /// This converter utility takes a string variant (sSource)
        /// and makes convention based conversions to possible localization key resource strings.
        /// It will strip out any mnemonics, special characters.
        /// It will break words into camel cased equivalents.
        /// 
        /// </remarks>
        /// <returns></returns>
        public static string ConvertStringToLocalizationKey(string sText)
        {
            Ops op;
            return ConvertStringToLocalizationKey(sText, out op);
        }

        /// <summary>
        /// Converts a string variant to a standard windows language key for localization and outputs a collection of Ops formatting ops that describe the variant
        /// </summary>
        /// <param name="sText">a variant string to convert to a language key</param>
        /// <param name="ops">an output ops variable that contains ops that represent the string variant</param>
        /// <returns></returns>
        public static string ConvertStringToLocalizationKey(string sText, out Ops ops)
        {
            // The ops describe how to rebuild the original text from the key: StripMnemonic is
            // assumed unless the text already had an "&", plus a flag for each trailing "..." or
            // ":" or leading " *".
            ops = Ops.StripMnemonic;

            if (sText.Contains("&"))
                ops = ops & ~Ops.StripMnemonic;
            if (sText.EndsWith("..."))
                ops = ops | Ops.AddDots;
            if (sText.EndsWith(":"))
                ops = ops | Ops.AddColon;
            if (sText.StartsWith(" *"))
                ops = ops | Ops.AddRequiredTab;

            // "..." must be removed before "." so ellipses vanish whole; each entry is removed
            // everywhere in the text, not only at the ends.
            string[] charsToRemove = {
                                         "&",
                                         "...",
                                         ":",
                                         ".",
                                         "*",
                                         "-",
                                         "?",
                                         ",",
                                         "/",
                                         "(",
                                         ")",
                                         "#",
                                         "%",
                                         ">",
                                         "<",
                                         "'"
                                     };
            string sLanguageKey = sText;
            foreach (string s in charsToRemove)
            {
                sLanguageKey = sLanguageKey.Replace(s, "");
            }

            // Numbered placeholder markers "@" followed by two digits become spaces so they split
            // words instead of joining them.
            sLanguageKey = Regex.Replace(sLanguageKey, @"\@[0-9]{2}", " ");
            sLanguageKey = SplitCamelCase(sLanguageKey);
            // Title-casing with the en-US culture keeps keys the same whatever the current
            // culture; e.g. "Save &As..." gives "SaveAs" with AddDots set.
            return Global.enUSCulture.TextInfo.ToTitleCase(sLanguageKey).Replace(" ", "");
        }

        /// <summary>
        /// Managed code to replace a camel cased string with spaced out words
        /// </summary>
        /// <param name="candidateKey">a camel cased string</param>
        /// <returns>a camel cased string with spaces separated words</returns>
        private static string SplitCamelCase(string candidateKey)
        {
            // Inserts a space before an uppercase letter that starts a word or follows a lowercase
            // one, never at the start, e.g. "customerName" gives "customer Name".
            return Regex.Replace(candidateKey, "(?<!^)([A-Z][a-z]|(?<=[a-z])[A-Z])", " $1", RegexOptions.Compiled).Trim();
        }

        #endregion

        #region LocalCodes replacement

        /// <summary>
        /// Processes localization command strings, and replaces command strings with localization strings, keeps formatted strings unformatted
        /// </summary>
        /// <param name="sCommandStrings">a string with localization command strings within embedded inside [ -- ]</param>
        /// <returns>the string value with embedded command strings replaced with proper localization strings</returns>
        public static string ProcessLocalizationCommandStrings(string sCommandStrings)
        {
            StringBuilder sb = new StringBuilder(sCommandStrings);

            // get list of all bracketed strings
            int iStart = sb.ToString().IndexOf("[");
            int iEnd = -1;
            while (iStart >= 0)
            {
                // Each "[" is paired with the next "]" after it, so nested brackets are not
                // matched as a unit.
                iEnd = sb.ToString().IndexOf("]", iStart);
                if (iEnd > 0)
                {
                    // found bracketed strings that represent a localization string
                    string sCommandString = sb.ToString().Substring(iStart, iEnd - iStart + 1);
                    string sReturnString = ProcessLocalizationCommandString(sCommandString);
                    if (!string.IsNullOrEmpty(sReturnString))
                    {
                        // StringBuilder.Replace swaps every occurrence of the same command text at
                        // once; the search then resumes one past the old start, which may now lie
                        // inside inserted text.
                        sb.Replace(sCommandString, sReturnString);
                    }
                }
                iStart = sb.ToString().IndexOf("[", iStart + 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Processes input command string that represents a localization string look up, and performs the look up and returns the localization result
        /// </summary>
        /// <remarks>ex: [XL8:[Ops]:[sKey]:[string arguments]</remarks>
        /// <param name="sCommandString">input command string to look up and return a localization string</param>
        /// <returns>A localization string where the key is defined by the input command string</returns>
        public static string ProcessLocalizationCommandString(string sCommandString)
        {
            // ex: [XL8:[Ops]:[sKey]:[string arguments]
            string sContent = sCommandString.Substring(1, sCommandString.Length - 2);
            // Format is [XL8:ops:key:arg1:arg2...]; ops must be an Ops name or number accepted by
            // Enum.Parse, which throws otherwise, and a colon inside an argument splits it into
            // two arguments.
            string[] sSplitCommands = sContent.Split(new char[] { ':' });
            string sCommand = sSplitCommands[0];

            switch (sCommand)
            {
                case "XL8":
                    if (sSplitCommands.Length > 3)
                    {
                        string[] sArgs = new string[sSplitCommands.Length - 3];
                        for (int i = 0; i < sArgs.Length; i++)
                        {
                            sArgs[i] = sSplitCommands[i + 3];
                        }
                        return StringGet("", sSplitCommands[2], (Ops)Enum.Parse(typeof(Ops),sSplitCommands[1]), sArgs);
                    }
                    else
                        return StringGet("", sSplitCommands[2], (Ops)Enum.Parse(typeof(Ops), sSplitCommands[1]));
            }
            // Unknown commands return null, which leaves the bracketed text unchanged in the
            // caller.
            return null;
        }

        #endregion

        #region Multiple row message strings

        /// <summary>
        /// To Support multiple row messages, split the "message strings into rows to be displayed
        /// </summary>
        /// <param name="sMessageStringWithParamPlaceholders"></param>
        /// <returns></returns>
        public static string[] MessageStringSplit(string sMessageStringWithParamPlaceholders)
        {
            // Splits a message at each <@0...> placeholder, so those markers act as row breaks and
            // are removed.
            return Regex.Split(sMessageStringWithParamPlaceholders, @"\<@0.*?\>", RegexOptions.IgnoreCase);
        }

        #endregion

        #region language string retrievers

        /// <summary>
        /// returns a message with replaced message place holders
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="args"></param>
        /// <returns>a message</returns>
        public static string MessageStringGet(string sParent, string sKey, params object[] args)
        {
            if (string.IsNullOrEmpty(sKey))
                return "";

            string sString;
            if (!CustomGetString(sParent, sKey, out sString))
            {
                if (!CultureGetString(ResourceLib.messagestrings, sParent, sKey, out sString))
                    sString = sKey;
            }

            // argument substitution
            for (int i = 0; i < args.Length; i++)
            {
                // Here every exact copy of the first matched placeholder text is replaced, and
                // Convert.ToString turns a null argument into "" rather than throwing.
                Regex r = new Regex(@"\<@" + (i + 1).ToString("00") + @".*?\>");
                if (r.Match(sString).Success)
                    sString = sString.Replace(r.Match(sString).Value, Convert.ToString(args[i]));
            }

            // Decoding runs after substitution, so encoded characters in argument values are
            // decoded as well.
            sString = LocalizationEncoder.Decode(sString);

            return sString;
        }

        /// <summary>
        /// returns an error message with replaced error message place holders, ended with a "..." string
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="args"></param>
        /// <returns>a message</returns>
        public static string ErrorStringGet(string sKey, params object[] args)
        {
            // This overload looks keys up under the "Exception" parent and appends "...  ",
            // trailing spaces included.
            return ErrorStringGet("Exception", sKey, args) + "...  ";
        }

        /// <summary>
        /// returns an error message with replaced error message place holders
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="args"></param>
        /// <returns>a message</returns>
        public static string ErrorStringGet(string sParent, string sKey, params object[] args)
        {
            if (string.IsNullOrEmpty(sKey))
                return "";

            string sString;
            if (!CustomGetString(sParent, sKey, out sString))
            {
                if (!CultureGetString(ResourceLib.errorstrings, sParent, sKey, out sString))
                    sString = sKey;
            }

            // argument substitution
            for (int i = 0; i < args.Length; i++)
            {
                Regex r = new Regex(@"\<@" + (i + 1).ToString("00") + @".*?\>");
                if (r.Match(sString).Success)
                    sString = sString.Replace(r.Match(sString).Value, Convert.ToString(args[i]));
            }

            // remove any special localization characters
            sString = LocalizationEncoder.Decode(sString);

            return sString;
        }

        #region Control Language string retrievers

        /// <summary>
        /// gets a control language string with an alternative parent container (poor practice)
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="sControl_Prop"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, string sControl_Prop, Ops opFlags)
        {
            return StringGet(sParent, sKey, opFlags);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, object control)
        {
            return StringGet(sParent, sKey, Ops.None);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, Control control)
        {
            return StringGet(sParent, sKey, Ops.None);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, MenuItem control)
        {
            return StringGet(sParent, sKey, Ops.None);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, ToolStripItem control)
        {
            return StringGet(sParent, sKey, Ops.None);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, Control control, Ops opFlags)
        {
            return StringGet(sParent, sKey, opFlags);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, MenuItem control, Ops opFlags)
        {
            return StringGet(sParent, sKey, opFlags);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="control"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string ControlStringGet(string sParent, string sKey, ToolStripItem control, Ops opFlags)
        {
            return StringGet(sParent, sKey, opFlags);
        }

        #endregion

        #region Column Language string retrievers

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="columnheader"></param>
        /// <returns></returns>
        public static string ColumnStringGet(string sParent, string sKey, ColumnHeader columnheader)
        {
            return StringGet(sParent, sKey, Ops.None);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="columnheader"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string ColumnStringGet(string sParent, string sKey, ColumnHeader columnheader, Ops opFlags)
        {
            return StringGet(sParent, sKey, opFlags);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="columnheader"></param>
        /// <returns></returns>
        public static string ColumnStringGet(string sParent, string sKey, object columnheader)
        {
            return StringGet(sParent, sKey, Ops.None);
        }

        /// <summary>
        /// Gets a control language string with a namespace+form+control reference resource key lookup
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="columnheader"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string ColumnStringGet(string sParent, string sKey, object columnheader, Ops opFlags)
        {
            return StringGet(sParent, sKey, opFlags);
        }

        #endregion

        #region Base Language String Retrievers

        /// <summary>
        /// Gets a language string with a delimited dialog (parent) name and control key name
        /// </summary>
        /// <param name="sParent">namespace.dialog</param>
        /// <param name="enm">enumeration key</param>
        /// <returns>a language specific string</returns>
        public static string StringGet(string sParent, Enum enm)
        { 
            string sTxt = enm.ToString();

            Type type = enm.GetType();
            System.Reflection.MemberInfo[] memInfo = type.GetMember(enm.ToString());
            // A DGLanguageKey attribute on the enum member supplies the key; without one the key
            // is "TypeName.Member", and if no member matches, e.g. a combined flags value, the raw
            // ToString text is returned unlocalized.
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DGLanguageKey),false);
                if (attrs != null)
                {
                    if (attrs.Length > 0)
                    {
                        sTxt = StringGet(sParent, ((DGLanguageKey)attrs[0]).Key);
                    }
                    else
                    {
                        sTxt = StringGet(sParent, type.Name+"."+enm.ToString());
                    }
                }
            }
            return sTxt;
        }

        /// <summary>
        /// Gets a language string with a delimited dialog (parent) name and global key name
        /// </summary>
        /// <param name="sParent">namespace.dialog</param>
        /// <param name="sKey">localization resource key</param>
        /// <returns></returns>
        public static string StringGet(string sParent, string sKey)
        {
            return StringGet(sParent, sKey, Ops.None);
        }
        ///<summary>
        ///Walks the log of missing keys
        ///</summary>
        public static void ShowMissingKeysLog()
        {
            foreach (KeyValuePair<string, string> kvp in _dctMissingKeys)
            {
                System.Diagnostics.Trace.WriteLine(kvp.Key);
            }
        }

        ///<summary>
        ///Logs a key that is not in the language files
        ///</summary>
        private static void LogMissingKey(string sKey) 
        {
            if (!_dctMissingKeys.ContainsKey(sKey))
            {
                _dctMissingKeys.Add(sKey,sKey);
            }
        }

        /// <summary>
        /// Gets a localized string, indexed by a resource ns.key and parent identifier, with format options
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="opFlags"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string StringGet(string sParent, string sKey, Ops opFlags, params object[] args)
        {
            if (string.IsNullOrEmpty(sKey))
                return "";

            string sOutput = "";
            // Custom overrides take precedence over compiled resources; a key found in neither is
            // shown in brackets, e.g. "[SaveAs]", so untranslated keys stand out on screen.
            if(!CustomGetString(sParent, sKey, out sOutput))
            if (!CultureGetString(ResourceLib.commonstrings, sParent, sKey, out sOutput))
            {
                LogMissingKey(sKey);
                sOutput = "[" + sKey + "]";
            }

            for (int i = 0; i < args.Length; i++)
            {
                // Placeholders look like <@01...>, numbered from 01 for args[0]; only the first
                // match per number is replaced here, and a null argument gives "".
                Regex r = new Regex(@"\<@" + (i + 1).ToString("00") + @".*?\>");
                sOutput = r.Replace(sOutput, Convert.ToString(args[i]), 1);
            }

            sOutput = LocalizationEncoder.Decode(sOutput);

            return FormatString(sOutput, opFlags);
        }

        #endregion

        #endregion

        #region Format Language String

        /// <summary>
        /// Strips the mnemonic '[&]' from the supplied string and returns the new string
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        public static string StripMnemonic(string sInput)
        {
            // Removes a single & that precedes a word character; a doubled "&&", which shows a
            // literal ampersand, is left alone, e.g. "&File" gives "File" and "A&&B" stays "A&&B".
            Regex r = new Regex(@"(?<!&)&(?!&)(?=\w+)");
            return r.Replace(sInput, "");
        }

        /// <summary>
        /// Strips the colon ':' from the supplied string and returns the new string
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        public static string StripColon(string sInput)
        {
            // The empty-array TrimEnd removes trailing white space first, so "Name: " and "Name:"
            // both become "Name".
            return sInput.TrimEnd(new char[] { }).TrimEnd(new char[] { ':' });
        }


        /// <summary>
        /// Sets whether or not string gets strip default mnemonics flags
        /// if true then mnemonics are never stripped whether or not  the Ops.ForceMnemonic is specified
        /// if false then mnemonics get stripped if the Ops.ForceMnemonic is not specified
        /// </summary>
        public static bool DisableDefaultMnemonics
        {
            get { return _bDisableDefaultMnemonics; }
            set { _bDisableDefaultMnemonics = value; }
        }

        /// <summary>
        /// Formats the string based on the inputted language resource option flags
        /// </summary>
        /// <param name="sOutput"></param>
        /// <param name="opFlags"></param>
        /// <returns></returns>
        public static string FormatString(string sOutput, Ops opFlags)
        {
            // Mnemonics are stripped when StripMnemonic is set, or when DisableDefaultMnemonics is
            // on and ForceMnemonic is not; && binds tighter than ||, so StripMnemonic wins even
            // over ForceMnemonic.
            if (_bDisableDefaultMnemonics && !ContainsFlag(opFlags,Ops.ForceMnemonic) || ContainsFlag(opFlags,Ops.StripMnemonic))
            {
                sOutput = StripMnemonic(sOutput);
            }

            // Colon, dots and required marker are exclusive in this order, so AddColon|AddDots
            // yields only ":"; the footnote "**" is added only together with a colon, e.g. "Name"
            // with AddFootnoteAddColon gives "Name:**".
            if (ContainsFlag( opFlags,Ops.AddColon))
            {
                sOutput += ":";
                if (ContainsFlag( opFlags,Ops.AddFootnote))
                {
                    sOutput += "**";
                }
            }
            else if (ContainsFlag( opFlags, Ops.AddDots  ))
            {
                sOutput += "...";
            }
            else if ( ContainsFlag( opFlags,Ops.AddRequiredTab))
            {
                sOutput += " *";
            }

            // Question is checked before Exclamation and returns at once, so with both flags only
            // "?" is appended.
            if ( ContainsFlag( opFlags, Ops.Question))
            {
                return Question(sOutput);
            }

            if ( ContainsFlag( opFlags,Ops.Exclamation  ))
            {
                return Exclamation(sOutput);
            }

            return sOutput;
        }

        /// <summary>
        /// Formats the string with an exclamation
        /// </summary>
        /// <param name="sOutput"></param>
        /// <returns></returns>
        private static string Exclamation(string sOutput)
        {
            return sOutput + "!";
        }

        /// <summary>
        /// Formats the string with a question
        /// </summary>
        /// <param name="sOutput"></param>
        /// <returns></returns>
        private static string Question(string sOutput)
        {
            return sOutput + "?";
        }

        /// <summary>
        /// Checks if the flags option set is turned on for true or false.
        /// </summary>
        /// <param name="ops"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        private static bool ContainsFlag(Ops ops, Ops op)
        {
            // True only when every bit of op is set, so a combined value such as
            // StripMnemonicAddColon tests for both flags.
            return (ops & op) == op;
        }

        #endregion

        #region Lokup / Get Resource Strings

        /// <summary>
        /// Checks if the resource string to get has been declared in the custom strings resources
        /// </summary>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="sOutput"></param>
        /// <returns></returns>
        private static bool CustomGetString(string sParent, string sKey, out string sOutput)
        {
            try
            {
                sOutput = null;
                XPathDocument doc = null;
                XPathNavigator nav = null;
                XPathNodeIterator iter = null;

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;

                // The custom strings file is read once per resource culture: the list of named
                // parents and the global (empty-name) strings are cached, and a missing file leaves
                // both empty so later calls skip the file check.
                if (_lstParentStrings == null || _sCustomStringCulture != Global.CurrentResourceCultureName)
                {
                    _sCustomStringCulture = Global.CurrentResourceCultureName;
                    _sCustomStringPath = Path.Combine(Path.ConfigRootPath, "config");
                    // The culture folder name drops the dash, e.g. "en-US" gives
                    // config\enUS\customstrings.xml under the configuration root.
                    _sCustomStringPath = Path.Combine(_sCustomStringPath, Global.CurrentResourceCultureName.Replace("-", "") + @"\customstrings.xml");

                    _lstParentStrings = new List<string>();
                    _dictGlobalStrings = new Dictionary<string, string>();

                    if (System.IO.File.Exists(_sCustomStringPath))
                    {
                        using (XmlReader reader = XmlReader.Create(_sCustomStringPath, settings))
                            doc = new XPathDocument(reader);
                        nav = doc.CreateNavigator();
                        iter = nav.Select("/root/parent");
                        if (iter.Count > 0)
                        {
                            while (iter.MoveNext())
                            {
                                string sName = iter.Current.GetAttribute("name", "");
                                if (!string.IsNullOrEmpty(sName))
                                {
                                    // Parent names are stored lower-cased, so the membership test
                                    // below ignores case even though the later attribute compare
                                    // does not.
                                    _lstParentStrings.Add(sName.ToLower());
                                }
                            }
                        }
                        iter = nav.Select("/root/parent[@name='']/string");
                        if (iter.Count > 0)
                        {
                            while (iter.MoveNext())
                            {
                                string sLanguageKey = iter.Current.GetAttribute("languagekey", "");
                                string sDisplay = iter.Current.GetAttribute("display", "");
                                // Dictionary.Add throws on a duplicate key, and keys are
                                // lower-cased first, so two global entries differing only in case
                                // throw; the catch below then reports no custom string.
                                _dictGlobalStrings.Add(sLanguageKey.ToLower(), sDisplay);
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(sParent))
                    sParent = "";

                // The file is parsed again only for parents named in it, so dialogs without
                // overrides cost one list lookup instead of a file read.
                if (_lstParentStrings.Contains(sParent.ToLower()))
                {
                    using (XmlReader reader = XmlReader.Create(_sCustomStringPath, settings))
                        doc = new XPathDocument(reader);
                    nav = doc.CreateNavigator();
                    iter = nav.Select("/root/parent/string");

                    if (iter.Count > 0)
                    {
                        while (iter.MoveNext())
                        {
                            XPathNavigator parentNode = iter.Current.Clone();
                            parentNode.MoveToParent();
                            // This compare is case-sensitive, so a parent passed in different case
                            // from the file passes the list check but matches no entries and falls
                            // through to the global strings.
                            if (parentNode.GetAttribute("name", "") != sParent)
                                continue;

                            string sLanguageKey = iter.Current.GetAttribute("languagekey", "");
                            string sDisplay = iter.Current.GetAttribute("display", "");
                            if (sLanguageKey.ToLower() == sKey.ToLower())
                            {
                                sOutput = sDisplay;
                                return true;
                            }
                        }
                    }
                }

                // Global strings are consulted only after no dialog-specific override matched, so
                // a named parent entry wins over the empty-name entry for the same key.
                if (_dictGlobalStrings.ContainsKey(sKey.ToLower()))
                {
                    sOutput = _dictGlobalStrings[sKey.ToLower()];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                sOutput = null;
                return false;
            }

        }

        /// <summary>
        /// Gets a localized string
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="sParent"></param>
        /// <param name="sKey"></param>
        /// <param name="sOutput"></param>
        /// <returns></returns>
        private static bool CultureGetString(ResourceLib lib, string sParent, string sKey, out string sOutput)
        {
            // Traverse the resource style heirarchy
            // first grab the culture of the resource
            // while( resource manager for the current culture of the lib is not valid, pop off the trailing culture text)
            // get string from resource

            bool bFoundKey = false;
            bool bContinueRMable = true;
            sOutput = "";
            string sCurrentCultureName = Global.CurrentResourceCultureName;
            // Walks from the current resource culture toward its base until a manager yields the
            // key or GetBaseCulture returns "", e.g. en-IE, en-GB, en-US, then stop.
            while (!bFoundKey && bContinueRMable)
            {
                ResourceManager rm = GetRM(lib, sCurrentCultureName);

                if (rm == null)
                {
                    bContinueRMable = false;
                }
                else
                {
                    if (!RMGetString(rm, sParent, sKey, out sOutput))
                    {
                        // go here, if : (resource for specific culture not found or sKey resource not found)
                        sCurrentCultureName = GetBaseCulture(sCurrentCultureName);
                        continue;
                    }
                    bFoundKey = true;
                }
            }

            return bFoundKey;
        }

        /// <summary>
        /// A controlled Resource manager lookup, based on resource key indexing, and support for dot 
        /// net exception handling
        /// </summary>
        /// <param name="rm"></param>
        /// <param name="sParent">the namespace / dialog reference - used as a prefix look up key with the actuall sKey</param>
        /// <param name="sKey"></param>
        /// <param name="sOutput"></param>
        /// <returns></returns>
        private static bool RMGetString(ResourceManager rm, string sParent, string sKey, out string sOutput)
        {
            try
            {
                if (rm == null)
                {
                    sOutput = null;
                    return false;
                }

                if (string.IsNullOrEmpty(sParent))
                {
                    sOutput = rm.GetString(sKey, System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {

                    // With a parent, the key "parent_key" is tried first so a dialog can carry its
                    // own wording, then the plain key; e.g. parent "frmTimeLog" and key "OK" try
                    // "frmTimeLog_OK" and then "OK".
                    sOutput = rm.GetString(sParent + "_" + sKey, System.Globalization.CultureInfo.CurrentCulture);

                    if(string.IsNullOrEmpty(sOutput))
                        sOutput = rm.GetString(sKey, System.Globalization.CultureInfo.CurrentCulture);
                }

                // An empty resource value is treated as not found, so it lets the caller fall back
                // to a base culture instead of displaying nothing.
                if (string.IsNullOrEmpty(sOutput))
                {
                    sOutput = null;
                    return false;
                }

                return true;
            }
            catch (Exception exc)
            {
                // The inner exception is rethrown when present so callers see the underlying
                // resource failure rather than its wrapper.
                if (exc.InnerException != null)
                    throw exc.InnerException;
                else
                    throw exc;
            }
        }


        private static Assembly _Assembly
        {
            get
            {
                if (__Assembly == null)
                {
                    // An instance is created only to reach its type's assembly, which holds the
                    // compiled resources.
                    Strings s = new Strings();
                    
                    __Assembly = s.GetType().Assembly;
                }
                return __Assembly;
            }
        }

        private static Assembly __Assembly;

        #endregion

        #region ResourceManager logic

        /// <summary>
        /// constructs a fully qualified resource name (path + culture sub directories) + Resource base name
        /// </summary>
        /// <param name="sResourceName"></param>
        /// <param name="sCultureName"></param>
        /// <returns></returns>
        private static string GetBaseResourceNameForCulture(string sResourceName, string sCultureName)
        {
            if (sCultureName != "en-US")
            {
                sResourceName = sCultureName.Replace("-", "") + "." + sResourceName;
            }
            // Resource base names always begin with this root; en-US uses the root set directly,
            // others are prefixed by the culture without its dash, e.g. "fr-CA" and
            // "commonstrings" give "DG.Resources.frCA.commonstrings".
            sResourceName = "DG.Resources." + sResourceName;
            return sResourceName;
        }

        /// <summary>
        /// Loads a resource manager for the given culture, backing up to en-US when the culture's resources are missing
        /// </summary>
        /// <param name="sCultureName"></param>
        /// <param name="sResourceBaseName"></param>
        /// <returns></returns>
        private static ResourceManager LoadRm(string sCultureName, string sResourceBaseName)
        {
            // The probe below is meant to force the named resource set to load; if it throws, the
            // en-US set is used instead, so a culture with no compiled resources still answers in
            // English.
            ResourceManager rm = new ResourceManager(GetBaseResourceNameForCulture(sResourceBaseName, sCultureName), _Assembly);
            try
            {
                //test for existince of culture
                rm.GetString("");
            }
            catch
            {
                //backup to en-US
                rm = new ResourceManager(GetBaseResourceNameForCulture(sResourceBaseName, "en-US"), _Assembly);
            }
            // Keys are matched without regard to case, so "Save" and "SAVE" find the same
            // resource.
            rm.IgnoreCase = true;
            return rm;
        }

        /// <summary>
        /// gets a base culture for when no string resources are found, and you need to back up a level
        /// </summary>
        /// <param name="sCurrentCulture"></param>
        /// <returns></returns>
        private static string GetBaseCulture(string sCurrentCulture)
        {
            // Resx files do not support all valid .Net cultures, especiall en-IE and en-CA, and their subcultures
            // that are available through CultureInfo methods, UK and IE strings are different
            switch (sCurrentCulture)
            {
                // en-IE is tried against en-GB before en-US, so Irish lookups see British wording;
                // en-GB then falls to en-US by the rule below, giving en-IE, en-GB, en-US.
                case "en-IE":
                    return "en-GB";
                default:
                    break;
            }

            // Any other English culture falls back to en-US; a non-English culture, or en-US
            // itself, returns "", which makes GetRM return null and ends the lookup walk in
            // CultureGetString.
            if (sCurrentCulture.StartsWith("en") && !sCurrentCulture.Contains("en-US"))
                return "en-US";
            else
                return "";
        }
        private static System.Collections.Generic.Dictionary<string, ResourceManager> _dctCommonRM = new Dictionary<string, ResourceManager>();
        private static System.Collections.Generic.Dictionary<string, ResourceManager> _dctMessageRM = new Dictionary<string, ResourceManager>();
        private static System.Collections.Generic.Dictionary<string, ResourceManager> _dctErrorRM = new Dictionary<string, ResourceManager>();
        private static bool _bDisableDefaultMnemonics = false;

        /// <summary>
        /// gets a resource manager for the currently culture
        /// also loads the base culture for sparcely populated resource files
        /// </summary>
        /// <param name="enResourceLib"></param>
        /// <returns></returns>
        private static ResourceManager GetRM(ResourceLib enResourceLib)
        {
            return GetRM(enResourceLib, Global.CurrentResourceCultureName);
        }

        /// <summary>
        /// gets a resource manager for the given culture
        /// </summary>
        /// <param name="enResourceLib"></param>
        /// <param name="sCurrentCulture"></param>
        /// <returns></returns>
        private static ResourceManager GetRM(ResourceLib enResourceLib, string sCurrentCulture)
        {
            // An empty culture yields no manager; this is how CultureGetString learns the fallback
            // chain has ended.
            if (string.IsNullOrEmpty(sCurrentCulture))
                return null;

            switch (enResourceLib)
            {
                case ResourceLib.commonstrings:
                    //check if key is there first
                    if (!_dctCommonRM.ContainsKey(sCurrentCulture))
                    {
                        // Managers are cached per culture and library and never replaced, so
                        // repeated lookups after a culture change reuse what was loaded first.
                        _dctCommonRM.Add(sCurrentCulture, LoadRm(sCurrentCulture, enResourceLib.ToString()));
                    }
                    return _dctCommonRM[sCurrentCulture];

                case ResourceLib.messagestrings:
                    //check if key is there first
                    if (!_dctMessageRM.ContainsKey(sCurrentCulture))
                    {
                        _dctMessageRM.Add(sCurrentCulture, LoadRm(sCurrentCulture, enResourceLib.ToString()));
                    }
                    return _dctMessageRM[sCurrentCulture];

                case ResourceLib.errorstrings:
                    //check if key is there first
                    if (!_dctErrorRM.ContainsKey(sCurrentCulture))
                    {
                        _dctErrorRM.Add(sCurrentCulture, LoadRm(sCurrentCulture, enResourceLib.ToString()));
                    }
                    return _dctErrorRM[sCurrentCulture];

                default:
                    return null;
            }
        }


        /// <summary>
        /// Reloads all the resource managers
        /// </summary>
        public static void ResetRM()
        {
            // Preloads the three libraries for the current culture; managers cached earlier for
            // other cultures stay in their dictionaries.
            GetRM(ResourceLib.commonstrings);
            GetRM(ResourceLib.messagestrings);
            GetRM(ResourceLib.errorstrings);
        }
        #endregion

        #region local ivars for caching

        private static Dictionary<string, CultureInfo> _SpecificCultures = new Dictionary<string,CultureInfo>();
        private static Dictionary<string, string> _dctMissingKeys = new Dictionary<string, string>();
        private static string _sCustomStringPath = "";
        private static List<string> _lstParentStrings = null;
        private static string _sCustomStringCulture = null;
        private static Dictionary<string, string> _dictGlobalStrings = null;

        #endregion
    }
}
