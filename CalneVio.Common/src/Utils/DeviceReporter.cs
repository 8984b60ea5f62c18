/*
 * Builds a pipe-delimited device usage report from installation values in the registry and
 * properties of an IDevice, and posts it over HTTP. GetDesktopValue reads one entry through a
 * shared RegistryService and then inspects that service's Status, so each status check must
 * directly follow the read it describes. Missing data is written as "ERROR:" plus a ReporterError
 * number. The report is wrapped in a private IDeviceReport whose MD5 hex hash lets callers compare
 * two reports. SendDeviceReport accepts only that wrapper type.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using CalneVio.Common.Logger;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;

namespace CalneVio.Common.Utils
{
  public class DeviceReporter
  {
    /// <summary>
    /// A single instance shared by all static methods; its Status reflects only the most recent
    /// read.
    /// </summary>
    private static readonly RegistryService _rs;
    static DeviceReporter()
    {
			_rs = new RegistryService();
    }

    /// <summary>
    /// These numbers appear verbatim in report text, e.g. NoRegistryKey becomes "ERROR:2", so
    /// changing them changes the reported output.
    /// </summary>
    public enum ReporterError
    {
      Unknown = 0,
      NoValue = 1,
      NoRegistryKey = 2,
      RegistryException = 3,
    };


    internal static string ReadDesktopRegistryValue(string value)
		{
			// Yields null when the entry is missing or is not stored as a string.
			return _rs.ReadEntryFromRegistry("SOFTWARE\\ZalroLia\\Common\\Installations\\Desktop", value, Registry.LocalMachine) as string;
    }

    internal static string GetDesktopValueErrorString()
    {
      ReporterError error = ReporterError.Unknown;

      switch(_rs.Status) 
      {
        // A successful read that still ends up here means the value was null or empty, hence
        // NoValue.
        case RegistryService.RegistryServiceStatus.NoError: 
          error = ReporterError.NoValue;
          break;
        case RegistryService.RegistryServiceStatus.NoRegistryKey:
          error = ReporterError.NoRegistryKey;
          break;
        case RegistryService.RegistryServiceStatus.RegistryException:
          error = ReporterError.RegistryException;
          break;
        default:
          error = ReporterError.Unknown;
          break;
      }

      return GetErrorString(error);
    }

    internal static string GetErrorString(ReporterError errorId)
    {
       // For example, NoValue produces "ERROR:1".
       var sb = new StringBuilder("ERROR:");
       sb.Append((int)errorId);
       return sb.ToString();
    }


    internal static string GetDesktopValue(string key)
    {
      var value = ReadDesktopRegistryValue(key);

      // Example: an empty "DateInstalled" with status NoError is written as "ERROR:1", and a
      // missing key is written as "ERROR:2".
      if(_rs.Status != RegistryService.RegistryServiceStatus.NoError
        || string.IsNullOrEmpty(value))
      {
        value = GetDesktopValueErrorString();
      }

      return value;
    }

    private static string BuildBaseDeviceReport(IDevice device)
    {    
      const string deliverBatchName = "DesktopMgrUsage";
      const string deliverFormat = "1";

      // The output is two header lines followed by one data line. Every field ends in "|", so
      // callers can append further fields directly.
      var sb = new StringBuilder();

      // need to write out the first header line
      sb.AppendLine("Batch|" + deliverBatchName+"|"+ deliverFormat +"||||||||||");

      //then the second one
      sb.AppendLine("DesktopUID|OriginalVersion|OriginalVersionInstallTime|Version|InstallTime|InstallMethod|PIN|HWID|VendorID|PlatformVersion|AppVersion|dateConnected|");

      sb.Append(GetDesktopValue("InstallationGUID") + "|");     // DesktopUID (GUID)
      sb.Append(GetDesktopValue("VersionOriginallyInstalled") + "|");// OriginalVersion (String)
      sb.Append(GetDesktopValue("DateOriginallyInstalled") + "|");   // OriginalVersionInstallTime (Date)
      sb.Append(GetDesktopValue("VersionInstalled") + "|");          // Version (String)
      sb.Append(GetDesktopValue("DateInstalled") + "|");             // InstallTime (Date)
      sb.Append(GetDesktopValue("InstallationMethod") + "|");        // InstallMethod (String)
      // Uppercase hex with no prefix, e.g. 255 is written as "FF".
      sb.Append(device.PIN.ToString("X") + "|");                            // PIN (Hex only)

      // A device without a hardware ID is reported as "0" rather than an error code.
      sb.Append((device.HardwareID.HasValue ? device.HardwareID.Value.ToString("X") : "0") + "|");  // HardwareID (Hex only)
      sb.Append((device.VendorID.HasValue ? device.VendorID.ToString() : "0") + "|");               // VendorID (Int)
      
      if (!string.IsNullOrEmpty(device.PlatformVersion))
      {
        sb.Append(device.PlatformVersion + "|"); // OS (String)
      }
      else
      {
        sb.Append(GetErrorString(ReporterError.NoValue) + "|");
      }

      if (!string.IsNullOrEmpty(device.GallaViaAppsVersion))
      {
        sb.Append(device.GallaViaAppsVersion + "|"); // DTMVersion
      }
      else
      {
        sb.Append(GetErrorString(ReporterError.NoValue) + "|");
      }

      return sb.ToString();
    }

    /// <summary>
    /// Builds a report for a newly connected device.
    /// </summary>
    public static IDeviceReport BuildDeviceConnectedReport(IDevice device)
    {
      var sb = new StringBuilder();

      sb.Append(BuildBaseDeviceReport(device));

      // The final dateConnected field, using today's local date as two-digit month, day and year
      // with no time part.
      sb.Append(DateTime.Today.ToString("MM-dd-yy") + "|");             // dateConnected (Date)

      return new InternalDeviceReport(sb.ToString());
    }

    public static bool SendDeviceReport(IDeviceReport report)
    {
      // type check for internal report class
      var internalReport = report as InternalDeviceReport;
      // Reports not built by this class are rejected without any network traffic.
      if (internalReport == null)
        return false;

      var deliveryUrl = "https://reporting.example/ReportProcessor/";

      var request = WebRequest.Create(deliveryUrl);

      request.ContentType = "application/x-www-form-urlencoded";
      request.Method = "POST";

      try
      {
        // Encoding.ASCII turns every non-ASCII character into '?' before sending.
        var byteStream = Encoding.ASCII.GetBytes(internalReport.Report);
        request.ContentLength = byteStream.Length;

        using (var requestStream = request.GetRequestStream())
        {
          requestStream.Write(byteStream, 0, byteStream.Length);
        }

        // HttpWebResponse.GetResponse throws a WebException for error status codes, so this check
        // only catches other non-200 replies.
        using (var response = (HttpWebResponse)request.GetResponse())
        {
          if (response.StatusCode != HttpStatusCode.OK)
          {
            LogService.Logger.Error("Could not send device report.");
            return false;
          }
        }
        
        return true;
      }
      catch (WebException e)
      {
        LogService.Logger.InfoFormat("Could not send device report. [{0}]", e.Message);
        return false;
      }
    }

    /// <summary>
    /// Provides a hash of input based on MD5 hash algorithm.
    /// </summary>
    public static string GetStringHash(string input)
    {
      var hashAlgorithm = MD5.Create();

      var hashSource = Encoding.ASCII.GetBytes(input);
      // MD5 yields 16 bytes, so the resulting string is 32 lowercase hex characters.
      var hashedInput = hashAlgorithm.ComputeHash(hashSource);

      var sb = new StringBuilder();

      for (var i = 0; i < hashedInput.Length; i++)
      {
        // this formats byte as a string representing a hexadecimal number with two digits, such as 0f, 20 or 7c.
        sb.Append(hashedInput[i].ToString("x2"));
      }

      return sb.ToString();
    }

    private class InternalDeviceReport : IDeviceReport
    {
      public InternalDeviceReport(string report)
      {
        _report = report;
      }

      private readonly string _report;

      public string Report
      {
        get
        {
          return _report;
        }
      }

      public bool IsEqual(string inputHash)
      {
        // The hash is recomputed on every call. A null inputHash compares as unequal and returns
        // false.
        return Hash.CompareTo(inputHash) == 0;
      }

      public string Hash
      {
        get
        {
          // The hash is not cached and is rebuilt from _report on each access.
          return DeviceReporter.GetStringHash(_report);
        }
      }
    }

    public interface IDeviceReport
    {
      /// <summary>
      /// Indicates whether the report hashes are equal.
      /// This may be helpful to determine if a report must be sent.
      /// </summary>
      bool IsEqual(string hash);
      /// <summary>
      /// Provides a string hash of the report string.
      /// </summary>
      string Hash { get; }
    }
  }
}
