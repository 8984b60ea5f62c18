using System.Drawing;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Images.Model
{
    /// <summary>
    /// A model class to represent Image file
    /// </summary>
	public class ImageFile
	{
		/// <summary>
		/// Holds no state; only the default constructor exists.
		/// </summary>
		public ImageFile()
		{
		}
	}
}
