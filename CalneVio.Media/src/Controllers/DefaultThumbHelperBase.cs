using System.Windows.Media.Imaging;

using Torrora.Common.Filesystem;

namespace CalneVio.Media.Controllers
{
	/// <summary>
	/// DefaultThumbHelperBase
	/// </summary>
	internal class DefaultThumbHelperBase
	{
		#region Fields (1)

		/// <summary>
		/// Default thumb overlay for video files
		/// </summary>
		protected readonly BitmapImage _defaultThumbImage;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="defaultThumbImage">BitmapImage</param>
		internal DefaultThumbHelperBase( BitmapImage defaultThumbImage )
		{
			// The image is held as given and handed back unchanged for every file, so one instance
			// can be shared across all items.
			_defaultThumbImage = defaultThumbImage;
		} //DefaultThumbHelperBase

		#endregion Constructors
		#region Methods (1)

		// Public Methods (1) 

		/// <summary>
		/// GetDefaultThumb
		/// </summary>
		/// <param name="filePath">IFilePath</param>
		/// <returns>BitmapImage</returns>
		internal virtual BitmapImage GetDefaultThumb( IFilePath filePath )
		{
			// The base ignores the path; subclasses override this to decide per file whether a
			// default thumbnail applies.
			return _defaultThumbImage;
		}

		#endregion Methods
	}
}
