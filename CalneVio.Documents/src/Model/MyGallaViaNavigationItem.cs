/*
 * Represents the device as the single root node of a navigation tree. Its children are one path
 * node per device drive, each built from the drive's media root folder and sharing this node's
 * command and content converter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using CalneVio.Common.Models;
using CalneVio.Common.Resources;
using Torrora.Media.Device;

namespace CalneVio.Documents.Model
{
    public class MyGallaViaNavigationItem : INavigationItem
    {
        private readonly IGallaViaInfo _device;
        private bool? _hasChildren;

        public MyGallaViaNavigationItem(IGallaViaInfo device, ICommand updateVolumeChangedCommand, IValueConverter contentConverter)
        {
            _device = device;
            NavigationCommand = updateVolumeChangedCommand;
            ContentConverter = contentConverter;
        }

        public string Content
        {
            get { return Language.___MyGallaViaNonTrademarked; }
        }

        public ICommand NavigationCommand { get; private set; }

        public INavigationItem Parent
        {
            get { return null; }
        }

        public IEnumerable<INavigationItem> Children
        {
            get
            {
                foreach (var drive in _device.Drives)
                {
                    // A new item is created on every enumeration, so each read of Children yields
                    // fresh objects.
                    yield return new PathNavigationItem(drive.RootFolderPathForMedia, NavigationCommand, ContentConverter);
                }
            }
        }

        public bool HasChildren
        {
            get
            {
                if (!_hasChildren.HasValue)
                {
                    // Any() stops at the first drive. The result is cached, so after the first
                    // read HasChildren no longer reflects changes to the device's drive list.
                    _hasChildren = Children.Any();
                }
                return _hasChildren.Value;
            }
        }

        public IEnumerable<INavigationItem> PathToItem
        {
            // As the root, the path to this item consists of the item alone.
            get { yield return this; }
        }

        public IValueConverter ContentConverter { get; private set; }

        public override string ToString()
        {
            return Content;
        }
    }
}
