/*
 * Builds the drag source for a media list view. The constructor keeps the node pin, media source
 * and drop predicate. CreateDragSourceHandler wraps them in a MediaDragSourceHandler whose factory
 * reads the current selection each time a drag starts. IsDragEnabled is handed to the handler as a
 * delegate value when CreateDragSourceHandler runs, so it must be set before that call.
 * GetSelectedMediaItems, by contrast, is read inside the factory, so replacing it later still
 * takes effect.
 */
namespace CalneVio.Media.DragAndDrop {
    using System.Collections;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Handlers;
    using CalneVio.Services.Device;
    using Torrora.Media;

    public class DragSourceHelper {
        private readonly uint _sourceNodePin;
        private readonly MediaSource _source;

        private readonly Func<IDevice,bool> _canDropExecute;

        internal DragSourceHelper(uint sourceNodePin, MediaSource source, Func<IEnumerable<IMediaItem>> getSelectedMediaItemsFunc, Func<IDevice,bool> canDropExecute) {
            this._sourceNodePin = sourceNodePin;
            this._source = source;
            this._canDropExecute = canDropExecute;

            this.GetSelectedMediaItems = getSelectedMediaItemsFunc;
            // Needs Application.Current to exist when the helper is constructed, because the
            // illustration dictionary is merged into its resources.
            this.LoadDragDropResources();
        }

        internal void CreateDragSourceHandler() {
            this.DragSourceHandler = new MediaDragSourceHandler(() => {
                                                                    // The selection is fetched when the drag begins, not
                                                                    // when the handler is created.
                                                                    var mediaItems = this.GetSelectedMediaItems();
                                                                    return new DragSourceData(this._sourceNodePin, this._source, mediaItems, this.GetItemCount(mediaItems), this._canDropExecute);
                                                                }, this.IsDragEnabled);
        }

        private int GetItemCount(IEnumerable<IMediaItem> mediaItems) {
            // Only discrete items are counted, and only once per distinct file path. Other item
            // kinds are ignored, so items at a.mp3, a.mp3 and b.mp3 give 2.
            return mediaItems.OfType<IDiscreteMediaItem>().Select(i => i.FilePath).Distinct().Count();
        }

        #region properties

        public IDragSourceHandler DragSourceHandler { get; private set; }

        #endregion

        public Func<IEnumerable<IMediaItem>> GetSelectedMediaItems { get; set; }
        public Func<bool> IsDragEnabled { get; internal set; }

        private void LoadDragDropResources() {
            var dic = new ResourceDictionary { Source = new Uri("pack://application:,,,/CalneVio.Common;Component/Resources/DragDropIllustrations.xaml") };
            Application.Current.Resources.MergedDictionaries.Add(dic);
        }
    }
}
