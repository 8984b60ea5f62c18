/*
 * A disposable controller contract for switching the active file-item view and starting a sync.
 */
using System;

using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using Torrora.Media.Device;
using CalneVio.Common.Controllers;

namespace CalneVio.Media.Controllers.FileSystem
{
    public interface IFsdsMainController : IDisposable
    {       
        void ChangeFileItemView(ActiveView activeView);
        void Sync();
    }
}
