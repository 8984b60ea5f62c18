using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Graphics;
using CalneVio.Media.Util;
using CalneVio.Common.Utils;
using CalneVio.Common.Logging;
using CalneVio.Media.ViewModel.VisualMedia;
using Torrora.Media.ExceptionData;
using Torrora.Media.Image;
using Torrora.Media.Sync;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Media.Util.Image;

namespace CalneVio.Media.Converters
{
	/// <summary>
	/// Enum used to denote the "type" of a list of files
	/// used to simplify the different document types to a smaller
	/// finite set
	/// </summary>
	public enum DocTypeFamily
	{
		/// <summary>
		/// Explicit values keep each family's number fixed if members are added or reordered, so
		/// stored or compared numbers keep their meaning.
		/// </summary>
		Doc = 0,
		Xls = 1,
		Ppt = 2,
		Txt = 3,
		Pdf = 4,
	}
}
