using System;

using Char = System.Char;
using Byte = System.Byte;
using Int32 = System.Int32;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Provides functions that can aid in the conversions between types.
	/// </summary>
	public class Conversions
	{
		/// <summary>
		/// Extracts the hi word of this value.
		/// </summary>
		/// <param name="src">The value from which to retrieve the hi word.</param>
		/// <returns>A value that represents the hi word of this value.</returns>
		public static short HiWord(int src)
		{
			// Shifts the top 16 bits down and reads them as signed, so 0x12345678 gives 0x1234 and
			// 0xFFFF0000 gives -1.
			return (short) ((src >> 16) & 0xFFFF);
		}

		/// <summary>
		/// Extracts the lo word of this value.
		/// </summary>
		/// <param name="src">The value from which to retrieve the lo word.</param>
		/// <returns>A value that represents the lo word of this value.</returns>
		public static short LoWord(int src)
		{
			// Keeps only the low 16 bits as a signed value, so 0x00018000 gives -32768.
			return (short) (src);
		}


		/// <summary>
		/// Converts an array of byte to a string.
		/// </summary>
		/// <param name="bytes">The array of bytes to convert.</param>
		/// <returns>The converted string.</returns>
		/// <exception cref="ArgumentNullException"><param>bytes</param> is null.</exception>
		public unsafe static string BytesToString(byte[] bytes)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");

			string returnValue;

			// The bytes are read as UTF-16 code units, two bytes per character, up to the first
			// zero character or the end of the array. An empty array throws at bytes[0].
			fixed ( byte* ptr = &bytes[0] )
				returnValue = new string((char*) ptr, 0, bytes.Length / 2);

			if (returnValue.IndexOf('\0') != -1)
				returnValue = returnValue.Substring(0, returnValue.IndexOf('\0'));

			return returnValue;
		}


		/// <summary>
		/// Converts an array of byte to an Int32.
		/// </summary>
		/// <param name="bytes">The array of bytes to convert.</param>
		/// <returns>The converted Int32.</returns>
		/// <exception cref="ArgumentNullException"><param>bytes</param> is null.</exception>
		/// <exception cref="ArgumentException">The array has an invalid length.</exception>
		public static unsafe int BytesToInt32(byte[] bytes)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");

			if (bytes.Length != 4)
				throw new ArgumentException("Array does not contain 4 bytes", "bytes");

			Int32 returnValue;

			// Reads the four bytes in the machine's byte order. On little-endian x86, {1, 0, 0, 0}
			// gives 1.
			fixed ( byte* ptr = &bytes[0] )
				returnValue = *((int*) ptr);

			return returnValue;
		}

		/// <summary>
		/// Converts an integer index to its character value in the form of 'a' for index 0 and 'z' for index 25.
		/// </summary>
		/// <param name="index">The integer to convert to a character index.</param>
		/// <returns>
		/// A character where the index 'a' maps to value of 0 and the index 'z' maps to a value 25.
		/// If the passed index is negative, the character '?' is returned.
		/// </returns>
		public static char IntIndexToChar(int index)
		{
			if (index < 0)
				return '?';

			Char c = 'a';
			// Adds the index to the code of 'a', so 0 gives 'a' and 25 gives 'z'. Indexes above 25
			// continue in character-code order, so 26 gives '{'.
			c += (Char) index;
			return c;
		}

		/// <summary>
		/// Converts a character to its integer value in the form of 0 for 'a' or 'A' and 25 for 'z' or 'Z'.
		/// </summary>
		/// <param name="character">The character to convert to an integer index.</param>
		/// <returns>An int where the index 0 maps to character 'a' and the index 25 maps to character 'z'.</returns>
		public static int CharIndexToInt(char character)
		{
			char lowStart = 'a', lowEnd = 'z', upStart = 'A', upEnd = 'Z';

			if (character >= lowStart && character <= lowEnd)
				return (character - lowStart);

			if (character >= upStart && character <= upEnd)
				return (character - upStart);

			// Any character that is not an ASCII letter maps to 0, the same value as 'a' or 'A'.
			return 0;
		}
	}
}
