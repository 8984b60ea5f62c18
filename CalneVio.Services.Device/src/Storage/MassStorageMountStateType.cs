/*
 * Mount progress of mass storage, from not mounted to mount complete.
 */
using Torrora.Common.Utilities;

namespace CalneVio.Services.Device.Storage
{
    public enum MassStorageMountStateType
    {
        NotMounted,
        Mounting,
        MountComplete,
    }
}
