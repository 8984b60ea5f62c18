using System.Linq;
using System.Windows.Media.Imaging;

using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;

namespace CalneVio.Media.Controllers.Docs
{
	/// <summary>
	/// DefaultThumbHelperDocs
	/// Provides helpers methods based on the defaultThumb file to use.
	/// </summary>
	internal class DefaultThumbHelperDocs : DefaultThumbHelperBase
	{
		#region Constructors (1)

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="defaultThumbImage">defaultThumb image</param>
		internal DefaultThumbHelperDocs( BitmapImage defaultThumbImage ) : base( defaultThumbImage )
		{
		} //DefaultThumbHelperDocs

		#endregion Constructors
		#region Methods (1)

		// Public Methods (1) 

		/// <summary>
		/// GetDefaultThumb
		/// </summary>
		/// <param name="filePath">IFilePath</param>
		/// <returns>BitmapImage</returns>
		internal override BitmapImage GetDefaultThumb( IFilePath filePath )
		{
			// A supported document extension returns null, so only unsupported files get the
			// default image. The comparer already ignores case, so ToUpperInvariant has no effect
			// on the match.
			if ( ConstantFileExtensions.SupportedDocsExtensions.Contains( filePath.FileExtension.ToUpperInvariant(), System.StringComparer.OrdinalIgnoreCase ) ) return null;
			return _defaultThumbImage;
		} //GetDefaultThumb

		#endregion Methods
	}
}
