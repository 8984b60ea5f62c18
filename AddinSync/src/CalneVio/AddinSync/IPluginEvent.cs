using System;


namespace CalneVio.AddinSync
{
  public interface IPluginEvent
  {
    /// <summary>
    /// Plugin Event Types
    /// </summary>
    public enum EventType
    {
      eUpdateProgress = 0,     // eUpdateProgress
      eContentProtectionEvent = 1,     // eContentProtectionEvent
      // Names the add-in sync module uses.
      ProgressChanged = eUpdateProgress,
      ContentProtectionNotify = eContentProtectionEvent,
    }

    /// <summary>
    /// Return types from ProcessPlugin.
    /// </summary>
    public enum EventResult
    {
      /// <summary>
      /// These are the values an OnPluginEvent handler returns to steer the run. eCancel asks to
      /// stop synchronising all plugins.
      /// </summary>
      eNone = 0,	      /* OK */
      eError = 1,	      /* Generic error */
      eCancel = 2,	      /* User Canceled */
      Handled = eNone
    }

    IPluginEvent.EventType Type { get; }
    String Description { get; }
    float Value { get; }
  }
}
