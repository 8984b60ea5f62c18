using System.Drawing;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Images.Utilities
{
	/// <summary>
	/// Size queries for pictures that can be answered without creating the scaled file.
	/// </summary>
	public interface IImageInfo
	{
		/// <summary>
		/// Retrieves the size (in bytes) of the image that would be created when resizing a file based on parameters.
		/// </summary>
		/// <param name="filePath">The path to the source image.</param>
		/// <param name="width">The target width.</param>
		/// <param name="height">The target height.</param>
		/// <returns>The size (in btyes) of the image that would be generated when resizing the source image with the given a target width and height. Returns 0 when unable to retrieve size of source image.</returns>
		long EstimateScaledImageSize(IFilePath filePath, int width, int height);

		/// <summary>
		/// Retrieves the size (in bytes) of the image that would be created when resizing a file based upon the sources' size and dimensions.
		/// </summary>
		/// <param name="filePath">The path to the source image.</param>
		/// <param name="sourceSizeInBytes">The source (original) size in bytes.</param>
		/// <param name="sourceDimensions">The source (original) size in dimentions.</param>
		/// <param name="targetDimensions">The target (new) size in dimentions.</param>
		/// <returns>The size (in btyes) of the image that would be generated when resizing the source image with the given a target width and height. Returns 0 when unable to retrieve size of source image.</returns>
		long EstimateScaledImageSize(IFilePath filePath, long sourceSizeInBytes, Size sourceDimensions, Size targetDimensions);

		/// <summary>
		/// Retrieves the dimensions (width and height) of an image.
		/// </summary>
		/// <param name="filePath">The path to the image.</param>
		/// <returns>A Size object.</returns>
		Size GetImageDimension(IFilePath filePath);

		/// <summary>
		/// Indicates whether an image is a JPEG or not.
		/// </summary>
		/// <param name="filePath">The image path.</param>
		/// <returns>True if the image is a Jpeg, false otherwise.</returns>
		bool IsJpgFile(IFilePath filePath);
	}
}
