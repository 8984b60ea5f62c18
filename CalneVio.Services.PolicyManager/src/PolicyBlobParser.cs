/*
 * Turns a policy blob into a PolicySet. The blob is a sequence of entries, each made of a one-byte
 * tag, a variable-length length and that many value bytes. Supported tags are looked up in a
 * static table that maps InternalPolicyTags to a tag byte and a PolicyItem. Group tags add no
 * value of their own, so their contents are parsed as ordinary entries, and the CertSync group
 * changes the meaning of two tags for the rest of the blob. Parsing stops quietly at the first
 * malformed entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CalneVio.Common.Policy;

namespace CalneVio.Services.PolicyManager
{
    public class PolicyBlobParser
    {
        /// <summary>
        /// Built once by the first parser and shared by every later instance.
        /// </summary>
        private static Dictionary<InternalPolicyTags, BlobSectionValues> PolicyTagValues;
        /// <summary>
        /// Reset at the start of each parse; once set, it stays set until the blob ends.
        /// </summary>
        private bool CertSyncSubGroupFound;

        public PolicyBlobParser()
        {
            InitializePolicySet();
        }

        private void InitializePolicySet()
        {
            if (PolicyTagValues == null)
            {
                PolicyTagValues = new Dictionary<InternalPolicyTags, BlobSectionValues>();
                PolicyTagValues.Add(InternalPolicyTags.MessagePrompt, new BlobSectionValues(80, PolicyItem.MessagePrompt));

                PolicyTagValues.Add(InternalPolicyTags.ShowApplicationLoader, new BlobSectionValues(81, PolicyItem.ShowApplicationLoader));
                PolicyTagValues.Add(InternalPolicyTags.AutoBackupEnabled, new BlobSectionValues(86, PolicyItem.AutoBackupEnabled));
                PolicyTagValues.Add(InternalPolicyTags.AutoBackupFrequency, new BlobSectionValues(87, PolicyItem.AutoBackupFrequency));
                PolicyTagValues.Add(InternalPolicyTags.AutoBackupIncludeAll, new BlobSectionValues(88, PolicyItem.AutoBackupIncludeAll));
                PolicyTagValues.Add(InternalPolicyTags.AutoBackupExcludeEmail, new BlobSectionValues(89, PolicyItem.AutoBackupExcludeEmail));
                PolicyTagValues.Add(InternalPolicyTags.AutoSignature, new BlobSectionValues(94, PolicyItem.AutoSignature));
                PolicyTagValues.Add(InternalPolicyTags.ForwardInCradle, new BlobSectionValues(95, PolicyItem.ForwardInCradle));

                PolicyTagValues.Add(InternalPolicyTags.DevicePasswordCacheTimeout, new BlobSectionValues(4, PolicyItem.DevicePasswordCacheTimeout));
                PolicyTagValues.Add(InternalPolicyTags.AllowDesktopAddins, new BlobSectionValues(5, PolicyItem.AllowDesktopAddins));
                PolicyTagValues.Add(InternalPolicyTags.AllowDeviceSwitch, new BlobSectionValues(6, PolicyItem.AllowDeviceSwitch));
                PolicyTagValues.Add(InternalPolicyTags.DisableCheckforUpdatesLink, new BlobSectionValues(8, PolicyItem.DisableCheckForUpdatesLink));
                PolicyTagValues.Add(InternalPolicyTags.DisableMediaSynchronization, new BlobSectionValues(10, PolicyItem.DisableMediaSynchronization));
                PolicyTagValues.Add(InternalPolicyTags.AllowExternalDeviceSoftwareServers, new BlobSectionValues(11, PolicyItem.AllowExternalDeviceSoftwareServers));
                PolicyTagValues.Add(InternalPolicyTags.GenerateEncryptedBackupFiles, new BlobSectionValues(13, PolicyItem.GenerateEncryptedBackupFiles));
                PolicyTagValues.Add(InternalPolicyTags.AllowGallaViaDesktopSoftwareStatistics, new BlobSectionValues(14, PolicyItem.AllowGallaViaDesktopSoftwareStatistics));
                PolicyTagValues.Add(InternalPolicyTags.AllowIPModemapplication, new BlobSectionValues(15, PolicyItem.AllowIPModemapplication));
                // Tags 5 and 4 repeat those of AllowDesktopAddins and DevicePasswordCacheTimeout.
                // IsSupportedBlobTag maps them to AllowDisablingRNG or RandomSourceURL only after
                // the CertSync group has been seen.
                PolicyTagValues.Add(InternalPolicyTags.AllowDisablingRNG, new BlobSectionValues(5, PolicyItem.AllowDisablingRNG));
                PolicyTagValues.Add(InternalPolicyTags.RandomSourceURL, new BlobSectionValues(4, PolicyItem.RandomSourceURL));

                // Group entries carry only a tag, so their PolicyItem stays at its default value.
                PolicyTagValues.Add(InternalPolicyTags.SubPolicyGroup, new BlobSectionValues(100));
                PolicyTagValues.Add(InternalPolicyTags.CertSyncSubPolicyGroup, new BlobSectionValues(0x71));
                PolicyTagValues.Add( InternalPolicyTags.ForceAppLoaderUpdate , new BlobSectionValues(16, PolicyItem.ForceAppLoaderUpdate));
            }
        }

        public PolicySet ParsePolicyBlob(byte[] blob, uint devPin)
        {
            // A null blob yields null rather than an empty set; an empty blob yields an empty set
            // holding only the PIN.
            if (blob == null)
                return null;
            CertSyncSubGroupFound = false;

            PolicySet policySet = new PolicySet();
            policySet.DevicePin = devPin;

            for (int count = 0; count < blob.Length; count++)
            {
                int length = 0;
                int lengthCount = 0;
                int policyValueStart = 0;
                bool lengthValid = true;

                // Reads up to five bytes of a big-endian base-128 length. The low 7 bits of each
                // byte are appended, and a clear top bit ends the length. For example, bytes 0x81
                // 0x05 give (1 << 7) | 5 = 133 with lengthCount 2.
                for (int i = 0; i < 5; i++)
                {
                    // Fails when the length bytes run past the blob's end or when another 7-bit
                    // shift would overflow an int.
                    if (count + 1 + i >= blob.Length || length > (int.MaxValue >> 7))
                    {
                        lengthValid = false;
                        break;
                    }
                    lengthCount++;
                    int currentByte = blob[count + 1 + i] & 0x7F;
                    length <<= 7;
                    length |= currentByte;
                    if ((blob[count + 1 + i] & 0x80) == 0)
                    {
                        break;
                    }
                }

                policyValueStart = lengthCount + count + 1;

                // A truncated length, or a value reaching past the end, ends the parse and keeps
                // the entries already added.
                if (!lengthValid || length > blob.Length - policyValueStart)
                    break;

                PolicyItem key;
                if (IsSupportedBlobTag(blob[count], out key))
                {
                    if (blob[count] == PolicyTagValues[InternalPolicyTags.SubPolicyGroup].Tag)
                    {
                        // With the loop's own increment, this skips only the tag and length bytes,
                        // so the next pass reads the group's contents as nested entries.
                        count += lengthCount;
                        continue;
                    }
                    else if (blob[count] == PolicyTagValues[InternalPolicyTags.CertSyncSubPolicyGroup].Tag)
                    {
                        count += lengthCount;
                        CertSyncSubGroupFound = true;
                        continue;
                    }
                    // A value longer than one byte becomes a trimmed Windows-1252 string, a single
                    // byte is stored as a byte, and an empty value adds nothing.
                    if (length > 1)
                        policySet.AddPolicy(key, ByteToString(blob, policyValueStart, length).Trim());
                    else if (length == 1)
                        policySet.AddPolicy(key, blob[policyValueStart]);
                }
                // Skips the length and value bytes; with the loop's increment this lands on the
                // next tag. For example, a tag at 0 with one length byte and a 2-byte value sets
                // count to 3, then 4. Unsupported tags are skipped the same way.
                count += length + lengthCount;
            }
            return policySet;
        }

        /// <summary>
        /// Scans the table for an entry with this tag and reports its PolicyItem; group tags also
        /// return true, with a default key.
        /// </summary>
        private bool IsSupportedBlobTag(byte tag, out PolicyItem _key)
        {
            _key = 0;
            foreach (KeyValuePair<InternalPolicyTags, BlobSectionValues> kvp in PolicyTagValues)
            {
                if (kvp.Value.Tag == tag)
                {
                    _key = kvp.Value.policyItem;
                    // Tags 5 and 4 match more than one entry, so after the CertSync group the key
                    // is forced to the RNG items whichever entry matched.
                    if (CertSyncSubGroupFound && tag == PolicyTagValues[InternalPolicyTags.AllowDisablingRNG].Tag)
                    {
                        _key = PolicyItem.AllowDisablingRNG;
                    }
                    else if (CertSyncSubGroupFound && tag == PolicyTagValues[InternalPolicyTags.RandomSourceURL].Tag)
                    {
                        _key = PolicyItem.RandomSourceURL;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes length bytes from start as Windows-1252; the caller has already checked that
        /// they lie inside the blob.
        /// </summary>
        public static string ByteToString(byte[] blob, int start, int length)
        {
            Encoding enc = Encoding.GetEncoding("Windows-1252");
            return enc.GetString(blob, start, length);
        }
    }

    /// <summary>
    /// Pairs a tag byte with the PolicyItem it fills; group entries use the one-argument
    /// constructor and leave policyItem unset.
    /// </summary>
    public class BlobSectionValues
    {
        public BlobSectionValues(byte bytevalue)
        {
            Tag = bytevalue;
        }

        public BlobSectionValues(byte bytevalue, PolicyItem _policyItem)
        {
            Tag = bytevalue;
            this.policyItem = _policyItem;
        }

        public byte Tag { get; private set; }

        public PolicyItem policyItem { get; set; }
    }
}
