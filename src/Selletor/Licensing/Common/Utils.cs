using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Selletor.Licensing.Common
{
	/// <summary>
	/// Various assorted utilities
	/// </summary>
	static class Utils
	{
		#region Methods

		/// <summary>
		/// Fold a byte array
		/// </summary>
		/// <param name="Data"></param>
		/// <returns></returns>
		public static byte[] FoldByteArray(byte[] Data)
		{
			// With an odd length the last byte is dropped. Example: 7 bytes fold bytes 0-2 with
			// 3-5 into 3 bytes, and byte 6 is ignored.
			byte[] First = CopyByteArrayChunk(Data, 0, Data.Length / 2);
			byte[] Second = CopyByteArrayChunk(Data, Data.Length / 2, Data.Length / 2);

			byte[] Folded = XorByteArrays(First, Second);

			return Folded;
		}

		/// <summary>
		/// Change the first four bytes of a GUID, preserving its uniqueness
		/// </summary>
		/// <param name="Key"></param>
		/// <param name="Replace"></param>
		/// <returns></returns>
		public static Guid ChangeGuidBytes(Guid Key, string Replace)
		{
			byte[] Bytes = Key.ToByteArray();

			string S = new LibBase32().Encode(Bytes);

			// Replace must be non-empty, or Substring(-1) throws. The result is one character
			// longer than S. Example: "AB" plus S from index 1 gives 27 characters.
			S = Replace + S.Substring(Replace.Length - 1);

			// 27 characters decode in chunks of 8, 8, 8 and 3, giving 5+5+5+1 = 16 bytes, the
			// length Guid requires.
			Bytes = new LibBase32().Decode(S);

			return new Guid(Bytes);
		}

		/// <summary>
		/// \b keeps only an ampersand directly before a word character as a match. "&amp;File"
		/// becomes "File", "A &amp; B" is unchanged, and "&amp;&amp;File" becomes "&amp;File".
		/// </summary>
		public static Regex RemoveAcceleratorsRegex = new Regex(@"&\b");

		public static string RemoveAccelerators(string input)
		{
			return RemoveAcceleratorsRegex.Replace(input, "");
		}

		/// <summary>
		/// Convert a byte array to a hex string
		/// </summary>
		/// <param name="Data"></param>
		/// <returns></returns>
		public static string ByteArrayToHex(byte[] Data)
		{
			string S = String.Empty;

			foreach (byte B in Data)
			{
				// X2 produces two uppercase hex digits per byte whatever the culture. Example:
				// 0x0A gives "0A".
				S += String.Format(CultureInfo.CurrentCulture, "{0:X2}", B);
			}

			return S;
		}

		/// <summary>
		/// Convert a key to a nice/friendly format (with hyphens)
		/// </summary>
		/// <param name="Original"></param>
		/// <returns></returns>
		public static string MakeKeyNice(string Original)
		{
			// Needs at least 20 characters, or Substring throws. The groups are 3-4-6-7-rest, so a
			// 26-character key becomes 3-4-6-7-6.
			return String.Join("-", new string[] 
				{ 
					Original.Substring (0, 3), 
					Original.Substring (3, 4), 
					Original.Substring (7, 6), 
					Original.Substring (13, 7), 
					Original.Substring (20)  
				});
		}

		/// <summary>
		/// Convert a 32-bit int to an array of 4 bytes on a little-endian machine (ie:windows)
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static byte[] Int32ToByteArray(UInt32 input)
		{
			// Least significant byte first, whatever the machine's endianness.
			byte[] ret = new byte[4];

			ret[0] = (byte)(input & 0xff);
			ret[1] = (byte)((input >> 8) & 0xff);
			ret[2] = (byte)((input >> 16) & 0xff);
			ret[3] = (byte)((input >> 24) & 0xff);

			return ret;
		}

		/// <summary>
		/// Convert a string of hex digits (ex: E4CA) to a byte array.
		/// </summary>
		/// <param name="Data">A string containing hex digits < /param>						
		public static byte[] HexToByteArray(String Data)
		{
			// With an odd length the last digit is ignored. Non-hex digits throw FormatException.
			byte[] ret = new byte[Data.Length / 2];

			for (int i = 0; i < Data.Length / 2; i++)
			{
				string ITxt = Data[i * 2] + "" + Data[(i * 2) + 1];
				int TmpI = Convert.ToInt32(ITxt, 16);
				ret[i] = (byte)TmpI;
			}

			return ret;
		}

		/// <summary>
		/// Copy a portion of a byte array
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="Offset"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		public static byte[] CopyByteArrayChunk(byte[] Source, int Offset, int Length)
		{
			// The result always has Length bytes. Positions beyond the end of Source stay 0.
			byte[] ret = new byte[Length];
			if (Offset < Source.Length)
			{
				for (int i = 0; (i < Length) && (i + Offset <= Source.Length - 1); i++)
					ret[i] = Source[i + Offset];
			}
			return ret;
		}

		/// <summary>
		/// Xor two byte arrays together for as long
		/// as the length of the shorter byte array
		/// (array sizes are not correspondingly)
		/// matched
		/// </summary>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <returns></returns>
		public static byte[] XorByteArrays(byte[] A, byte[] B)
		{
			int L = Math.Min(A.Length, B.Length);

			// The result is as long as the shorter input, and the extra bytes of the longer one
			// are ignored.
			byte[] R = new byte[L];
			for (int i = 0; i < L; i++)
			{
				R[i] = (byte)(A[i] ^ B[i]);
			}

			return R;
		}

		/// <summary>
		/// Extend a byte array with trailing 0x0 values so that it has a specified
		/// length
		/// </summary>
		/// <param name="Input"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		public static byte[] PadByteArray(byte[] Input, int Length)
		{
			// Returns the same instance rather than a copy. Longer input is not truncated.
			if (Input.Length >= Length)
			{
				return Input;
			}

			byte[] NewArray = new byte[Length];

			Input.CopyTo(NewArray, 0);

			for (int i = Input.Length; i < Length; i++)
			{
				NewArray[i] = 0x0;
			}

			return NewArray;
		}

		/// <summary>
		/// Conver a date to a 4 byte array (not including the tick-based seconds/milliseconds)
		/// </summary>
		/// <param name="D"></param>
		/// <returns></returns>
		public static byte[] DateToBytes(DateTime D)
		{
			// The year fills bytes 0-1 little-endian, then bytes 2-3 are overwritten with month
			// and day. Example: year 0x07D0 gives D0 07, followed by month and day.
			byte[] ret = Int32ToByteArray((UInt32)D.Year);

			ret[2] = (byte)D.Month;
			ret[3] = (byte)D.Day;

			return ret;
		}

		/// <summary>
		/// Convert a byte array to a date
		/// </summary>
		/// <param name="D"></param>
		/// <returns></returns>
		public static DateTime BytesToDate(byte[] D)
		{
			// We only care about the bits that give us our date
			// as a function of day-month-year

			int D3 = D[3];
			int D2 = D[2];
			// Reverses DateToBytes. The time of day is gone and Kind is Unspecified. An invalid
			// year, month or day throws ArgumentOutOfRangeException.
			int D1 = D[1] << 8 | D[0];

			DateTime Ret = new DateTime(D1, D2, D3);

			return Ret;
		}

		#endregion
	}
}
