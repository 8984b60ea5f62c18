/*
 * Holds the progress of a device support task as given to SetProgressInformation, which stores the
 * operation and a value that Progress reports unchanged. Both descriptions are always null,
 * sub-task progress is always zero, and both incremental-progress flags are always true.
 */
using CalneVio.Services.Device.Support;
using System;
using System.ComponentModel;

internal partial class DeviceSupportProgress : IDeviceSupportProgress
{
    private float m_progress;
    private DeviceSupportTask m_operation;

    public DeviceSupportProgress()
    {
        // Progress reads zero until SetProgressInformation is first called.
        m_progress = 0f;
    }

    public void SetProgressInformation(DeviceSupportTask operation, float progress)
    {
        m_operation = operation;
        m_progress = progress;
    }

    public virtual string Description
    {
        get
        {
            return null;
        }
    }

    public virtual float Progress
    {
        get
        {
            return m_progress;
        }
    }

    public virtual bool IsIncrementalProgressAvailable
    {
        get
        {
            return true;
        }
    }

    public virtual string DescriptionSubTask
    {
        get
        {
            return null;
        }
    }

    public virtual float ProgressSubTask
    {
        get
        {
            return 0f;
        }
    }

    public virtual bool IsIncrementalProgressSubTaskAvailable
    {
        get
        {
            return true;
        }
    }
}
