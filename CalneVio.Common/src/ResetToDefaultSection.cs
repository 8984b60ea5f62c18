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
    Other,
    None,
    AllSettings,
    General = Application,
    ResetGeneralOptions = Application,
    OpenWindowSettings = Application,
    ApplicationBackupFolder,
    Notifications,
    MessageWarningAutoBackup = DontShowAgain,
    ResetConfirmationMessageOptions = DontShowAgain
}
