/*
 * Checks a file's SHA-1 digest against an expected hex string; a missing file yields false rather
 * than an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Torrora.Common.Filesystem;

namespace CalneVio.Services.Common
{
    public class SecurityValidators
    {
        public bool Sha1ChecksumIsValid(string filename, string checksum)
        {
            var result = false;

            IFilePath file = new FilePath(filename);
            if (file.Exists)
            {
                string calculatedChecksum;
                using (var fileStream = File.OpenRead(filename))
                using (var sha1 = new SHA1Managed())
                {
                    var hash = sha1.ComputeHash(fileStream);
                    // BitConverter gives uppercase pairs with dashes, so bytes 0x0A 0xFF become
                    // "0A-FF" and then "0AFF". The comparison below is case-sensitive, so a
                    // lowercase checksum of the same bytes fails.
                    calculatedChecksum = BitConverter.ToString(hash).Replace("-", String.Empty);
                }

                result = checksum == calculatedChecksum;
            }

            return result;
        }
    }
}
