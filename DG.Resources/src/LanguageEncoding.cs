namespace DG.Resources
{
    /// <summary>
    /// Selections of flags to indicate how to format log strings
    /// </summary>
    /// <remarks>these are used by the Strings class in the String Localization Resource library, and they determine how string resources are formatted</remarks>
    [System.Flags]
    public enum Ops
    {
        /// <summary>
        /// no ops flags
        /// </summary>
        None = 0,

        /// <summary>
        /// strip mnemonics [&amp;]
        /// </summary>
        StripMnemonic = 1,

        /// <summary>
        /// add required tab, " *";
        /// </summary>
        AddRequiredTab = 2,

        /// <summary>
        /// strip mnemonic and add required tab
        /// </summary>
        StripMnemonicAddRequiredTab = 3,

        /// <summary>
        /// append colon ':' to end of string
        /// </summary>
        AddColon = 4,

        /// <summary>
        /// strip mnemonic and add colon
        /// </summary>
        StripMnemonicAddColon = 5,

        /// <summary>
        /// Add "..." to the end of a string
        /// </summary>
        AddDots = 8,

        /// <summary>
        /// Strip Mnemonic and add "..." to the end of a string
        /// </summary>
        StripMnemonicAddDots = 9,

        /// <summary>
        /// sets a flag to indicate that the string is a footnoted string, so that the "**" memonic can be added later after the localization layer
        /// </summary>
        AddFootnote = 16,

        /// <summary>
        /// Strip Mnemonic and set add footnote flag
        /// </summary>
        StripMnemonicAddFootnote = 17,

        /// <summary>
        /// add colons to localization strings footnotes, a resource string can use this tag to set the footnote ops flag and then be included in a message etc, and the colon can be added with this op flag.
        /// </summary>
        AddFootnoteAddColon = 20,

        /// <summary>
        /// strip mnemonics, add footnote flag, and add colon after the "**"
        /// </summary>
        StripMnemonicAddFootnoteAddColon = 21,

        /// <summary>
        /// add a cquestion suffix '?' to the end of a string
        /// </summary>
        Question = 32,

        /// <summary>
        /// add an exclamation point '!' to the end of a string
        /// </summary>
        Exclamation = 64,

        /// <summary>
        /// forces mnemonics to stay in the stirng
        /// </summary>
        ForceMnemonic = 128,
    }

    /// <summary>
    /// a list of enumerations that represent modules in the system that can look up and internationalize strings.
    /// </summary>
    public enum Modules
    {
        /// <summary>
        /// The message module
        /// </summary>
        MESSAGES = 0,
        /// <summary>
        /// The test module to test internationalization
        /// </summary>
        TEST = 1
    }
}
