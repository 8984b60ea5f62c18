// Stand-in for the native device library: the password hashing of the tablet's challenge login.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

public enum _HashFunctionEnum { HASH_SHA1 = 1, HASH_SHA256 = 2, HASH_SHA512 = 3 }

public static unsafe class HashUtilities
{
    /// <summary>
    /// Salted, iterated hash: H(salt + data), then H(salt + previous) for each further iteration;
    /// the digest is copied into output (zero-filled past the digest). False for an unknown function.
    /// </summary>
    public static bool HashPassword(_HashFunctionEnum function, uint iterations, byte* salt, uint saltSize, byte* data, uint dataSize, byte* output, uint outputSize)
    {
        HashAlgorithm algorithm = function == _HashFunctionEnum.HASH_SHA1 ? (HashAlgorithm)SHA1.Create()
            : function == _HashFunctionEnum.HASH_SHA256 ? (HashAlgorithm)SHA256.Create()
            : function == _HashFunctionEnum.HASH_SHA512 ? SHA512.Create() : null;
        if (algorithm == null) return false;

        using (algorithm)
        {
            byte[] saltBytes = NativeDevice.Native.Bytes(salt, (int)saltSize);
            byte[] current = NativeDevice.Native.Bytes(data, (int)dataSize);
            for (uint i = 0; i < Math.Max(1u, iterations); i++)
            {
                byte[] input = new byte[saltBytes.Length + current.Length];
                Buffer.BlockCopy(saltBytes, 0, input, 0, saltBytes.Length);
                Buffer.BlockCopy(current, 0, input, saltBytes.Length, current.Length);
                current = algorithm.ComputeHash(input);
            }
            for (uint i = 0; i < outputSize; i++) output[i] = i < current.Length ? current[i] : (byte)0;
        }
        return true;
    }
}
