using System;
using System.Windows.Media;

namespace CalneVio.Common.ViewModel
{
    public interface IDeviceOperationTab
    {
        /// <summary>
        /// The content shown when this tab is selected.
        /// </summary>
        ApplicationWireframeContentViewModel View { get; }

        /// <summary>
        /// Icon that should be used for this tab. If no icon is specified, a default one will be used.
        /// </summary>
        ImageSource IconImageSource { get; }

        /// <summary>
        /// The header to display in the tab.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// The id of the tab (used with RegionManager.RequestActivate()). If this field is not in utilized, set it to "" or null
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// The automation id of the tab item
        /// </summary>
        string AutomationID { get; }

        /// <summary>
        /// The order that the tab should be displayed with the other tabs (tabs will be orderd left-to-right by this number in 
        /// descending order for each given category)
        /// </summary>
        int OrderIndex { get; }

        /// <summary>
        /// Used to determine if the tab header should show in the UI.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// The layout content; a tab can also be selected by this value through
        /// RequestOperationTabSelection.
        /// </summary>
        ApplicationLayoutViewModel LayoutContent { get; }

        /// <summary>
        /// Used to determine what should happen when the tab is selected.
        /// </summary>
        EventHandler<DeviceOperationTabActivationArgs> OnActivated { get; }

        /// <summary>
        /// Used to determine if the tab is ready and conveying useful info - when this is true, the tab header will have a visual indicator
        /// Example: Media tab is loading and displaying progress
        /// </summary>
        bool ShowSplat { get; }

        /// <summary>
        /// Raised when ShowSplat changes so the header indicator can be redrawn.
        /// </summary>
        event EventHandler ShowSplatChanged;
    }
}
