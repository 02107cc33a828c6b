namespace ProjNet.Converters.WellKnownText
{
    /// <summary>
    /// Kinds of tokens read from Well-Known-Text.
    /// </summary>
    internal enum TokenType
    {
        /// <summary>
        /// Member order fixes the values, starting with Word = 0.
        /// </summary>
        Word,
        Number,
        Eol,
        Eof,
        Whitespace,
        Symbol
    }
}
