using System;
using System.Collections.Generic;
using CalneVio.Services.Device;

namespace CalneVio.AddinSync
{
  /// <summary>
  /// The sender given to ProcessPlugins comes back as the first argument of every OnPluginEvent
  /// call. A handler that returns eCancel stops synchronisation across all plugins. AsyncCancel in
  /// PluginManagerImpl only sends a request while a progress object is held; otherwise it returns
  /// without doing anything.
  /// </summary>
  public interface IPluginManager
  {
    /// <summary>
    /// Gets the list of supported plugins.
    /// </summary>
    List<IPlugin> GetPlugins(IDevice device);

    /// <summary>
    /// <paramref name="ulHWnd">the HWND handle of the parent window.</paramref>
    /// <paramref name="sender">the sender object passed with the event, this can be your Form or Component</paramref>   
    /// <paramref name="pluginEventHandler">the onEvent Handler that will receive the events from the Plugin Manager and the second parameter it the event.</paramref>   
    /// </summary>
    ///
    void ProcessPlugins(UInt32 ulHWnd, IDevice device,  object deviceAccessToken,  object sender, OnPluginEvent pluginEventHandler);

    /// <summary>
    /// Implement the OnPluginEvent handler delegate.
    /// </summary>
    /// <param name="sender">object that is the sender of the event, if you passed a sender when calling ProcessPlugins
    /// it will be the same sender that was passed in ProcessPlugins.</param>
    /// <param name="pluginEvent">the plugin event object with the event data.</param>
    /// <returns>how you want to control the plugin flow,  Cancel cancels the syncronization across opt_plugins.</returns>
		public delegate IPluginEvent.EventResult OnPluginEvent(object sender, IPluginEvent pluginEvent);

    /// <summary>
    /// Cancel the running plugin.
    /// </summary>
    void AsyncCancel();
  }
}
