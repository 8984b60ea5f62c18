/*
 * Turns an unsupported-reason string into localized text. Recognised reasons get the general "not
 * supported" label followed by a detail label in parentheses. Everything else gets the general
 * label alone.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Globalization;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Converters
{
    public class UnsupportedReasonToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null values, non-string values and unrecognised reason strings all fall through to
            // the plain label at the end.
            if (value != null && value is string	)
            {
                string unsupportedReason = (string)value;

                // Matching is exact, case-sensitive string equality, so a reason differing only in
                // case is treated as unknown.
                if (unsupportedReason == "UnsupportedCodecs")
                {
                    // The "{0} ({1})" layout is fixed in code rather than taken from resources, so
                    // every language gets the same parenthesised form.
                    return String.Format("{0} ({1})", Language.___NotSupported, Language.___UnsupportedCodecs);
                }

                if (unsupportedReason == "NoAudioChannels")
                {
                    // NoAudioChannels has no detail label and produces the same text as an unknown
                    // reason.
                    return Language.___NotSupported;
                }

                if (unsupportedReason == "VideoStreamUnsupported")
                {
                    return String.Format("{0} ({1})", Language.___NotSupported, Language.___UnsupportedVideoProperties);
                }

                if (unsupportedReason == "InvalidAudioDecoder")
                {
                    return String.Format("{0} ({1})", Language.___NotSupported, Language.___InvalidAudioDecoder);
                }

                if (unsupportedReason == "DrmVideo")
                {
                    return String.Format("{0} ({1})", Language.___NotSupported, Language.___DRMLabel);
                }

                if (unsupportedReason == "HasAC3Audio")
                {
                    return String.Format("{0} ({1})", Language.___NotSupported,Language.___AC3Label2);
                }
            }
            
            return Language.___NotSupported;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
