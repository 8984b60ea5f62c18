/*
 * Contract for a drag-and-drop target handler. It is attached to and released from an IDataObject,
 * announcing each with an event, and exposes the dragged paths, the allowed drop effects and an
 * optional illustration.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace CalneVio.Common.Handlers
{
    public interface IDropTargetHandler
    {
        event EventHandler Attached;
        event EventHandler Released;

        bool IsAttached { get; }
        void AttachHandler(IDataObject dataObject);
        void DropTarget(IDataObject dataObject);
        void ReleaseHandler();

        FrameworkElement DropIllustration { get; set; }
        IEnumerable<string> Paths { get; }
        DragDropEffects DropEffects { get; }
        bool IsAdornerRequired { get; }
    }
}
