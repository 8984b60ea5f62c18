/*
 * Holds an image width and height compared by value. Equals and both operators match when both
 * fields are equal, and GetHashCode agrees with them.
 */
namespace Torrora.Common.Filesystem.Shell
{
	public struct ImageDimensions
	{
		public int Width;

		public int Height;

		public override bool Equals(object obj)
		{
			if (!(obj is ImageDimensions)) return false;

			var other = (ImageDimensions) obj;
			return (Height == other.Height) && (Width == other.Width);
		}

		public static bool operator ==(ImageDimensions one, ImageDimensions other)
		{
			return ((one.Height == other.Height) && (one.Width == other.Width));
		}

		public static bool operator !=(ImageDimensions one, ImageDimensions other)
		{
			return !(one == other);
		}

        public override int GetHashCode()
        {
		    unchecked
		    {
		        // Combines the fields with 17 and 23 and wraps on overflow. For example, Width 2
		        // and Height 3 give (17*23+2)*23+3 = 9042.
		        int hashCode = 17;
		        hashCode = hashCode * 23 + Width.GetHashCode();
		        hashCode = hashCode * 23 + Height.GetHashCode();
                return hashCode;
		    }
		}
	}
}
