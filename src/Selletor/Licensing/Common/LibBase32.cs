using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Selletor.Licensing.Common
{
	/// <summary>
	/// Base-32 with an alphabet that leaves out I, L, O and S. Decode maps those look-alikes to 1,
	/// 1, 0 and 5, so hand-typed keys still decode.
	/// </summary>
	class LibBase32
	{
		char[,] ReplaceChars = new char[,] { { 'O', '0' }, { 'I', '1' }, { 'L', '1' }, { 'S', '5' } };
		string Alphabet = "0123456789ABCDEFGHJKMNPQRTUVWXYZ";

		/// <summary>
		/// Shared by all instances and keyed by alphabet. Access goes through the lock in
		/// EnsureAlphabetIndexed.
		/// </summary>
		private static Dictionary<string, Dictionary<string, uint>> Indexes = new Dictionary<string, Dictionary<string, uint>>(2, StringComparer.InvariantCulture);

		Dictionary<string, uint> CharacterIndex = null;

		private string ReplaceLookalikes(string Input)
		{
			string Return = string.Empty;

			for (int i = 0; i < Input.Length; i++) {
				char C = char.ToUpper(Input[i]);
				for (int chr = 0; chr < this.ReplaceChars.GetLength(0); chr++) {
					if (this.ReplaceChars[chr, 0] == C) {
						C = this.ReplaceChars[chr, 1];
						break;
					}
				}
				Return += C;
			}

			return Return;
		}

		public byte[] Decode(string Input)
		{
			this.EnsureAlphabetIndexed();

			// Make Input uppercase
			Input = this.ReplaceLookalikes(Input.ToUpper());

			// Strip out any hypens
			Input = Input.Replace("-", string.Empty);
			
			// Only a capacity hint. 26 characters gives ceil(16.25) = 17.
			MemoryStream MemoryStream = new MemoryStream(Math.Max((int)Math.Ceiling (Input.Length * 5 / 8D), 1));

			for (int idx = 0; idx < Input.Length; idx += 8) {

				// The last chunk may hold fewer than 8 characters. Example: 26 characters split
				// into 8, 8, 8 and 2.
				int numEncodedChars = Math.Min(Input.Length - idx, 8);
				ulong Buffer = 0;

				// The number of bytes encoded in this chunk of characters
				int numBytes = (int)Math.Floor(numEncodedChars * 0.625D);

				// Encode the set of characters using 5
				// lower order bits
				for (int chr = 0; chr < numEncodedChars; chr++) {
					uint index;
					// Hyphens are already stripped. Any other character outside the alphabet
					// throws ArgumentException.
					if (!this.CharacterIndex.TryGetValue(Input.Substring(idx + chr, 1), out index)) {
						throw new ArgumentException("Invalid Character '" + Input.Substring(idx + chr, 1) + "'");
					}

					// Each 5-bit value is placed from the top of a (numBytes+1)-byte window
					// downward. With 8 characters the shifts run 43 down to 8, and the lowest byte
					// is padding. With 2 characters numBytes is 1 and the shifts are 11 and 6, so
					// the low 2 bits of the second character are dropped.
					Buffer |= (ulong)index << (((numBytes + 1) * 8) - (chr * 5) - 5);
				}

				// Read into a byte array
				byte[] Bytes = BitConverter.GetBytes(Buffer);

				// Buffer always assumes little-endian but we want
				// to fill the Bytes array starting with the
				// most significant byte
				Array.Reverse(Bytes);

				// Write that portion of the bytes buffer that
				// contains valid data into our output MemoryStream
				MemoryStream.Write(Bytes, Bytes.Length - (numBytes + 1), numBytes);
			}

			return MemoryStream.ToArray();

		}

		/// <summary>
		/// Each 5 input bytes become 8 characters, and a short final chunk of n bytes becomes
		/// floor((n+1)*8/5) - 1 characters. Example: 1 byte gives 2 and 16 bytes give 26. Empty
		/// input returns an empty string. The Array.Reverse step assumes BitConverter is
		/// little-endian.
		/// </summary>
		public string Encode(byte[] data)
		{
			StringBuilder Output = new StringBuilder(Math.Max((int)Math.Ceiling(data.Length * 8D / 5), 1));
			// Copied over Buffer for each chunk, so bytes left from a longer chunk do not leak
			// into a shorter final chunk.
			byte[] Zeros = new byte[8];
			byte[] Buffer = new byte[8];

			// Process 5 bytes of input = 40 bits at a time.
			// Each 5 bits encodes 1 characters of our output
			// Count down in 5s to get 8 characters per loop
			for (int idx = 0; idx < data.Length; idx += 5) 
			{
				// How many characters of the 5-byte input buffer
				// are populated for this loop?
				int numBytes = Math.Min(data.Length - idx, 5);

				// Zero the buffer
				Array.Copy(Zeros, Buffer, Buffer.Length);

				// Copy the 5 bytes locally into the least significant
				// bytes of a 64-bit/8-byte buffer
				Array.Copy(data, idx, Buffer, Buffer.Length - (numBytes + 1), numBytes);
				
				// The UInt64 buffer is little-endian, but we want
				// our most significant byte to be the first byte,
				// so flip the buffer around to make sure
				// this is the case
				Array.Reverse(Buffer);

				// Here's our most significant byte
				UInt64 Chunk = BitConverter.ToUInt64(Buffer, 0);

				// Loop over the buffer in 5-bit chunks
				// starting as high up as we can get and working down
				// until we all no more than 4 significant / input
				// bits remaining. For example, with 4 bytes of input
				// we would loop starting with 35 & 0x35 (31)
				// and end with 5 & 0x5 (5)
				for (int n = ((numBytes + 1) * 8) - 5; n > 3; n -= 5) 
				{
					// Looking up the character in the alaphabet
					// corresponding to each 5-bit chunk
					Output.Append(this.Alphabet[(int)((Chunk >> n) & 0x1f)]);
				}
			}

			return Output.ToString();
		}

		/// <summary>
		/// Builds the symbol-to-index table once per alphabet and shares it. Lookups ignore case.
		/// </summary>
		private void EnsureAlphabetIndexed()
		{
			// This null check is per instance. The lock protects only the shared static
			// dictionary.
			if (this.CharacterIndex == null)
			{
				lock (Indexes)
				{
					Dictionary<string, uint> CacheTable;
					string CacheKey = "I" + this.Alphabet;
					if (!Indexes.TryGetValue(CacheKey, out CacheTable))
					{
						CacheTable = new Dictionary<string, uint>(this.Alphabet.Length, StringComparer.InvariantCultureIgnoreCase);

						for (int idx = 0; idx < this.Alphabet.Length; idx++)
						{
							CacheTable[this.Alphabet.Substring(idx, 1)] = (uint)idx;
						}
						Indexes.Add(CacheKey, CacheTable);
					}
					this.CharacterIndex = CacheTable;
				}
			}
		}
	}
}
