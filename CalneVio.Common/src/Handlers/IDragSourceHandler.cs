/*
 * Drag source contract whose AttachHandler returns a COM data object, together with events, state
 * flags and the permitted drag effects.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;

namespace CalneVio.Common.Handlers
{
    public interface IDragSourceHandler
    {
        event EventHandler Attached;
        event EventHandler Released;

        /// <summary>
        /// Fully qualified because System.Windows also declares an IDataObject, which would make
        /// the bare name ambiguous.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IDataObject AttachHandler();
        void ReleaseHandler();

        bool IsAttached { get; }
        bool DragEnabled { get; }
        object DragSource { get; set; }
        FrameworkElement DragIllustration { get; set; }
        DragDropEffects DragDropEffects { get; }
    }
}
