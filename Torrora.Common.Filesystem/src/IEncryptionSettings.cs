namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// Lets callers ask whether content and media objects should be encrypted, as two separate
	/// switches.
	/// </summary>
	public interface IEncryptionSettings
	{
		/// <summary>
		///     Gets whether or not content encryption is turned on or off.
		/// </summary>
		bool IsEncryptionOn { get; }

		/// <summary>
		///     Gets whether or not encryption is enabled for media objects.
		/// </summary>
		bool IsMediaEncryptionOn { get; }
	}
}
