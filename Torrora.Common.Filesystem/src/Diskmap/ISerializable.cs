using System;

namespace Torrora.Common.Filesystem.Diskmap
{
	// Summary:
	//   Indicates that a class can be serialized.
	public interface ISerializable
	{
		/// <summary>
		/// Lower-case member names are required by implementers and must not be renamed.
		/// </summary>
		void serialize(JavaBinaryWriter dataOutputStream);
		void deSerialize(BoundedDataInputStream dataInputStream);
		/// <summary>
		/// GetHashCode and Equals are listed so implementers compare by content.
		/// </summary>
		int GetHashCode();
		Boolean Equals(Object obj);
	}
}
