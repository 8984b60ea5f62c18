namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	/// Cut means move and Copy means duplicate on paste.
	/// </summary>
	public enum DropEffect
	{
		None = 0,
		Cut = 1,
		Copy = 2,
		// Name the Documents feature (CalneVio.Documents) uses.
		Move = Cut
	}
}
