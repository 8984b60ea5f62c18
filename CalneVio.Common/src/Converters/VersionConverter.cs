/*
 * Formats a Version or string into the localized about-version message for one-way binding; null
 * or any other type converts to null, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Converters
{
	public class VersionConverter : IValueConverter
	{
		public string MessageString { get; set; }

		public VersionConverter()
		{
			MessageString = Resources.Language.AboutVersion;
		}

		public object Convert(Object o, Type type, Object parameter, CultureInfo culture)
		{
			if (o != null && o is Version)
			{
				Version version = o as Version;
				// The value fills placeholder {0} if MessageString has one.
				return String.Format(MessageString, version);
			}
			else if (o != null && o is String)
			{
				String str = o as String;
				return String.Format(MessageString, str);
			}
			else
			{
				return null;
			}
		}

		public object ConvertBack(Object o, Type type, Object parameter, CultureInfo culture)
		{
			// Not supported
			throw new NotSupportedException();
		}
	}
}
