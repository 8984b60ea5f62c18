using System;
using System.Runtime.InteropServices;
using CalneVio.AddinSync;
using DesktopApiClientMgmt;

/// <summary>
/// The progress object of one ProcessPlugins run, handed to the native add-in manager (a C++ class in the
/// original): the manager's progress interface first, then the sender and the event handler of the run
/// (GCHandles) and the cancel flag. Progress and content-protection notices become plug-in events for the
/// handler.
/// </summary>
public unsafe struct ProcessPluginProgress
{
    public DesktopApiClientProgress Progress;
    public IntPtr Sender;
    public IntPtr EventHandler;
    public bool Cancelled;

    internal static ProcessPluginProgress* Create(object sender, IPluginManager.OnPluginEvent pluginEventHandler)
    {
        ProcessPluginProgress* progress = (ProcessPluginProgress*)Marshal.AllocHGlobal(sizeof(ProcessPluginProgress));
        progress->Progress.vtbl = GCHandle.ToIntPtr(GCHandle.Alloc(new Calls(progress)));
        progress->Sender = GCHandle.ToIntPtr(GCHandle.Alloc(sender));
        progress->EventHandler = GCHandle.ToIntPtr(GCHandle.Alloc(pluginEventHandler));
        progress->Cancelled = false;
        return progress;
    }

    internal static void Free(ProcessPluginProgress* progress)
    {
        GCHandle.FromIntPtr(progress->Progress.vtbl).Free();
        GCHandle.FromIntPtr(progress->Sender).Free();
        GCHandle.FromIntPtr(progress->EventHandler).Free();
        Marshal.FreeHGlobal((IntPtr)progress);
    }

    private sealed class Calls : DesktopApiClientProgress.Calls
    {
        private readonly ProcessPluginProgress* _progress;

        public Calls(ProcessPluginProgress* progress) { _progress = progress; }

        public bool IsCancelled() { return _progress->Cancelled; }

        public void SetCancelled(bool cancelled) { _progress->Cancelled = cancelled; }

        public bool ReportProgress(float value, string message)
        {
            return RaisePluginEvent(IPluginEvent.EventType.eUpdateProgress, value, message);
        }

        /// <summary>Content protection travels as the event Value: 1 when enabled, 0 when disabled, with no description.</summary>
        public void SetContentProtection(bool enable)
        {
            RaisePluginEvent(IPluginEvent.EventType.eContentProtectionEvent, enable ? 1f : 0f, null);
        }

        /// <summary>
        /// Raises an event only when a handler is registered; a null message leaves Description unset. The
        /// result is always true, whether or not a handler ran.
        /// </summary>
        private bool RaisePluginEvent(IPluginEvent.EventType eventType, float value, string message)
        {
            IPluginManager.OnPluginEvent pluginEventHandler = (IPluginManager.OnPluginEvent)GCHandle.FromIntPtr(_progress->EventHandler).Target;
            if (pluginEventHandler != null)
            {
                PluginEventImpl pluginEvent = new PluginEventImpl(eventType);
                if (message != null)
                {
                    pluginEvent.Description = message;
                }
                pluginEvent.Value = value;
                pluginEventHandler.Invoke(GCHandle.FromIntPtr(_progress->Sender).Target, pluginEvent);
            }
            return true;
        }
    }
}
