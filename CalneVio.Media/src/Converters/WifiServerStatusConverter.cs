/*
 * Translates a WifiServerStatus into one of several display values, chosen by the binding's
 * converter parameter: an image path, status text, tooltip text, tooltip visibility, menu text or
 * a caller-supplied content object. Convert checks the type of both the value and the parameter,
 * and returns null if either is wrong. It then hands the status to one private helper per return
 * type. The helpers are independent mappings. Only GetContent reads instance state: the Contents
 * collection filled in through its public property.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.Common.Resources;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Sync.MobileMediaSync;

namespace CalneVio.Media.Converters
{
    public class WifiServerStatusConverter : IValueConverter
    {
        /// <summary>
        /// These are relative image paths returned as plain strings by GetImageUrl. They are not
        /// resolved or checked here.
        /// </summary>
        private const string WifiOnUrl = "../Resources/Wireless_On.png";
        private const string WifiOffUrl = "../Resources/Wireless_Off.png";
        private const string WifiErrorUrl = "../Resources/Wireless_Error.png";
        private const string WifiSyncUrl = "../Resources/Wireless_Syncing.png";

        public WifiServerStatusConverter()
        {
            // The collection starts empty, so GetContent can iterate without a null check. The
            // public setter can still replace it.
            Contents = new Collection<WifiStatusContent>();
        }

        public Collection<WifiStatusContent> Contents { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is WifiServerStatus))
            {
                return null;
            }
            var wifiServerStatus = (WifiServerStatus) value;

            // The parameter must be an actual WifiServerStatusConverterReturnType value. A string
            // such as "ImageUrl" fails this test and yields null.
            if (!(parameter is WifiServerStatusConverterReturnType))
            {
                return null;
            }
            var returnType = (WifiServerStatusConverterReturnType) parameter;
            switch (returnType)
            {
                case WifiServerStatusConverterReturnType.ImageUrl:
                    return GetImageUrl(wifiServerStatus);
                case WifiServerStatusConverterReturnType.StatusText:
                    return GetStatusText(wifiServerStatus);
                case WifiServerStatusConverterReturnType.ToolTipText:
                    return GetToolTipText(wifiServerStatus);
                case WifiServerStatusConverterReturnType.ToolTipVisibility:
                    return GetToolTipVisibility(wifiServerStatus);
                case WifiServerStatusConverterReturnType.MenuText:
                    return GetMenuText(wifiServerStatus);
                case WifiServerStatusConverterReturnType.Content:
                    return GetContent(wifiServerStatus);
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tooltip is hidden while the status reports a server transfer or active USB, or when
        /// Wi-Fi is reported unsupported. Otherwise it stays visible.
        /// </summary>
        private object GetToolTipVisibility(WifiServerStatus wifiServerStatus)
        {
            var toolTipVisibility = Visibility.Visible;
            if (wifiServerStatus.IsServerTransferring() || wifiServerStatus.IsUsbActive())
            {
                toolTipVisibility = Visibility.Hidden;
            }
            else if (!wifiServerStatus.IsSupported())
            {
                // hardware doesn't support wifi
                toolTipVisibility = Visibility.Hidden;
            }
            return toolTipVisibility;
        }

        /// <summary>
        /// NotInitialized and unmatched statuses give empty text. A device-initiated request and a
        /// host cancel both read as transfer started. Idle, transfer error and host complete all
        /// read as operations complete.
        /// </summary>
        private string GetStatusText(WifiServerStatus wifiServerStatus)
        {
            switch (wifiServerStatus)
            {
                case WifiServerStatus.NotInitialized:
                    return string.Empty;
                case WifiServerStatus.NotReadyDisabled:
                    return Language.___MobileStatusOff;
                case WifiServerStatus.NotReadyError:
                    return Language.___MobileStatusError;
                case WifiServerStatus.NotReadyStarting:
                    return Language.___MobileMediaSyncInitializing;
                case WifiServerStatus.ReadyDeviceSyncRequestInProgress:
                case WifiServerStatus.ReadyHostSyncRequestCancel:
                    return Language.___MobileMediaSyncTransferStarted;
                case WifiServerStatus.ReadyIdle:
                case WifiServerStatus.ReadyWithTransferError:
                case WifiServerStatus.ReadyHostSyncRequestComplete:
                    return Language.___MobileMediaSyncOperationsComplete;
                case WifiServerStatus.ReadyAvailable:
                    return Language.___MobileStatusOn;
                case WifiServerStatus.ReadyHostSyncRequestInProgress:
                    return Language.___MobileStatusSyncing;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Most states show the general remote button tooltip. Only the error state and the three
        /// host-sync states show different text.
        /// </summary>
        private string GetToolTipText(WifiServerStatus wifiServerStatus)
        {
            switch (wifiServerStatus)
            {
                case WifiServerStatus.NotInitialized:
                case WifiServerStatus.NotReadyDisabled:
                case WifiServerStatus.NotReadyStarting:
                case WifiServerStatus.ReadyIdle:
                case WifiServerStatus.ReadyAvailable:
                case WifiServerStatus.ReadyWithTransferError:
                case WifiServerStatus.ReadyDeviceSyncRequestInProgress:
                    return Language.___RemoteButtonTooltip;
                case WifiServerStatus.NotReadyError:
                    return Language.___MobileMediaFailedToEnableWifi;
                case WifiServerStatus.ReadyHostSyncRequestInProgress:
                case WifiServerStatus.ReadyHostSyncRequestCancel:
                case WifiServerStatus.ReadyHostSyncRequestComplete:
                    return Language.___MobileStatusSyncing;
                default:
                    return Language.___RemoteButtonTooltip;
            }
        }

        /// <summary>
        /// Returns the same menu label whatever the status is.
        /// </summary>
        private string GetMenuText(WifiServerStatus wifiServerStatus)
        {
            return Language.___RemoteMediaMenu;
        }

        /// <summary>
        /// Example: ReadyIdle shows the off icon, while ReadyWithTransferError still shows the on
        /// icon. Any status not listed falls back to the error icon.
        /// </summary>
        private string GetImageUrl(WifiServerStatus wifiServerStatus)
        {
            switch (wifiServerStatus)
            {
                case WifiServerStatus.NotInitialized:
                case WifiServerStatus.NotReadyDisabled:
                case WifiServerStatus.NotReadyStarting:
                case WifiServerStatus.ReadyIdle:
                    return WifiOffUrl;
                case WifiServerStatus.ReadyAvailable:
                case WifiServerStatus.ReadyWithTransferError:
                case WifiServerStatus.ReadyDeviceSyncRequestInProgress:
                    return WifiOnUrl;
                case WifiServerStatus.NotReadyError:
                    return WifiErrorUrl;
                case WifiServerStatus.ReadyHostSyncRequestInProgress:
                case WifiServerStatus.ReadyHostSyncRequestCancel:
                case WifiServerStatus.ReadyHostSyncRequestComplete:
                    return WifiSyncUrl;
                default:
                    return WifiErrorUrl;
            }
        }

        /// <summary>
        /// A linear search that returns the Content of the first entry whose Status matches. With
        /// duplicate statuses only the earliest entry is used, and no match gives null.
        /// </summary>
        private object GetContent(WifiServerStatus serverStatus)
        {
            foreach (var item in Contents)
            {
                if (item.Status == serverStatus)
                {
                    return item.Content;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Pairs one status with the object GetContent returns for it. Entries are placed in the
    /// converter's Contents collection.
    /// </summary>
    public class WifiStatusContent
    {
        public WifiServerStatus Status { get; set; }

        public object Content { get; set; }
    }
}
