namespace CalneVio.Services.Device.BackupRestore
{
    /// IInstalledAppList provide a dictionary of installed ItPackage Id:Name.
    public abstract class IInstalledAppList : System.Collections.Generic.Dictionary<string, string> { }
}
