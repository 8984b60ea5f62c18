namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// Valid is zero, so a default value counts as valid.
	/// </summary>
	public enum PathValidationResult
	{
		Valid = 0,
		OutOfBounds = 1,
		UnsupportedFormat = 2,
		// Name the DFTP file system (046) uses for a valid path.
		DFTP = Valid,
		// Name the media hub (054) uses.
		Success = Valid,
		// Name the media sources (060) use.
		Ok = Valid
	}
}
