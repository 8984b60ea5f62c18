using System;
using System.IO;

namespace net.torrora.bb.platform.utility.tle
{
	/// <summary>
	/// VariableValueEncoding provides VL (Variable-Length) data encoding and decoding mechanisms per the TLE specification.
	/// The VL of the TLE encoding is used to encode the TLE object metadata, namely the object types and object serialids. 
	/// WARNING: Attempts to read or write more than 2**31 values could prove problematic and has not been tested. 
	/// </summary>
	class VariableValueEncoding
	{
		/// <summary>
		/// Counts 7-bit groups. Negative values always give 10, since 10 × 7 = 70 covers all 64
		/// bits.
		/// </summary>
		public static int NumberOfBytesRequiredFor(long value) 
		{
			if (value == 0) 
			{
				return 1;
			}
			int numBytes = 10; // 10 * 7 == 70 > 64
			if (value > 0) {
				// ignore the leading 0 bytes
				for (int i = 7 * (numBytes - 1); i > 0; i -= 7) 
				{
					if (((value >> i) & 0x7F) != 0) 
					{
						break;
					}
					numBytes--;
				}
			}
			return numBytes;
		}
	
		/// <summary>
		/// Big-endian base-128: high bit set means more bytes follow. Bytes 0x81 0x00 decode to
		/// 128.
		/// </summary>
		public static long read(BinaryReader din) 
		{
			long value = 0;
			byte b;
			do 
			{
				b = din.ReadByte();
				value <<= 7;
				value |= (uint) (b & 0x7F);
			} while (b >= 0x80);
			return value;
		}

		/// <summary>
		/// Emits 7-bit groups from the highest, skipping leading zero groups. Example: 300 becomes
		/// 0x82 0x2C. A negative long takes 10 bytes.
		/// </summary>
		public static void write(BinaryWriter dout, long value) 
		{
			if (value == 0) 
			{
				dout.Write((byte) 0);
				return;
			}
			bool notFF = false;
			for (int i = 7 * 9; i >=0; i -= 7) 
			{
				int b = (int) ((value >> i) & 0x7F);
				if (b != 0) 
				{
					notFF = true; // the result won't be all 0xFF
				}
				if (notFF) 
				{
					if (i != 0) 
					{
						b |= 0x80;
					}
					dout.Write((byte) b);
				}
			}
		}
	
		/// <summary>
		/// Int variant: five groups cover 35 bits. A negative int always takes 5 bytes, and reading
		/// it back gives a positive long unless cast back to int.
		/// </summary>
		public static void write(BinaryWriter dout, int value) 
		{
			if (value == 0) 
			{
				dout.Write((byte) 0);
				return;
			}
			bool notFF = false;
			for (int i = 7 * 4; i >=0; i -= 7) 
			{
				int b = (value >> i) & 0x7F;
				if (b != 0) 
				{
					notFF = true; // the result won't be all 0xFF
				}
				if (notFF) 
				{
					if (i != 0) 
					{
						b |= 0x80;
					}
					dout.Write((byte) b);
				}
			}
		}

		// debug purposes
		public static void Main(string[] args) 
		{
			int value = 0;
			for (int i = int.MinValue; i <= int.MaxValue; i++) 
			{
				try {
					value = i;
					MemoryStream bos = new MemoryStream();
					BinaryWriter dout = new BinaryWriter(bos);
					write(dout, value);
					byte[] data = bos.GetBuffer();
					MemoryStream bis = new MemoryStream(data);
					BinaryReader din = new BinaryReader(bis);
					long dvalue = read(din);
					if (value != (int) dvalue) {
						Console.Out.WriteLine("Value  = " + value + "    " + dvalue);
					}
				} catch (Exception t) {
					Console.Out.WriteLine(" --------- " + value);
					Console.Out.WriteLine(t.ToString());
				}
			}
		}
	}
}
