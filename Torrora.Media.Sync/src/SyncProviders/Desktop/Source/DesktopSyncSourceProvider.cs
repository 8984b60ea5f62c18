/*
 * Wraps one media selector as a desktop sync source, exposing it both on its own and as a one-item
 * sequence, along with the supported media types it was given. The constructor only checks that
 * the data source and its library are non-null; it keeps nothing else from the data source.
 * Disposing the provider also disposes the selector, so the provider owns it.
 */
using Torrora.Media.Common;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    using System.Collections.Generic;

    using Torrora.Common.Utilities;

    /// <summary>
    /// The provider to communicate with the sync source on the desktop.
    /// </summary>
    internal sealed class DesktopSyncSourceProvider : DisposableBase, ISyncSourceProvider
    {
        private readonly IMediaSelector _selector;

        private readonly SupportedTypes _supportedTypes;


        public DesktopSyncSourceProvider(IMediaSelector selector, DataSource source, SupportedTypes types)
        {
            Validate.ParamNotNull(source, "dataSource");
            Validate.ParamNotNull(source.Library, "dataSource.Library");

            _selector = selector;
            _supportedTypes = types;
        }

        public IEnumerable<IMediaSelector> Selectors
        {
            get
            {
                // Lazy iterator that yields the same stored selector on every enumeration, so
                // Selectors always has exactly one element.
                yield return _selector;
            }
        }

        public IMediaSelector Selector
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_selector", Justification = "Should never be null.")]
            get { return _selector; }
        }


        public SupportedTypes SupportedTypes
        {
            get { return _supportedTypes; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _selector.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
