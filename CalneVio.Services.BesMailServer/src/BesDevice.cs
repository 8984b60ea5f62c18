/*
 * Carries the PIN and radio type of one device, fixed by the internal constructor, so only this
 * assembly can create instances.
 */
using System;
using CalneVio.Services.BesMailServer;

/// <summary>
/// Represents a user device.
/// </summary>
public class BesDevice : IBesDevice
{
    #region IBesDevice Members

    public virtual UInt32 Pin
    {
        get
        {
            return m_pin;
        }
    }

    public virtual Enum Radio
    {
        get
        {
            return m_radioType;
        }
    }

    #endregion

    internal BesDevice(UInt32 pin, Enum radioType)
	{
        m_pin = pin;
        m_radioType = radioType;
	}

	protected UInt32 m_pin;
	protected Enum m_radioType;
}
