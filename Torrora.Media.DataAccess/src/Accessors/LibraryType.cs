namespace Torrora.Media.DataAccess.Accessors
{
	/// <summary>
	/// This class has a string constants of Library types. Use these string constants to specify Library types when instantiating the accessors.
	/// </summary>
	public static class LibraryType
	{
		/// <summary>
		/// Library type for items that have no specific Library type
		/// </summary>
		public const string Generic = "Generic";

		/// <summary>
		/// Library type for Document items (<seealso cref="DocumentInfo"/>)
		/// </summary>
		public const string Documents = "Documents";

		/// <summary>
		/// Library type for Music items (<seealso cref="MusicInfo"/>)
		/// </summary>
		public const string Music = "Music";

		/// <summary>
		/// Library type for Picture items (<seealso cref="PictureInfo"/>)
		/// </summary>
		public const string Pictures = "Pictures";

		/// <summary>
		/// Library type for Video items (<seealso cref="VideoInfo"/>)
		/// </summary>
		public const string Videos = "Videos";
	}
}
