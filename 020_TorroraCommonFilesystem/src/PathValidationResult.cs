namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// Valid is zero, so a default value counts as valid.
	/// </summary>
	public enum PathValidationResult
	{
		Valid = 0,
		OutOfBounds = 1,
		UnsupportedFormat = 2
	}
}
