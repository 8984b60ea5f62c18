/*
 * Holds the device PIN for a save copy-media command, still settable after construction.
 */
namespace CalneVio.Common.Commands
{
    public class SaveCopyDeviceMediaCommandArguments 
    {
        public SaveCopyDeviceMediaCommandArguments(uint pin)
        {
            Pin = pin;
        }
        public uint Pin { get; set; }
    }
}
