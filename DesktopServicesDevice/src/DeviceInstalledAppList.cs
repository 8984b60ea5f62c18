using System.Collections.Generic;

using CalneVio.Services.Device.BackupRestore;

/// <remarks>
/// This is the implementation for the IInstalledAppList.
/// </remarks>
[System.Reflection.DefaultMember("Item")]
internal class DeviceInstalledAppList : IInstalledAppList
{
    #region Constructors
    //	Summary
    //		DeviceInstalledAppList
    //
    //	Parameters
    //		installedAppList
    //			The list of installed applications.
    //	Return Value
    //		NONE
    public DeviceInstalledAppList(Dictionary<string, string> installedAppList)
    {
        // A null list gives an empty dictionary instead of throwing.
        if (null != installedAppList)
        {
            foreach (KeyValuePair<string, string> entry in installedAppList)
            {
                // Add throws on a duplicate key, though a source dictionary cannot hold one.
                this.Add(entry.Key, entry.Value);
            }
        }
    }

    #endregion
}
