// The part of CalneVio.DataSync.DeviceDbAccess's C++/CLI glue its managed classes read: the device's names of the PIM databases
// (native wide-string constants of the device library). The rest of Module1 stays out of the build.
internal static unsafe partial class Module1
{
    internal static ushort* AddressBook_Wch { get { return NativeDevice.dbnames.AddressBook_Wch; } }
    internal static ushort* Calendar_Wch { get { return NativeDevice.dbnames.Calendar_Wch; } }
    internal static ushort* Memos_Wch { get { return NativeDevice.dbnames.Memos_Wch; } }
    internal static ushort* Tasks_Wch { get { return NativeDevice.dbnames.Tasks_Wch; } }
}
