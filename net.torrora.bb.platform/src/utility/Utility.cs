using System;
using System.Collections;

namespace net.torrora.bb.platform.utility
{
	/// <summary>General utility functions for the message bus.</summary>
	public class Utility 
	{
		internal static readonly byte[] HEX_CHAR_TABLE = {
			(byte) '0', (byte) '1', (byte) '2', (byte) '3',
			(byte) '4', (byte) '5', (byte) '6', (byte) '7',
			(byte) '8', (byte) '9', (byte) 'A', (byte) 'B',
			(byte) 'C', (byte) 'D', (byte) 'E', (byte) 'F'
		};

		private Utility() {}

		/// <returns>true if array1 and array2 are identical: the arrays
		/// are the same length and the byte at each position in 
		/// identical in both arrays</returns>
		public static bool isIdentical(byte[] array1, byte[] array2) 
		{
			// Two nulls compare as not identical; the length check comes first, before the
			// reference check.
			if (array1 == null || array2 == null || array1.Length != array2.Length) 
			{
				return false;
			}
			if (array1 == array2) 
			{
				return true;
			}
			int array1Length = array1.Length;
			int i = 0;
			while (i < array1Length && array1[i] == array2[i]) 
			{
				i++;
			}
			return i == array1Length;
		}

		/// <summary>Converts a raw byte array to string represented in hexadecimal representation.</summary>
		/// <param name="raw">The byte array to convert.</param>
		/// <returns>The byte array contents represented as a hexadecimal string.</returns>
		public static String toHexString(byte[] raw) 
		{
			byte[] hex	= new byte[2 * raw.Length];
			int index	= 0;
			for (int i	= 0 ; i < raw.Length; i++) 
			{
				int v = (int) raw[i] & 0xFF;
				// The high nibble comes first: 0x3C gives "3C".
				hex[index++] = HEX_CHAR_TABLE[v >> 4];
				hex[index++] = HEX_CHAR_TABLE[v & 0xF];
			}
			return System.Text.Encoding.Default.GetString(hex);
		}

		/// <summary>Converts a hexadecimal string into a byte array.
		/// It accepts lowercase and uppercase hex characters.</summary>
		/// <param name="hexString">The string to convert to a byte array.</param>
		/// <returns>The hexadecimal string converted to a byte array.</returns>
		public static byte[] fromHexStringToByteArray(String hexString) 
		{
			// An odd length is rejected because every byte needs two hex characters.
			if (hexString.Length % 2 != 0) 
			{
				throw new FormatException("hexString is invalid");
			}
			// Uppercasing first lets one branch in HexCharToByte handle both cases.
			byte[] temp = System.Text.Encoding.Default.GetBytes(hexString.ToUpper());
			byte[] result = new byte[temp.Length / 2];

			for (int i = 0 ; i < result.Length ; i++) 
			{
				int index = i * 2;
				byte aResult = HexCharToByte(temp[index]);
				// Example: "7F" gives 7, shifted to 0x70, then 0x0F is OR'd in to make 0x7F.
				aResult <<= 4; // Move the first char's value to the upper bits.
				aResult |= HexCharToByte(temp[index + 1]); // Insert the value of the next char in the resultant byte.
				result[i] = aResult;
			}
			return result;
		}

		private static byte HexCharToByte(byte aChar) 
		{
			if (aChar >= (byte) '0' && aChar <= (byte) '9') 
			{
				return (byte) (aChar - '0');
			}
			if (aChar >= (byte) 'A' && aChar <= (byte) 'F') 
			{
				// 55 is 'A' - 10, so 'A'..'F' map to 10..15.
				return (byte) (aChar - 55);
			}
			// Should not reach this point.
			return 0;
		}
		
		/// <summary>This function parses the tokens in the input string tokens delimited by the tokenSep string and insert them into the output hashtable.
		/// The key/value pairs should follow this syntax: "key1=value1;key2=value2;key3=value3" where "=" and ";" are the nameValueSep and tokenSep respectively."</summary>
		/// <param name="tokens">The input string that contains the key/value pairs.</param>
		/// <param name="tokenSep">The sting that separates the key/value pairs.</param>
		/// <param name="nameValueSep">The string that separates the key and the value.</param>
		/// <returns>The hashtable with the inserted key/value pairs.</returns>
		public static Hashtable StringTokens(String tokens, String tokenSep, String nameValueSep) 
		{
			Hashtable anHashtable = new Hashtable();
			StringTokenizer st = new StringTokenizer(tokens, tokenSep);
			while (st.hasMoreTokens()) 
			{
				String token = st.nextToken();
				//Parse each token and insert the values in the hashtable.
				if (token.Length != 0) 
				{
					
					// Only the first separator splits, so "a=b=c" gives key "a" and value "b=c".
					int indexOfSeparator = token.IndexOf(nameValueSep); 
					String aKey;
					String aValue = null;
					if (indexOfSeparator != -1) 
					{
						// Key=Value pair exists
						aKey = token.Substring(0, indexOfSeparator); 
						aValue = token.Substring(indexOfSeparator + 1); 
						if (aValue.Length != 0) 
						{ 
							aValue = aValue.Trim(); 
						}
					} 
					else 
					{
						// only key exists
						aKey = token; 
						// A bare key maps to an empty string, never null.
						aValue = string.Empty; 
					}
					aKey = aKey.Trim();
					// For a duplicate key the last value wins.
					anHashtable[aKey] = aValue;
				}
			}
			return anHashtable;
		}
	
		// --- For compat between Java and Compact NetFramework
		// Need a special float/int convertor because BitConverter in CF does not support either
		public static byte[] floatToIntBits(float number)
		{
			// BitConverter returns bytes in machine order; reversing them gives network
			// (big-endian) order on little-endian hosts.
			byte[] bytes = BitConverter.GetBytes(number);
			// netorder toint32 conversion
			byte[] aByte = new byte[4];
			for (int i = 0; i < 4; i++)
				aByte[3 - i] = bytes[i];
		
			return aByte;
		}
	}
}
