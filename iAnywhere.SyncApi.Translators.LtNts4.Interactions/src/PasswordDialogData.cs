namespace iAnywhere.SyncApi.Translators.LtNts4.Interactions
{
    /// <summary>
    /// The values the Password dialog's controls are bound to. Property names must match the
    /// strings given to SimpleDataBinder.BindField.
    /// </summary>
    public class PasswordDialogData
    {
        public PasswordDialogData(string password, bool savePassword)
        {
            Password = password;
            SavePassword = savePassword;
        }

        public string Password { get; set; }

        public bool SavePassword { get; set; }
    }
}
