/// <summary>
/// The sections to reset (used for resetting settings to default)
/// </summary>
public enum ResetToDefaultSection
{
    /// <summary>
    /// Application Section
    /// </summary>
    Application,

    /// <summary>
    /// Dont Show Again Section
    /// </summary>
    DontShowAgain,

    /// <summary>
    /// Other Section
    /// </summary>
    Other
}
