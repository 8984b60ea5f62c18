/*
 * A memory-usage view model for a document volume. It fixes the display options of the
 * MemoryViewModel base and keeps a media name. It owns a DocumentsMemoryController for the given
 * volume and disposes it with itself.
 */
using System.Diagnostics.CodeAnalysis;
using CalneVio.Common.Converters;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Controllers;
using Torrora.Common.Utilities;
using Torrora.Media.Device;

namespace CalneVio.Documents.ViewModel
{
    [SuppressMessage( "Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Documents", Justification = "Resource Sensitive" )]
    public class DocumentsMemoryViewModel : MemoryViewModel
    {
        private readonly DocumentsMemoryController _controller;

        public DocumentsMemoryViewModel( string mediaName, IGallaViaDriveInfo volume )
        {
            // Only the media name is checked; the volume goes to the controller as given.
            Validate.ParamNotNull( mediaName, "mediaName" );
            MediaName = mediaName;
            ShowMemoryDivisionLines = true;
            SpaceAfterSyncSuffix = SpaceAfterSyncSuffix.Yes;
            ShowZero = true;
            UseRetailSizes = true;
            // The controller is created last and receives this instance, after every display
            // option above is set.
            _controller = new DocumentsMemoryController( this, volume );
        }

        public string MediaName { get; set; }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // The controller is released only on an explicit Dispose, not on a finalizer call.
                _controller.Dispose();
            }
            base.Dispose( disposing );
        }
    }
}
