/*
 * Starts a WPF drag of media items from the main window. Drag is gated by CanDrag, which needs the
 * enabled delegate to return true and the base IsSourceDirty flag to be false. It then builds the
 * data through the base GetDragData factory and offers it, wrapped in a GenericDataTransferObject,
 * for copy or move.
 */
namespace CalneVio.Media.DragAndDrop
{
    using CalneVio.Common.Handlers;
    using System;
    using CalneVio.Common;

    public class MediaDragSourceHandler : DragSourceHandler<DragSourceData>
    {
        public Func<bool> IsDragEnabled { get; private set; }

        public MediaDragSourceHandler(Func<DragSourceData> getDragSourceData, Func<bool> isDragEnabled)
            : base(getDragSourceData)
        {
            this.IsDragEnabled = isDragEnabled;
        }

        override public bool CanDrag()
        {
            return this.IsDragEnabled() && !base.IsSourceDirty;
        }

        override public void Drag()
        {
            if (!this.CanDrag() || this.GetDragData == null)
                return;

            DragSourceData dragSourceObject = this.GetDragData();

            // A factory that returns null cancels the drag without any error.
            if (dragSourceObject != null)
            {
                GenericDataTransferObject dataObject = new GenericDataTransferObject(dragSourceObject);
                System.Windows.DragDrop.DoDragDrop(System.Windows.Application.Current.MainWindow, dataObject, System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move);
            }
        }
    }
}
