/*
 * A base validator that always reports itself valid and offers ServiceInvalidatedEvent, which
 * raise_ServiceInvalidatedEvent fires after copying the handler to a local and checking it for
 * null.
 */
using CalneVio.Services.Device;
using System;

internal class InterruptibleServiceValidator : IDeviceServiceValidator
{
    public virtual bool IsValid
    {
        get
        {
            return true;
        }
    }

    public virtual event EventHandler ServiceInvalidatedEvent;

    protected virtual void raise_ServiceInvalidatedEvent(object sender, EventArgs e)
    {
        EventHandler handler = ServiceInvalidatedEvent;
        if (handler != null)
        {
            handler(sender, e);
        }
    }
}
