using System;
using System.IO;
using System.Text;
using Torrora.Common.Utilities;

namespace Torrora.Media.Format.MPEG4
{
	/// <summary>
	/// Reads big-endian integers and strings from a stream; a short read before the end of the
	/// stream is read again until the bytes asked for have come.
	/// </summary>
	public class BigEndianStreamReader
	{
		private string BytesToHexString(byte[] bytes)
		{
			StringBuilder hexValue = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				// Convert integer 246 to a  string containing "F6".
				hexValue.Append(bytes[i].ToString("X2"));
			}
			return hexValue.ToString();
		}

		public int ReadInt(Stream inputStream)
		{
			var bytes = ReadBytes(inputStream, 4);
			string value = BytesToHexString(bytes);
			// Parsing the hex text in base 16 turns the bytes most significant first into a signed
			// value, so bytes 00 00 01 00 give 256.
			return (Convert.ToInt32(value, 16));
		}

		public long ReadLong(Stream inputStream)
		{
			long part1 = ReadInt(inputStream);

			//must mask this out so it doesn't overflow
			long part2 = ReadInt(inputStream) & 0xFFFFFFFF;
			// part1 stays signed, so the high word carries the sign of the result.
			return (part1 << 32) + part2;
		}

		public byte[] ReadBytes(Stream inputStream, int numberOfBytes)
		{
			var buffer = new byte[numberOfBytes];
			// Read is repeated until the buffer is full; only at end of stream does the rest of
			// the buffer stay zero, so later fields are read as zeros.
			int offset = 0;
			while (offset < numberOfBytes)
			{
				int read = inputStream.Read(buffer, offset, numberOfBytes - offset);
				if (read <= 0)
				{
					break;
				}
				offset += read;
			}
			return buffer;
		}

		public string ReadString(Stream inputStream, int numberOfBytes)
		{
			var buffer = ReadBytes(inputStream, numberOfBytes);
			return Encoding.UTF8.GetString(buffer).Trim().TrimEnd('\0');
		}

		public string ReadNullTerminatedUnicodeString(Stream inputStream)
		{
			var s = new StringBuilder();
			char chr;
			
			// Reads two-byte UTF-16 little-endian characters until a zero character; a string with
			// no terminator keeps reading past its data.
			while ((chr = ReadUnicodeChar(inputStream)) != 0)
			{
				s.Append(chr);
			}

			return s.ToString();
		}

		public char ReadUnicodeChar(Stream inputStream)
		{
			byte[] buffer = ReadBytes(inputStream, 2);
			return System.Text.Encoding.Unicode.GetChars(buffer)[0];
		}

		public string ReadUnicodeString(Stream inputStream, int numberOfCharacters)
		{
			byte[] buffer = ReadBytes(inputStream, numberOfCharacters * 2);
			return Encoding.Unicode.GetString(buffer).TrimEnd('\0');
		}

		public Guid PeekAtGuid(Stream inputStream)
		{
			long position = inputStream.Position;
			Guid guid = ReadGUID(inputStream);
			inputStream.Seek(position, SeekOrigin.Begin);
			return guid;
		}

		public Guid ReadGUID(Stream inputStream)
		{
			byte[] buffer = ReadBytes(inputStream, 16);
			// The Guid constructor uses the bytes in its own mixed-endian layout, not big-endian
			// order.
			return new Guid(buffer);
		}

		public short ReadShort(Stream inputStream)
		{
			int hiByte = BinaryHelpers.ReadByteNoEof(inputStream);
			int loByte = BinaryHelpers.ReadByteNoEof(inputStream);
			// The high byte comes first, so 0x12 followed by 0x34 gives 0x1234.
			return (short)((hiByte << 8) | loByte);
		}

		public void SkipBytes(Stream inputStream, int bytesToSkip)
		{
			// Seeking relative to the current position needs a seekable stream, and a negative
			// count moves backward.
			inputStream.Seek(bytesToSkip, SeekOrigin.Current);
		}

		public uint ReadUInt(Stream inputStream)
		{
			var bytes = ReadBytes(inputStream, 4);
			string value = BytesToHexString(bytes);
			return (Convert.ToUInt32(value, 16));
		}
	}
}
