namespace CalneVio.Services.DeviceManager.Characteristics
{
  #region Namespace Inclusions
  using System;
  using System.IO;
  using System.Security.Cryptography;
  using Torrora.Common.Filesystem;
  #endregion

  /// <summary>
  /// Provides various SecurityValidators used to check if files are authentic.
  /// </summary>
  public class SecurityValidators
  {
    #region Public Methods
    /// <summary>
    /// Returns a boolean indicating whether file is authentic image.
    /// </summary>
    /// <param name="filename">Physical file path.</param>
    /// <param name="checksum">Expected SHA1 checksum as uppercase hexadecimal.</param>
    /// <returns>True indicates valid file, false means invalid.</returns>
    public bool Sha1ChecksumIsValid(string filename, string checksum)
    {
      bool isValid = false;

      IFilePath sufile = new FilePath(filename);
      if (sufile.Exists)
      {
        string sha1Hash;

        using (FileStream sufileStream = File.OpenRead(filename))
        {
          using (SHA1Managed sha1 = new SHA1Managed())
          {
            var hash = sha1.ComputeHash(sufileStream);
            // BitConverter yields uppercase pairs like "0A-1B"; removing dashes gives "0A1B", so
            // the expected checksum must be uppercase hex without separators.
            sha1Hash = BitConverter.ToString(hash).Replace("-", string.Empty);
          }
        }

        // Comparison is ordinal and case-sensitive, so a lowercase checksum never matches.
        isValid = (checksum == sha1Hash);
      }

      // A missing file and a mismatched hash both reach this warning and return false.
      if (!isValid)
      {
        LogService.Logger.WarnFormat("{0} Failed SHA1Checksum", filename);
      }

      return isValid;
    }

    #endregion
  }
}
