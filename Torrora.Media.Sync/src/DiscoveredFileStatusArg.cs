/*
 * Event data for one discovered file: its name, a count of files transferred so far and the
 * maximum progress value. The constructor sets all three, and each can be changed afterwards
 * through its public setter.
 */
namespace Torrora.Media.Sync
{
    #region Usings

    using System;

    #endregion


    public class DiscoveredFileStatusArg : EventArgs
    {

        public DiscoveredFileStatusArg(String fileName, int currentTransferFileCount, int maxProgressValue)
        {
            this.CurrentTransferFileCount = currentTransferFileCount;
            this.MaxProgressValue = maxProgressValue;
            this.FileName = fileName;
        }

        public int CurrentTransferFileCount
        {
            get;
            set;
        }

        public int MaxProgressValue
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }
    }
}
