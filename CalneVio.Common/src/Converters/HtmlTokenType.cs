using System;
using System.Diagnostics.CodeAnalysis;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Html subsets tokens recognized by HtmlLexer
    /// </summary>
    internal enum HtmlTokenType
    {
        /// <summary>
        /// Token kinds for the limited HTML subset the lexer reads; EOF ends token reading.
        /// </summary>
        OpeningTagStart, // "<sometext"
        ClosingTagStart, // "</"
        TagEnd, // ">"
        EmptyTagEnd, // "/>"
        EqualSign, // "="
        Name, // String (enclosed in ' or " if contains delimiters)
        Atom, // String containing symbols from HtmlLexer.AtomDelimiters set. Cannot be quoted.
        Text, // Any text set between tags
        Comment,
        EOF // End of file reached
    }
}
