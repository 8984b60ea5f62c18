/*
 * Turns a bound plain-text string into a FlowDocument with clickable links. It follows the
 * rich-text converter's steps but loads the text as DataFormats.Text, has no "/newline"
 * substitution, and sets font size 13 on every block. URL ranges are collected first, then wrapped
 * in Hyperlinks that open the address through the shell and take the converter parameter as their
 * brush when it is a Brush. A null value gives null. An error is logged and the partly built
 * document is returned.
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
    public class TextToFlowDocumentConverter : IValueConverter
    {
        /// <summary>
        /// Unlike the rich-text converter's pattern, the host part here excludes only '/', so it
        /// may contain spaces and a match can run across words.
        /// </summary>
        private static readonly Regex _urlRegex = new Regex(@"https?\://[^/]+\.[A-Za-z]{2,4}/?\S*", RegexOptions.Compiled);

        static void OnClickedLink(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            if (null != link)
            {
                // This hands the address to the shell, which opens it with the default handler.
                System.Diagnostics.Process.Start(link.NavigateUri.ToString());
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var document = new FlowDocument();
                document.PagePadding = new Thickness(0, 0, 3, 3);

                var documentText = value.ToString();

                using (var memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(documentText)))
                {
                    var textRange = new TextRange(document.ContentStart, document.ContentEnd);

                    try
                    {
                        textRange.Load(memoryStream, DataFormats.Text);

                        // find all urls
                        var urls = new Dictionary<TextPointer, TextPointer>();
                        TextPointer lastPosition = document.ContentStart;
                        TextPointer startPointer = null;
                        TextPointer endPointer = null;
                        // Each search resumes at the previous URL's end, so URLs are found in
                        // order and none twice. Collecting them all first keeps the search off the
                        // Hyperlinks created below.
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
                            // Text that is not an absolute URI throws here. The catch below then
                            // leaves any later URLs unlinked.
                            link.NavigateUri = new Uri(range.Text);
                            link.Click += OnClickedLink;
                            link.Foreground = parameter as Brush;
                        }

                        foreach (var block in document.Blocks)
                        {
                            block.TextAlignment = TextAlignment.Left;
                            // The size is in device-independent units and is set after loading, so
                            // it replaces whatever the load produced for each block.
                            block.FontSize = 13.0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error("Error converting rich text document to flow document: " + ex.Message);
                    }
                }

                return document;
            }

            return null;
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
            // Only the first URL in each text run is taken. The caller finds the rest by resuming
            // from the returned end pointer.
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

                        // If the match swallowed a closing period, the end moves back one
                        // character so the period stays plain text.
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

        #endregion
    }
}
