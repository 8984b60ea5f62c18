/*
 * Supplies the data for dragging media items. When a drag starts, it fetches fresh drag data from
 * the provider delegate and publishes it as DragSource. It also binds a shared illustration
 * resource to itself and builds the data object. When the drag ends, it clears that state. Start
 * and stop are both announced through the device drag commands. The drag source is exposed through
 * PropertyChanged so the illustration's bindings can follow it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CalneVio.Common.Commands;
using CalneVio.Common.Handlers;
using Torrora.Media;

namespace CalneVio.Media.DragAndDrop
{
    public class MediaDragSourceHandler : DragSourceHandlerBase, INotifyPropertyChanged
    {
        private readonly Func<DragSourceData> _dragDataProvider;
        private object _dragSource;

        /// <summary>
        /// The provider is only stored here; it is invoked on each drag start, so every drag gets
        /// current data.
        /// </summary>
        internal MediaDragSourceHandler(Func<DragSourceData> dragDataProvider, Func<bool> dragEnabled) : base(dragEnabled)
        {
            _dragDataProvider = dragDataProvider;
        }

        public override System.Runtime.InteropServices.ComTypes.IDataObject AttachHandler()
        {
            Set();

            IsAttached = true;

            // Runs after Set, so the start command receives the freshly fetched drag data.
            InternalCommands.DeviceDragStartCommand.Execute(_dragSource);

            // The whole drag source object is stored under the "DropObjects" format, for receivers
            // that read that format.
            var dataObject = new DataObject("DropObjects", _dragSource);

            var dragSourceData = _dragSource as DragSourceData;
            // Only for device sources, a file drop list of native paths is added as well. Items
            // without a location are skipped, and an empty list is never set.
            if (dragSourceData != null && MediaSourceClass.IsDeviceSource(dragSourceData.Source))
            {
                StringCollection collection = new StringCollection();
                foreach (var mediaItem in dragSourceData.MediaItems.Where(mediaItem => mediaItem.Location != null))
                {
                    // Just need a path, native should be fine
                    collection.Add(mediaItem.Location.FullPath.NativePath);
                }
                if (collection.Count > 0)
                {
                    dataObject.SetFileDropList(collection);
                }
            }
            
            return dataObject;
        }

        public override void ReleaseHandler()
        {
            Reset();

            IsAttached = false;

            InternalCommands.DeviceDragStopCommand.Execute(_dragSource);
        }

        public override object DragSource
        {
            get
            {
                return _dragSource;
            }
            set
            {
                // The comparison is by reference. Assigning the same object again raises no
                // PropertyChanged.
                if (_dragSource != value)
                {
                    _dragSource = value;
                    OnDragSourceChanged();
                }
            }
        }

        private void Set()
        {
            // Clearing first makes DragSource change twice, to null and then to the new data.
            // Bindings therefore refresh even when the provider returns the same object as last
            // time.
            Reset();

            var dragData = _dragDataProvider.Invoke();

            DragSource = dragData;

            // The resource must exist and be a FrameworkElement, or the next line fails. Its
            // DataContext becomes this handler, so it can bind to DragSource.
            DragIllustration = System.Windows.Application.Current.Resources["MediaItemDragIllustration"] as FrameworkElement;
            DragIllustration.DataContext = this;
        }

        private void Reset()
        {
            DragSource = null;
            DragIllustration = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnDragSourceChanged()
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs("DragSource"));
            }
        }
    }
}
