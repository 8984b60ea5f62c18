namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// Components are named by string and installers fetched by URL; a false return means no
    /// upgrade is needed, not that the call failed.
    /// </summary>
    public interface IComponentUpgradeService
    {
        /**
            * Called to upgrade a component.
            * This downloads the installer (*.exe) of the component from the given url to the code signing temp directory, then upgrades it.
            * The downloaded file will be deleted after the upgrade is complete or after a predetermined amount of time.
            * If the component doesn't have an installer that can be downloaded to the temp directory, this function will simply
            * check to see if the component needs an upgrade and return if so.
            * 
            * @param componentName is the name of the component (e.g., "PimDesktop").
            * @param installerUrl gives the url from which to download the installer.
            * @return true if an upgrade was started, or false if no upgrade of that component is needed.
            */
        bool UpgradeComponent(string componentName, string installerUrl);
    }
}
