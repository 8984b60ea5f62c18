/*
 * Relative paths of the video tour files; the verbatim literals keep each backslash as written.
 */
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Common.Constants
{
    [CoverageExclude]
    public static class VideoTourConstants
    {
        public const string Welcome = @"VideoTour\Welcome.swf";
        public const string TakeTheTour = @"VideoTour\TakeTheTour.swf";
    } 
}
