/*
 * Implements the plugin event as a plain mutable record, adding setters for the type, description
 * and value that the interface only lets callers read.
 */
using System;
using CalneVio.AddinSync;

public class PluginEventImpl : IPluginEvent
{
  protected IPluginEvent.EventType m_type;
  protected String m_description;
  protected float m_fValue;

  /// <summary>
  /// Starts with an empty description and a value of zero, so only the type must be given.
  /// </summary>
  public PluginEventImpl(IPluginEvent.EventType eventType)
  {
    m_type = eventType;
    m_description = "";
    m_fValue = 0.0F;
  }    

  public virtual IPluginEvent.EventType Type
  {
    get { return m_type; }
    set { m_type = value; }
  }
  public virtual String Description
  {
    get { return m_description; }
    set { m_description = value; }
  }
  public virtual float Value
  {
    get { return m_fValue; }
    set { m_fValue = value; }
  }
} 
