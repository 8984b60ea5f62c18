/*
 * Media extensions are stored without a dot, so ExtensionDot + Png yields ".png".
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
	[CoverageExclude]
	public static class ConstantFileExtensions
	{
		public const string ExtensionDot = ".";

        // Media
        public const string Png = "png";
        /// <summary>
        /// The underscore is needed because a C# identifier cannot begin with a digit.
        /// </summary>
        public const string _3gp = "3gp";
        public const string Asf = "asf";
        public const string Wmv = "wmv";
        public const string Avi = "avi";
	}
}
