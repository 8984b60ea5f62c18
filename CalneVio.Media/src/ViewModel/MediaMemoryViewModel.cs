using CalneVio.Common.ViewModel;
using CalneVio.Common.Configuration;
using CalneVio.Media.Controllers;
using CalneVio.Common.Services;
using Torrora.Common.Utilities;
using CalneVio.Common.Converters;
using Torrora.Media.Sync;

namespace CalneVio.Media.ViewModel
{
    /// <summary>
    /// Visual model of memory.
    /// <remarks>Shared by Music and PictureMemory model</remarks>
    /// T is the type of service to track
    /// </summary>
    public class MediaMemoryViewModel<T> : MemoryViewModel
        where T : class, ISyncService
    {
        /// <summary>
        /// Controller to manage options and notifications
        /// </summary>
        private readonly MemoryController _controller;

        /// <summary>
        /// Don't allow this to be constructed without a mediaName
        /// </summary>
        public MediaMemoryViewModel(string mediaName)
        {
            // Throws when mediaName is null, because the label is shown with the memory display.
            Validate.ParamNotNull(mediaName, "mediaName");
            MediaName = mediaName;
            ShowMemoryDivisionLines = true;
            SpaceAfterSyncSuffix = SpaceAfterSyncSuffix.True;
            ShowZero = true;
            // These display settings are set before the controller exists so it starts from the
            // music/picture presentation defaults.
            UseRetailSizes = true;            
            // The controller tracks the service by the type T, so each media kind gets its own
            // memory figures.
            _controller = new MemoryController(this, typeof(T));
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name of the media to display with the memory.
        /// </summary>
        /// <value>The name of the media.</value>
        public string MediaName { get; set; }   
        
        #endregion

        #region Functions

        /// <summary>
        /// Disposes the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
         {
             if (disposing)
             {
                 _controller.Dispose();
             }

            base.Dispose(disposing);
        }

        #endregion
    }
}
