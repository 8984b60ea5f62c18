using NativeDevice;

/// <summary>
/// The C++/CLI global functions of this wrapper that its classes call.
/// </summary>
internal static unsafe class Module1
{
    internal static void delete(INativeLogger* p) { Native.Release(p); }
}
