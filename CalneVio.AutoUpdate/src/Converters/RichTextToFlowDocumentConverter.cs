/*
 * Turns a bound RTF string into a FlowDocument with clickable links. Convert first swaps each
 * "/newline" token for the RTF \line control word and loads the text as RTF. It then scans the
 * loaded text with FindUrlFromPosition to collect URL ranges, before wrapping each one in a
 * Hyperlink whose click opens the address through the shell. The converter parameter colours the
 * links if it is a Brush, and every block is left-aligned. A null value gives null. A failure
 * during loading or linking is logged, and the document built so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace CalneVio.AutoUpdate.Converters
{
    public class RichTextToFlowDocumentConverter : IValueConverter
    {
        #region Constructors

        #endregion Constructors

        #region Events

        #endregion Events

        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var document = new FlowDocument();
                document.PagePadding = new Thickness(0, 0, 3, 3);

                var documentText = value.ToString();
                // The trailing space ends the \line control word, so the text that follows is not
                // read as part of it.
                documentText = documentText.Replace("/newline", "\\line ");

                using (var memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(documentText)))
                {
                    var textRange = new TextRange(document.ContentStart, document.ContentEnd);

                    try
                    {
                        textRange.Load(memoryStream, DataFormats.Rtf);

                        // find all urls
                        var urls = new Dictionary<TextPointer, TextPointer>();
                        TextPointer lastPosition = document.ContentStart;
                        TextPointer startPointer = null;
                        TextPointer endPointer = null;
                        // Each search resumes at the previous URL's end, so URLs are found in
                        // document order and none twice. All ranges are collected before any
                        // Hyperlink changes the document.
                        while (FindUrlFromPosition(lastPosition, out startPointer, out endPointer))
                        {
                            urls.Add(startPointer, endPointer);
                            lastPosition = endPointer;
                        }

                        // convert url to hyperlinks
                        foreach (var pointers in urls.Keys)
                        {
                            var urlEnd = urls[pointers];
                            var link = new Hyperlink(pointers, urlEnd);
                            var range = new TextRange(pointers, urlEnd);
                            // new Uri throws on text that is not an absolute URI. That exception
                            // lands in the catch below and leaves any later URLs unlinked.
                            link.NavigateUri = new Uri(range.Text);
                            link.Click += OnClickedLink;
                            // A parameter that is not a Brush gives null here.
                            link.Foreground = parameter as Brush;
                        }

                        foreach (var block in document.Blocks)
                        {
                            block.TextAlignment = TextAlignment.Left;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The document is still returned, with whatever content was loaded before
                        // the failure.
                        Logger.Log.Error("Error converting rich text document to flow document: " + ex.Message);
                    }
                }

                return document;
            }

            return null;
        }

        private static void OnClickedLink(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            if (null != link)
            {
                // This hands the address to the shell, which opens it with the default handler.
                System.Diagnostics.Process.Start(link.NavigateUri.ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Finds the next url after the given position
        /// </summary>
        /// <param name="position">Text pointer</param>
        /// <param name="startPointer">Resulting start pointer</param>
        /// <param name="endPointer">Resulting end pointer</param>
        /// <returns>True if a url is found</returns>
        private static bool FindUrlFromPosition(TextPointer position, out TextPointer startPointer, out TextPointer endPointer)
        {
            // The loop walks context positions forward and tests each text run. Only the first URL
            // in a run is taken, and later ones are found when the caller resumes from the end
            // pointer. A URL split across runs, for example by formatting, cannot match as a
            // whole.
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string text = position.GetTextInRun(LogicalDirection.Forward);

                    if (_urlRegex.IsMatch(text))
                    {
                        Match match = _urlRegex.Match(text);

                        startPointer = position.GetPositionAtOffset(match.Index);
                        endPointer = startPointer.GetPositionAtOffset(match.Length);

                        // \S* swallows a sentence's closing period. If the run text before the end
                        // pointer ends with ".", the end moves back one character so the period
                        // stays outside the link.
                        if (endPointer.GetTextInRun(LogicalDirection.Backward).EndsWith("."))
                            endPointer = startPointer.GetPositionAtOffset(match.Length - 1);

                        return true;
                    }

                    position = position.GetNextContextPosition(LogicalDirection.Forward);
                }
                else
                {
                    position = position.GetNextContextPosition(LogicalDirection.Forward);
                }
            }

            startPointer = null;
            endPointer = null;

            return false;
        }

        #endregion Methods

        #region Properties

        #endregion Properties

        #region Fields

        /// <summary>
        /// The pattern matches http or https, a host with no slash or whitespace, a dot and two to
        /// four letters, then an optional slash and any run of non-space characters.
        /// </summary>
        private static readonly Regex _urlRegex = new Regex(@"https?\://[^/\s]+\.[A-Za-z]{2,4}/?\S*", RegexOptions.Compiled);

        #endregion Fields

        #region Interfaces

        #endregion Interfaces

        #region Classes

        #endregion Classes
    }
}
