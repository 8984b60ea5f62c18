/*
 * Exposes the current principal and last logout reason, events for principal or peer-device
 * changes, and a peer-device check by PIN.
 */
using System;

using CalneVio.Services.GallaViaId.Events;

namespace CalneVio.Services.GallaViaId
{
    public interface IGallaViaIdService
    {
        IGallaViaIdPrincipal CurrentPrincipal
        {
            get;
        }

        BBIDLogoutReason LastLogoutReason { get; }

        event EventHandler OnCurrentPrincipalChanged;
        
        event EventHandler OnPrincipalPeerDevicesChanged;

        bool IsPeerDevice(string devicePin);
    }
}
