/// <summary>Hands the device channel's events to the native notification interface of the add-in's connection.</summary>
internal partial class DesktopChannelEventHandler
{
    public unsafe void OnData()
    {
        m_notify->OnData();
    }

    public unsafe void OnDisconnected()
    {
        m_notify->OnDisconnected();
    }
}
