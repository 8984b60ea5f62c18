namespace CalneVio.Common.Constants
{
  /// <summary>
  /// Defined Transition Constants used for animations across the application.
  /// </summary>
  public static class TransitionConstants
  {
    /// <summary>
    /// Horizontal Home to media text shift
    /// </summary>
    public const double HorizontalHomeToMediaTextShift = 13;

    /// <summary>
    /// Time when the Visual Brush for the Wire frame shows up
    /// </summary>
    public const double HorizontalWireframeOutEndTime = 0.52;

    /// <summary>
    /// Start Time when the Visual a Brush for the Wire frame shows up
    /// </summary>
    public const double HorizontalWireframeInStartTime = 0.48;

    /// <summary>
    /// End Time when the Visual a Brush for the Wire frame shows up
    /// </summary>
    public const double HorizontalWireframeInEndTime = 1;

    /// <summary>
    /// Position of the Brush when Visible
    /// </summary>
    public const double HorizontalWireframeInXStart = -100;

    /// <summary>
    /// Position of the Brush when faded
    /// </summary>
    public const double HorizontalWireframeOutXEnd = 100;

    /// <summary>
    /// The y begin time media content slide in
    /// </summary>
    public static double YBeginTimeMediaContentSlideIn = 0.55;

    /// <summary>
    /// The y end time media content slide in
    /// </summary>
    public static double YEndTimeMediaContentSlideIn = 1.0;

    /// <summary>
    /// The y start position media content slide in
    /// </summary>
    public static double YStartPositionMediaContentSlideIn = -25.0;

    /// <summary>
    /// The y end position media content slide in
    /// </summary>
    public static double YEndPositionMediaContentSlideIn = 0.0;

    /// <summary>
    /// The wire frame fade in
    /// </summary>
    public static double EndTimeNewWireFrameFadeIn = 0.8;

    /// <summary>
    /// The media content slide out
    /// </summary>
    public static double YBeginTimeHomeContentSlideOut = 0.2;

    /// <summary>
    /// The y end time media content slide out
    /// </summary>
    public static double YEndTimeHomeContentSlideOut = 0.5;

    /// <summary>
    /// The y end position media content slide out
    /// </summary>
    public static double YEndPositionHomeContentSlideOut = 25;

    /// <summary>
    /// The y end time of feature slide down and out
    /// </summary>
    public static double YEndTimeHomeFeatureSlideDownAndOut = 0.65;

    /// <summary>
    /// The media content slide down and out begin
    /// </summary>
    public static double BeginTimeHomeContentUpAndAway = 0.3;

    /// <summary>
    /// The fade down end time
    /// </summary>
    public static double EndTimeHomeNavIcons = 0.5;
  }
}
