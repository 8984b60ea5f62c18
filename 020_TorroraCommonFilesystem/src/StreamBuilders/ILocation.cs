namespace Torrora.Common.Filesystem.StreamBuilders
{
	/// <summary>
	/// A source that can supply a stream builder, with a name for display.
	/// </summary>
	public interface ILocation
	{
		IStreamBuilder StreamBuilder { get; }

		string FriendlyName { get; }

		bool IsTransformable { get; }
	}
}
