/*
 * Describes one tab of device operations for binding: id, icon, header, automation id, sort order,
 * visibility and a flag for a splat marker. The content constructors wrap plain content in a new
 * layout or take a ready layout, and expose the same object as both View and LayoutContent.
 * ShowSplat raises a property notification and the ShowSplatChanged event, and only when the value
 * changes. The other setters raise a notification on every assignment.
 */
using System;
using System.Windows.Media;

using Torrora.Common.Utilities.Events;

namespace CalneVio.Common.ViewModel
{
    public class DefaultDeviceOperationTab : ViewModelBase, IDeviceOperationTab
    {
        /// <summary>
        /// Always the same object as LayoutContent when a content constructor is used; both stay
        /// null with the parameterless one.
        /// </summary>
        public ApplicationWireframeContentViewModel View { get; private set; }

        public string Id { get; set; }

        private ImageSource _iconImageSource;

        public ImageSource IconImageSource
        {
            get
            {
                return _iconImageSource;
            }
            set
            {
                _iconImageSource = value;
                OnPropertyChanged("IconImageSource");
            }
        }

        private string _header;

        public string Header
        {
            get { return _header; }
            set 
            { 
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        private string _automationId;

        public string AutomationID
        {
            get { return _automationId; }
            set
            {
                _automationId = value;
                OnPropertyChanged("AutomationID");
            }
        }

        private int _orderIndex;
        /// <summary>
        /// Gets or sets the sort order for this tab
        /// </summary>
        public int OrderIndex
        {
            get
            {
                return _orderIndex;
            }
            set
            {
                _orderIndex = value;
                OnPropertyChanged("OrderIndex");
            }
        }

        /// <summary>
        /// Defaults to false, so a new tab stays hidden until this is set.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Gets or sets the property that controls whether the tab is visible or not
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public ApplicationLayoutViewModel LayoutContent { get; private set; }

        /// <summary>
        /// A delegate property rather than an event, so assigning it replaces any handler held
        /// before.
        /// </summary>
        public EventHandler<DeviceOperationTabActivationArgs> OnActivated { get; set; }

        private bool _showSplat;

        public event EventHandler ShowSplatChanged;

        public bool ShowSplat
        {
            get
            {
                return _showSplat;
            }

            set
            {
                if (_showSplat == value)
                {
                    return;
                }

                // The property notification is raised before the event, so listeners of the event
                // can read the new value.
                _showSplat = value;
                OnPropertyChanged("ShowSplat");

                Eventer.Raise(this, ShowSplatChanged);
            }
        }

        public DefaultDeviceOperationTab(ApplicationContentViewModel content)
        {
            // Plain content is placed in the application region of a fresh layout whose other
            // regions stay empty.
            LayoutContent = new ApplicationLayoutViewModel();
            LayoutContent.SetApplicationContent(content);
            View = LayoutContent;
        }

        public DefaultDeviceOperationTab(ApplicationLayoutViewModel content)
        {
            LayoutContent = content;
            View = LayoutContent;
        }

        /// <summary>
        /// Leaves View and LayoutContent null; only the settable members can be filled afterwards.
        /// </summary>
        public DefaultDeviceOperationTab() { }
    }
}
