/*
 * Packages what a listener receives when a sync preview begins: the preview, a shared return
 * package and a reset event. The constructor initializes the preview so its contracts and notify
 * flag are filled before any handler reads them. ReturnValue reads and writes go straight to the
 * shared return package, so a handler's choice is visible to whoever created these arguments.
 */
using System;
using System.Threading;
using iAnywhere.SyncApi.SyncActions;
using iAnywhere.SyncApi;
using System.Collections.Generic;

namespace iAnywhere.SyncApi
{
    public class BeginPreviewEventArgs : EventArgs
    {
        #region Fields

        ManualResetEvent _beginPreviewCompleteEvent;
        private SyncPreview _syncPreview;
        private ReturnPackage _returnPackage;

        #endregion

        #region Constructor

        internal BeginPreviewEventArgs(ManualResetEvent beginPreviewCompleteEvent, ref SyncPreview syncPreview, ref ReturnPackage returnPackage)
        {
            this._beginPreviewCompleteEvent = beginPreviewCompleteEvent;
            this._syncPreview = syncPreview;
            this._returnPackage = returnPackage;
            // A second call does nothing once the preview is initialized; if the preview has a
            // null status, its contract list stays null.
            syncPreview.Initialize();
        }

        #endregion


        #region Properties
        public bool NotifyUser
        {
            get
            {
                return this._syncPreview.NotifyUser;
            }
        }

        public IList<SyncPreviewContract> SyncPreviewContracts
        {
            get
            {
                return this._syncPreview.Contracts;
            }
        }

        public ManualResetEvent SyncPreviewCompleteEvent
        {
            get
            {
                return this._beginPreviewCompleteEvent;
            }
        }

        public SyncEventReturn ReturnValue
        {
            get { return this._returnPackage.ReturnValue; }
            set { this._returnPackage.ReturnValue = value; }
        }


        #endregion
    }
}
