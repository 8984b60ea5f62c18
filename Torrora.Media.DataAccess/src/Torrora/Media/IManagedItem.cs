using Torrora.Common.Filesystem;

namespace Torrora.Media
{
	/// <summary>
	/// Interface for accessing items that are managed by the MML
	/// </summary>
	public interface IManagedItem
	{
		/// <summary>
		/// The source use to identify this item
		/// </summary>
		/// <value>
		/// <see cref="IFullPath"/> that identifies this item
		/// </value>
		IFullPath FilePath { get; }

		/// <summary>
		/// The size of this item in bytes
		/// </summary>
		/// <value>
		/// The size of this item, specified in bytes
		/// </value>
		long FileSize { get; set; }
	}
}
