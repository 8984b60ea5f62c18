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
		// Name the DFTP file system (CalneVio.Services.FileSystem) uses for a valid path.
		DFTP = Valid,
		// Name the media hub (Torrora.Media) uses.
		Success = Valid,
		// Name the media sources (Torrora.Media.Source) use.
		Ok = Valid
	}
}
