/*
 * Wraps a library id as a long whose file-name form is lowercase hexadecimal without prefix, which
 * TryParse reads back using invariant culture.
 */
using Torrora.Media.Common;

namespace Torrora.Media
{
	public class IntegerLibraryId : IntegerMediaId
	{
		public IntegerLibraryId(long id)
			: base(id)
		{ }

		public static explicit operator IntegerLibraryId(long id)
		{
			return new IntegerLibraryId(id);
		}

		public string ToFileNameString()
		{
			return string.Format("{0:x}", _id);
		}

		public static bool TryParse(string libraryIdString, out IntegerLibraryId libraryId)
		{
			libraryId = null;
			long libId;
			// HexNumber accepts no 0x prefix or sign, so "ff" gives 255 and "0xff" fails, while
			// "ffffffffffffffff" gives -1, matching what ToFileNameString writes for -1.
			if (long.TryParse(libraryIdString, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out libId))
			{
				libraryId = new IntegerLibraryId(libId);
				return true;
			}
			return false;
		}
	}
}
