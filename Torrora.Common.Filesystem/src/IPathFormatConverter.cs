namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Utility object for converting paths from internal representation to an external representation
	///     and vice versa.
	/// </summary>
	public interface IPathFormatConverter
	{
		/// <summary>
		///     Converts an internal path representation to an external one.
		/// </summary>
		/// <param name="path">
		///     A path to convert to an external format.
		/// </param>
		/// <returns>
		///     Converted path, or <see cref="string.Empty" /> if path is null.
		/// </returns>
		string ConvertTo(string path);

		/// <summary>
		///     Converts an external path representation to an internal one.
		/// </summary>
		/// <param name="path">
		///     A path to convert to an internal format.
		/// </param>
		/// <returns>
		///     Converted path, or <see cref="string.Empty" /> if path is null.
		/// </returns>
		string ConvertBack(string path);
	}
}
