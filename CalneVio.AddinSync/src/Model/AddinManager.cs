/*
 * Wraps a plugin manager from PluginManagerFactory: it lists a device's plugins, runs them, and
 * forwards cancellation. Plugin events raised during ProcessPlugins are routed through
 * OnPluginEvent to the handlers subscribed to PluginEvent.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CalneVio.Services.Device;

namespace CalneVio.AddinSync.Model
{
   internal class AddinManager
   {
      public delegate IPluginEvent.EventResult PluginEventDelegate
      (
         object      sender,
         IPluginEvent pluginEvent
      );

      public event PluginEventDelegate PluginEvent
      {
         // The synchronized accessors lock on this instance, so concurrent subscribe and
         // unsubscribe calls cannot lose an update to _handler.
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            _handler += value;
         }

         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            _handler -= value;
         }
      }

      public AddinManager()
      {
         _pluginManager = PluginManagerFactory.Create();
      }

      public List<IPlugin> GetRegisteredAddins(IDevice device)
      {
         return _pluginManager.GetPlugins(device);
      }
      
      public void ProcessPlugins(uint wndHandle, IDevice device, object deviceAccessToken, object sender)
      {
         // OnPluginEvent is passed as the callback, so the plugin manager's events reach the
         // current PluginEvent subscribers.
         _pluginManager.ProcessPlugins(wndHandle, device, deviceAccessToken, sender, OnPluginEvent);
      }

      public IPluginEvent.EventResult OnPluginEvent(object sender, IPluginEvent pluginEvent)
      {
         // With several subscribers, invoking the multicast delegate returns the result of the
         // last handler.
         return _handler.Invoke(sender, pluginEvent);
      }

      public void OnCancelEvent()
      {
         _pluginManager.AsyncCancel();
      }

      // save the delegate state
      private PluginEventDelegate _handler;
      private IPluginManager _pluginManager;
   }
}
