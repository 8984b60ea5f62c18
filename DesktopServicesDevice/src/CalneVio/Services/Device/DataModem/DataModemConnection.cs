/*
 * Parameterless callback types for modem connection updates and disconnection.
 */
namespace CalneVio.Services.Device.DataModem
{
    internal delegate void ModemConnectionUpdatedDelegate();

    internal delegate void ModemDisconnectedDelegate();
}
