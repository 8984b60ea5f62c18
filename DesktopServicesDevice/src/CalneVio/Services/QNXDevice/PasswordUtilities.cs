/*
 * Derives a challenge response from a password by hashing it with a hex-encoded salt and returning
 * the digest as a hex string. The salt is decoded from hex and the password is encoded as UTF-8.
 * Both are copied into unmanaged buffers so they can be passed as pointers to
 * HashUtilities.HashPassword. With a challenge, the first 64-byte digest is appended to the UTF-8
 * challenge bytes and that buffer is hashed again using the same algorithm, salt and iteration
 * count. Any failure returns null and describes the cause in errorMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CalneVio.Services.Device;

namespace CalneVio.Services.QNXDevice
{
    internal class PasswordUtilities
    {
        /// <summary>
        /// Length in bytes of every digest buffer here, and of the fixed 64-byte copy into
        /// retBytes.
        /// </summary>
        private const uint SHA512_DIGEST_SIZE = 64;

        /// <summary>
        /// Returns the hex digest, or null on failure. errorMessage is written only on a failure
        /// path, so a caller's earlier text survives a successful call. A null challenge returns
        /// the single-pass password hash instead of the challenge response.
        /// </summary>
        public static unsafe string GetChallengeResponseData(int algoId, uint iterCount, string salt,
                                                             string password, string challenge, ref string errorMessage)
        {
            string rootVal = null;

            uint iChallengeSize = 0;
            uint iPasswordSize = 0;
            uint iSaltSize = 0;

            byte[] saltBytes = null;
            byte[] pwBytes = null;
            byte[] dataBytes = null;

            Exception exc = null;

            Encoding encoding = Encoding.UTF8;

            bool bError = false;

            byte* ucSalt = null;
            byte* ucPassword = null;
            byte* ucChallenge = null;
            byte* bytesChallengeResponseData = null;
            byte* challengeResponseHash = null;
            byte* challengeHash = null;

            // Salt and password are both required; the challenge is optional and is checked
            // separately below.
            if (salt != null && password != null)
            {
                saltBytes = Utilities.HexStringToByteArray(salt, false);
                pwBytes = encoding.GetBytes(password);

                if (saltBytes == null || pwBytes == null)
                {
                    bError = true;
                    errorMessage = "PasswordUtilities::GetChallengeResponseData - Impossible to convert Salt and/or Password to Bytes";
                    rootVal = null;
                }
            }
            else
            {
                bError = true;
                errorMessage = "PasswordUtilities::GetChallengeResponseData - Salt and/or Password set to NULL";
                rootVal = null;
            }

            // dataBytes stays null when there is no challenge, and the challenge buffers below are
            // then never allocated.
            if (bError == false)
            {
                if (challenge != null)
                {
                    dataBytes = encoding.GetBytes(challenge);
                }

                try
                {
                    // Marshal.AllocHGlobal throws on failure rather than returning null, so
                    // allocation problems land in the catch block and set bError.
                    ucSalt = (byte*)Marshal.AllocHGlobal(saltBytes.Length).ToPointer();
                    ucPassword = (byte*)Marshal.AllocHGlobal(pwBytes.Length).ToPointer();
                    challengeResponseHash = (byte*)Marshal.AllocHGlobal((int)SHA512_DIGEST_SIZE).ToPointer();


                    if (ucSalt != null)
                    {
                        for (int i = 0; i < saltBytes.Length; ++i)
                        {
                            *(ucSalt + i) = saltBytes[i];
                        }
                    }

                    // Sizes are kept as uint because HashPassword takes uint lengths beside each
                    // pointer.
                    iSaltSize = (uint)saltBytes.Length;

                    if (ucPassword != null)
                    {
                        for (int i = 0; i < pwBytes.Length; ++i)
                        {
                            *(ucPassword + i) = pwBytes[i];
                        }
                    }

                    iPasswordSize = (uint)pwBytes.Length;

                    if (challenge != null)
                    {
                        ucChallenge = (byte*)Marshal.AllocHGlobal(dataBytes.Length).ToPointer();
                        // Room for the challenge followed by one digest, e.g. a 3-byte challenge
                        // "abc" needs 3 + 64 = 67 bytes.
                        bytesChallengeResponseData = (byte*)Marshal.AllocHGlobal(dataBytes.Length + (int)SHA512_DIGEST_SIZE).ToPointer();

                        if (ucChallenge != null)
                        {
                            for (int i = 0; i < dataBytes.Length; ++i)
                            {
                                *(ucChallenge + i) = dataBytes[i];
                            }
                        }
                        iChallengeSize = (uint)dataBytes.Length;
                    }


                }
                catch (Exception e)
                {
                    // The exception text is folded into errorMessage; rootVal stays null, so the
                    // method returns null.
                    exc = e;
                    bError = true;
                    errorMessage = String.Format("PasswordUtilities::GetChallengeResponseData - Impossible to allocate ucPassword or ucChallenge or bytesChallengeResponseData - {0}", exc.Message);
                    rootVal = null;
                }
            }

            // Hashing runs only when both input checks and allocations succeeded.
            if (bError == false)
            {
                if (challengeResponseHash != null)
                {

                    // First pass: salted, iterated hash of the password bytes into
                    // challengeResponseHash.
                    if (HashUtilities.HashPassword((_HashFunctionEnum)algoId, iterCount, ucSalt, iSaltSize, ucPassword, iPasswordSize, challengeResponseHash, SHA512_DIGEST_SIZE))
                    {
                        if (challenge != null)
                        {
                            // Builds challenge || hash. For "abc", bytes 0..2 hold the challenge
                            // and bytes 3..66 hold the first digest.
                            for (uint i = 0; i < iChallengeSize; ++i)
                            {
                                bytesChallengeResponseData[i] = ucChallenge[i];
                            }
                            for (uint i = 0; i < SHA512_DIGEST_SIZE; ++i)
                            {
                                bytesChallengeResponseData[iChallengeSize + i] = challengeResponseHash[i];
                            }
                            challengeHash = (byte*)Marshal.AllocHGlobal((int)SHA512_DIGEST_SIZE).ToPointer();

                            // Second pass hashes the combined buffer (iChallengeSize + 64 bytes)
                            // with the same salt and iteration count, giving the value returned to
                            // the caller.
                            if (HashUtilities.HashPassword((_HashFunctionEnum)algoId, iterCount, ucSalt, iSaltSize, bytesChallengeResponseData, iChallengeSize + SHA512_DIGEST_SIZE, challengeHash, SHA512_DIGEST_SIZE))
                            {
                                // Copies the digest into managed memory before conversion, since
                                // the unmanaged buffers are freed below.
                                byte[] retBytes = new byte[64];

                                for (int i = 0; i < 64; ++i)
                                {
                                    retBytes[i] = challengeHash[i];
                                }

                                rootVal = Utilities.ByteArrayToHexString(retBytes, false);
                                if (rootVal == null)
                                {
                                    errorMessage = "PasswordUtilities::GetChallengeResponseData - Impossible to Convert Challenge Data to String";
                                }
                            }
                            else
                            {
                                rootVal = null;
                                errorMessage = "PasswordUtilities::GetChallengeResponseData - Impossible to compute Password Hash";
                            }
                        }
                        else
                        {
                            // No challenge: the first-pass digest itself is hex-encoded and
                            // returned.
                            byte[] retBytes = new byte[64];

                            for (int i = 0; i < 64; ++i)
                            {
                                retBytes[i] = challengeResponseHash[i];
                            }

                            rootVal = Utilities.ByteArrayToHexString(retBytes, false);
                            if (rootVal == null)
                            {
                                errorMessage = "PasswordUtilities::GetChallengeResponseData - Impossible to Convert Challenge Data to String";
                            }
                        }
                    }
                    else
                    {
                        rootVal = null;
                        errorMessage = "PasswordUtilities::GetChallengeResponseData - Impossible to Challenge Password Hash";
                    }

                    // Frees run after the result has been converted to a managed string, so the
                    // returned value does not depend on these buffers.
                    Marshal.FreeHGlobal(new IntPtr(ucPassword));
                    Marshal.FreeHGlobal(new IntPtr(ucSalt));
                    Marshal.FreeHGlobal(new IntPtr(ucChallenge));
                    Marshal.FreeHGlobal(new IntPtr(bytesChallengeResponseData));
                    Marshal.FreeHGlobal(new IntPtr(challengeResponseHash));
                    Marshal.FreeHGlobal(new IntPtr(challengeHash));
                }
            }

            // Null here means one of the error paths above was taken, and errorMessage says which.
            return rootVal;
        }

        /// <summary>
        /// Instances carry no state; the work is done by the static method.
        /// </summary>
        public PasswordUtilities()
        {
        }
    }
}
