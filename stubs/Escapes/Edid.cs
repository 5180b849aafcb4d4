// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// This file builds the 128-byte EDID block that the simulated monitors report.
using System;
using System.Text;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// Builds a version 1.3 EDID base block: header, a manufacturer code that is not a
	/// registered one ("SIM"), a 1280x1024 at 60 Hz detailed timing, a range-limits descriptor,
	/// a name descriptor and a serial-number descriptor, closed by the checksum.
	/// </summary>
	internal static class Edid
	{
		public static byte[] Build(int productCode, string name, string serial, bool gtf,
			int minHorizontalKHz, int maxHorizontalKHz, int minRefresh, int maxRefresh)
		{
			byte[] edid = new byte[128];

			// Header.
			for (int i = 1; i < 7; i++)
				edid[i] = 0xFF;

			// Manufacturer: three 5-bit letters, 1 = 'A', big-endian.
			int id = ((('S' - 'A' + 1) << 10) | (('I' - 'A' + 1) << 5) | ('M' - 'A' + 1));
			edid[0x08] = (byte)(id >> 8);
			edid[0x09] = (byte)id;
			edid[0x0A] = (byte)productCode;
			edid[0x0B] = (byte)(productCode >> 8);
			edid[0x0C] = (byte)productCode;
			edid[0x10] = 12;		// week
			edid[0x11] = 14;		// year - 1990
			edid[0x12] = 1;
			edid[0x13] = 3;
			edid[0x14] = (byte)(gtf ? 0x0E : 0x80);	// analog input for the CRT, digital for the panel
			edid[0x15] = 34;		// width, cm
			edid[0x16] = 27;		// height, cm
			edid[0x17] = 120;		// gamma 2.2
			edid[0x18] = (byte)(0x0A | (gtf ? 0x01 : 0x00));

			// Established timings 640x480, 800x600, 1024x768 at 60 Hz; no standard timings.
			edid[0x23] = 0x21;
			edid[0x24] = 0x08;
			for (int i = 0x26; i < 0x36; i++)
				edid[i] = 0x01;

			// Detailed timing 1280x1024, 108 MHz, blanking 408 x 42.
			DetailedTiming(edid, 0x36, 10800, 1280, 408, 1024, 42, 48, 112, 1, 3);

			// Range limits.
			int offset = 0x48;
			Descriptor(edid, offset, 0xFD);
			edid[offset + 5] = (byte)minRefresh;
			edid[offset + 6] = (byte)maxRefresh;
			edid[offset + 7] = (byte)minHorizontalKHz;
			edid[offset + 8] = (byte)maxHorizontalKHz;
			edid[offset + 9] = 14;	// 140 MHz
			edid[offset + 10] = 0;
			edid[offset + 11] = 0x0A;
			for (int i = offset + 12; i < offset + 18; i++)
				edid[i] = 0x20;

			Text(edid, 0x5A, 0xFC, name);
			Text(edid, 0x6C, 0xFF, serial);

			byte sum = 0;
			for (int i = 0; i < 127; i++)
				sum += edid[i];
			edid[127] = (byte)(256 - sum);
			return edid;
		}

		private static void Descriptor(byte[] edid, int offset, int tag)
		{
			edid[offset] = 0;
			edid[offset + 1] = 0;
			edid[offset + 2] = 0;
			edid[offset + 3] = (byte)tag;
			edid[offset + 4] = 0;
		}

		private static void Text(byte[] edid, int offset, int tag, string text)
		{
			Descriptor(edid, offset, tag);
			byte[] chars = Encoding.ASCII.GetBytes(text);
			for (int i = 0; i < 13; i++)
			{
				if (i < chars.Length)
					edid[offset + 5 + i] = chars[i];
				else if (i == chars.Length)
					edid[offset + 5 + i] = 0x0A;
				else
					edid[offset + 5 + i] = 0x20;
			}
		}

		private static void DetailedTiming(byte[] edid, int offset, int clock, int hActive, int hBlank,
			int vActive, int vBlank, int hSyncOffset, int hSyncWidth, int vSyncOffset, int vSyncWidth)
		{
			edid[offset] = (byte)clock;
			edid[offset + 1] = (byte)(clock >> 8);
			edid[offset + 2] = (byte)hActive;
			edid[offset + 3] = (byte)hBlank;
			edid[offset + 4] = (byte)(((hActive >> 8) << 4) | (hBlank >> 8));
			edid[offset + 5] = (byte)vActive;
			edid[offset + 6] = (byte)vBlank;
			edid[offset + 7] = (byte)(((vActive >> 8) << 4) | (vBlank >> 8));
			edid[offset + 8] = (byte)hSyncOffset;
			edid[offset + 9] = (byte)hSyncWidth;
			edid[offset + 10] = (byte)(((vSyncOffset & 0x0F) << 4) | (vSyncWidth & 0x0F));
			edid[offset + 11] = (byte)(((hSyncOffset >> 8) << 6) | ((hSyncWidth >> 8) << 4) | ((vSyncOffset >> 4) << 2) | (vSyncWidth >> 4));
			edid[offset + 12] = 0x54;	// 340 mm
			edid[offset + 13] = 0x0E;	// 270 mm
			edid[offset + 14] = 0x11;
			edid[offset + 15] = 0;
			edid[offset + 16] = 0;
			edid[offset + 17] = 0x1E;	// separate sync, positive polarities
		}
	}
}
