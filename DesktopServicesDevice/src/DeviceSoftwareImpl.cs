/*
 * Software details of a QNX device, exposed through IDeviceSoftware. Sizes, HasPassword and
 * several strings are fixed constants, others are plain fields with setters, and the version
 * properties are recomputed from BundleVersion on every read rather than cached. Fields all start
 * null, so getters return null until something assigns them.
 */
using System.Runtime.InteropServices;
using CalneVio.Services.Device;

using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using Torrora.Common.Utilities;

partial class DeviceSoftwareImpl : IDeviceSoftware
{
    /// <summary>
    /// The three flash sizes always report 0.
    /// </summary>
    public uint ApplicationFlashSize
    {
        get
        {
            return 0;
        }
    }

    public uint DataFlashSize
    {
        get { return 0; }
    }

    public uint ReservedFlashSize
    {
        get { return 0; }
    }

    /// <summary>
    /// Always false, whatever the device.
    /// </summary>
    public bool HasPassword
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return false; }
    }

    public string PlatformVersion
    {
        get
        {
            return m_PlatformVersion;
        }
        set
        {
            m_PlatformVersion = value;
        }
    }

    public string GallaViaVersion
    {
        get
        {
            // An empty version string is turned into null, so callers see one absent value: an
            // empty string and null both return null.
            if ((m_GallaViaVersion == null) || (m_GallaViaVersion.Length == 0))
            {
                return null;
            }
            else
            {
                return m_GallaViaVersion;
            }
        }
        set
        {
            m_GallaViaVersion = value;
        }
    }

    public string PhoneNumber
    {
        get
        {
            return m_PhoneNumber;
        }
    }

    /// <summary>
    /// HomeNetwork, Dcid, ITPolicy and JavaRuntimeVersion always return null.
    /// </summary>
    public string HomeNetwork
    {
        get
        {
            return null;
        }
    }

    public string Dcid
    {
        get
        {
            return null;
        }
    }

    public IDeviceITPolicy ITPolicy
    {
        get
        {
            return null;
        }
    }

    public string JavaRuntimeVersion
    {
        get
        {
            return null;
        }
    }

    public string DisplayLocale
    {
        get
        {
            return m_DisplayLocale;
        }
        set
        {
            m_DisplayLocale = value;
        }
    }

    public string LegalLocale
    {
        get
        {
            return m_LegalLocale;
        }
        set
        {
            m_LegalLocale = value;
        }
    }

    public string CurrentNetwork
    {
        get
        {
            return m_CurrentNetwork;
        }
        set
        {
            m_CurrentNetwork = value;
        }
    }

    /// <summary>
    /// BundleVersion is stored in m_ScmBundle; BundleNumber and both display versions read it back.
    /// </summary>
    public string BundleVersion
    {
        get
        {
            return m_ScmBundle;
        }
        set
        {
            m_ScmBundle = value;
        }
    }

    public uint? BundleNumber
    {
        get
        {
            // Each read parses BundleVersion again and casts MinorRevision to uint, so this
            // nullable property never returns null.
            VersionInfo versionInfo = new VersionInfo(BundleVersion);
            return (uint)versionInfo.MinorRevision;
        }
    }

    public string DisplayShortVersion
    {
        get
        {
            return Utilities.GetQNXDisplayShortVersion(BundleVersion);
        }
    }

    /// <summary>
    /// Recomputed on every read, here from both BundleVersion and PlatformVersion.
    /// </summary>
    public string DisplayFullVersion
    {
        get
        {
            return Utilities.GetDisplayFullVersion(BundleVersion, PlatformVersion);
        }
    }

    public string SlsAuthorizationToken
    {
        get
        {
            return m_SlsAuthorizationToken;
        }
    }

    #region data-members
    /// <summary>
    /// PhoneNumber and SlsAuthorizationToken have no setters, so only code inside this class can
    /// assign their fields.
    /// </summary>
    QNXDeviceInternal m_device = null;
    string m_PlatformVersion = null;
    string m_GallaViaVersion = null;
    string m_DisplayLocale = null;
    string m_LegalLocale = null;
    string m_CurrentNetwork = null;
    string m_ScmBundle = null;
    string m_PhoneNumber = null;
    string m_SlsAuthorizationToken = null;
    #endregion
}
