using System;

namespace Matrox.PowerDesk.Tools
{
	/// <summary>
	/// Parses a 128-byte EDID version 1 base block once, in the constructor. If the checksum or
	/// header fails, DataValid is false and every property keeps its default: empty strings, 0 or
	/// false.
	/// </summary>
	public class EDIDParser
	{
		private const int EDID_LENGTH				= 128;

		// EDID Specific Definitions (version independent)
		private const int EDID_HEADER					= 0x00; // Length 0x08
		private const int EDID_HEADER_END				= 0x07;
		private const int ID_MANUFACTURER_NAME			= 0x08; // Length 0x02
		private const int ID_MANUFACTURER_NAME_END		= 0x09;
		private const int ID_MODEL						= 0x0A; // Length 0x02;
		private const int ID_SERIAL_NUMBER				= 0x0C; // Length 0x04
		private const int MANUFACTURE_WEEK				= 0x10; // Length 0x01
		private const int MANUFACTURE_YEAR				= 0x11; // Length 0x01
		private const int FEATURE_SUPPORT				= 0x18; // Length 0x01

		// EDID Version 1 Specific Definitions (version dependent)
		private const int UNKNOWN_DESCRIPTOR			= -1;
		private const int DETAILED_TIMING_BLOCK			= -2;

		private const int MONITOR_NAME					= 0xFC;
		private const int MONITOR_SERIALNUMBER			= 0xFF;
		private const int MONITOR_LIMITS				= 0xFD;

		private const int DETAILED_TIMING_DESCRIPTIONS_START	= 0x36;
		private const int DETAILED_TIMING_DESCRIPTION_SIZE		= 18;
		private const int NO_DETAILED_TIMING_DESCRIPTIONS		= 4;
		private const int DESCRIPTOR_DATA						= 5;

		private byte[] mEdid;
		private System.Collections.Hashtable mHTManufacturer = null;

		private bool mValid = false;
		private bool mGTFCompliant = false;
		private string mIDManufacturerName = "";
		private string mIDProductCode = "";
		private string mManufacturer = "";
		private string mModel = "";
		private string mSerialNumber = "";

		private int mManufactureWeek = 0;
		private int mManufactureYear = 0;

		private byte[] EDID_V1_DESCRIPTOR_FLAG = new byte[2];
		private byte[] EDID_V1_HEADER = new byte[8] {0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00};

		/// <summary>
		/// Creates a new instance of the EDIDParser class.
		/// </summary>
		/// <param name="edid">The EDID bytes to parse.</param>
		/// <exception cref="ArgumentNullException"><param>edid</param> is null.</exception>
		/// <exception cref="ArgumentException"><param>edid</param> is not of the expected length.</exception>
		public EDIDParser(byte[] edid)
		{
			if (edid == null)
				throw new ArgumentNullException("edid");

			// Only the 128-byte base block is accepted, so a buffer that includes extension blocks
			// throws here.
			if (edid.Length != EDID_LENGTH)
				throw new ArgumentException("The length of the EDID is not the one expected");

			// Must run before parsing, because GetManufacturerName reads this table at the end of
			// ParseEdidVersion1.
			InitialiseManufacturerHashtable();

			// Store the EDID file locally
			mEdid = edid;

			mValid = ParseEdidVersion1();
		}

		private bool ParseEdidVersion1()
		{
			// Validate the checksum
			byte chksum = 0;
			// The byte sum wraps modulo 256 and must come to 0 across all 128 bytes.
			for (uint i = 0; i < EDID_LENGTH; ++i)
				chksum += mEdid[i];
			if (chksum != 0)
				return false;

			// Validate header.
			if (!MatchesSubArray(mEdid, EDID_HEADER, EDID_V1_HEADER))
				return false;

			// Parse the other properties
			mManufactureWeek = GetManufactureWeek(MANUFACTURE_WEEK);
			// The year byte counts from 1990, so 20 gives 2010. The week byte is stored unchecked.
			mManufactureYear = GetManufactureYear(MANUFACTURE_YEAR);
			mGTFCompliant = GetGTFSupport(FEATURE_SUPPORT);

			bool foundModel = false;
			bool foundSerialNumber = false;
			// The four 18-byte descriptors sit at 0x36, 0x48, 0x5A and 0x6C. The loop only stops
			// early once both a name descriptor and a serial descriptor have been seen.
			uint blockOffset = DETAILED_TIMING_DESCRIPTIONS_START;

			for (uint i = 0; i < NO_DETAILED_TIMING_DESCRIPTIONS; ++i)
			{
				// Get monitor model, if present.
				if (BlockType(blockOffset) == MONITOR_NAME)
				{
					mModel = GetMonitorName(blockOffset);
					foundModel = true;
				}

				// Get monitor serial number, if present.
				if (BlockType(blockOffset) == MONITOR_SERIALNUMBER)
				{
					mSerialNumber = Get13BytesSerialNumber(blockOffset);
					foundSerialNumber = true;
				}

				// Stop searching if we have got everything we wanted.
				if (foundModel && foundSerialNumber)
					break;

				// Next block.
				blockOffset += DETAILED_TIMING_DESCRIPTION_SIZE;
			}

			// The numeric serial from bytes 0x0C to 0x0F is used only when no serial descriptor
			// supplied text.
			if (mSerialNumber.Length == 0)
				mSerialNumber = GetDefaultSerialNumber(ID_SERIAL_NUMBER);

			mIDManufacturerName = GetIDManufacturerName(ID_MANUFACTURER_NAME);
			mIDProductCode = GetIDProductCode(ID_MODEL);

			// The fallback model is the ID code followed by the product code, so "DEL" and "400A"
			// give "DEL400A".
			if (mModel.Length == 0)
				mModel = mIDManufacturerName + mIDProductCode;

			mManufacturer = GetManufacturerName(mIDManufacturerName);

			return true;
		}

		private string GetIDManufacturerName(uint offset)
		{
			string ret = "";

			// Bytes 8 and 9 are big-endian and hold three 5-bit letters, where 1 is 'A'. For
			// example, 0x10 and 0xAC give 0x10AC, whose fields 4, 5 and 12 decode to "DEL".
			ushort data = Combine_HI_8LO(mEdid[offset], mEdid[offset+1]);

			// Each letter is coded on 5 bits, where 1 stands for 'A'.
			ret += (char) (((data >> 10) & 0x1F) + 0x40);
			ret += (char) (((data >> 5) & 0x1F) + 0x40);
			ret += (char) (((data >> 0) & 0x1F) + 0x40);

			return ret;
		}

		private string GetIDProductCode(uint offset)
		{
			string ret = "";

			// The code is little-endian, and each byte is formatted as two hex digits. Bytes 0x0A
			// and 0x40 therefore give "400A".
			ret = mEdid[offset+1].ToString("X2") + mEdid[offset+0].ToString("X2");

			return ret;
		}

		private string GetMonitorName(uint offset)
		{
			string ret = "";

			// Descriptor text starts 5 bytes into the block, holds at most 13 characters and ends
			// at a 0x0A line feed. Without a line feed, all 13 bytes, including any padding, are
			// kept.
			for (uint i = 0, j = offset + DESCRIPTOR_DATA; i < 13; ++i, ++j)
			{
				if (mEdid[j] == 0x0A)
					break;

				ret += (char) mEdid[j];
			}

			return ret;
		}

		private bool GetGTFSupport(uint offset)
		{
			// Bit 0 of the feature support byte at 0x18.
			return (mEdid[offset] & 0x01) == 0x01;
		}

		private string Get13BytesSerialNumber(uint offset)
		{
			string ret = "";

			for (uint i = 0, j = offset + DESCRIPTOR_DATA; i < 13; ++i, ++j)
			{
				if (mEdid[j] == 0x0A)
					break;

				ret += (char) mEdid[j];
			}

			return ret;
		}

		private string GetDefaultSerialNumber(uint offset)
		{
			UInt32 serialNumber = 0;

			// The bytes are combined little-endian into an unsigned UInt32, so 01 00 00 00 gives
			// "1", and a top byte of 0x80 or more still prints as a positive number.
			for (uint i = 0; i < 4; ++i)
				serialNumber |= (UInt32) mEdid[offset + i] << (byte) (8 * i);

			return serialNumber.ToString();
		}

		/// <summary>
		/// Returns the tag byte at offset+3 for a block that starts with the two descriptor flag
		/// bytes and whose byte at offset+2 is 0. Otherwise it returns one of two negative values,
		/// which never equal a tag.
		/// </summary>
		private int BlockType(uint offset)
		{
			if (mEdid[offset] == EDID_V1_DESCRIPTOR_FLAG[0] && mEdid[offset + 1] == EDID_V1_DESCRIPTOR_FLAG[1])
			{
				// Timing descriptor block 1 does not always start at 0x36; so check for a valid descriptor first.
				if (mEdid[offset + 2] != 0) // The third byte of a descriptor block must be 0 for a valid descriptor.
					return UNKNOWN_DESCRIPTOR;

				return mEdid[offset + 3];
			}
			else
				return DETAILED_TIMING_BLOCK;
		}

		private string GetManufacturerName(string idManufactureName)
		{
			// The lookup is case-sensitive. Decoded values 1 to 26 are upper-case letters, so
			// table keys must be upper case. An unknown code gives an empty string.
			if (mHTManufacturer != null)
			{
				if (mHTManufacturer.ContainsKey(idManufactureName))
					return (string) mHTManufacturer[idManufactureName];
			}
			return "";
		}

		private Int32 GetManufactureYear(uint offset)
		{
			return mEdid[offset] + 1990;
		}

		private Int32 GetManufactureWeek(uint offset)
		{
			return mEdid[offset];
		}

		private ushort Combine_HI_8LO(uint hi, uint lo)
		{
			return (ushort) ((hi << 8) | lo);
		}

		/// <summary>
		/// Returns true if subArray occurs at sourceStartIndex.
		/// </summary>
		private bool MatchesSubArray(byte[] source, int sourceStartIndex, byte[] subArray)
		{
			int i = sourceStartIndex;
			if (i <= source.Length - subArray.Length)
			{
				int j;
				for (j = 0; j < subArray.Length; j++)
				{
					if (source[i + j] != subArray[j])
						break;
				}

				return j == subArray.Length;
			}

			return false;
		}

		private void InitialiseManufacturerHashtable()
		{
			// Hashtable.Add throws on a duplicate key, so each three-letter code may appear only
			// once.
			mHTManufacturer = new System.Collections.Hashtable();

			mHTManufacturer.Add("AOC", "AOC International (U.S.A.), Ltd."); // AOC International (U.S.A.), Ltd.
			mHTManufacturer.Add("API", "Acer"); // Acer
			mHTManufacturer.Add("APP", "Apple Computer, Inc."); // Apple Computer, Inc.
			mHTManufacturer.Add("AST", "AST"); // AST
			mHTManufacturer.Add("MAX", "Maxdata Computer GmbH"); // Maxdata Computer GmbH
			mHTManufacturer.Add("BRG", "Bridge Information Co.,Ltd"); // Bridge Information Co.,Ltd
			mHTManufacturer.Add("CPQ", "COMPAQ"); // COMPAQ
			mHTManufacturer.Add("CTX", "CTX - Chuntex Electronic"); // CTX - Chuntex Electronic Co., Ltd
			mHTManufacturer.Add("CPC", "Daewoo"); // Daewoo
			mHTManufacturer.Add("DWE", "Daewoo"); // Daewoo
			mHTManufacturer.Add("DEC", "DEC"); // DEC
			mHTManufacturer.Add("DEL", "Dell Computer Corp."); // Dell Computer Corp.
			mHTManufacturer.Add("DPC", "Delta Electronics, Inc."); // Delta Electronics, Inc.
			mHTManufacturer.Add("ECS", "ELITEGROUP Computer Systems"); // ELITEGROUP Computer Systems
			mHTManufacturer.Add("EIZ", "EIZO NANAO"); // EIZO NANAO CORPORATION
			mHTManufacturer.Add("ENC", "EIZO NANAO"); // EIZO NANAO CORPORATION
			mHTManufacturer.Add("NAN", "EIZO NANAO"); // EIZO NANAO CORPORATION
			mHTManufacturer.Add("ELS", "Elsa AG"); // Elsa AG
			mHTManufacturer.Add("CCP", "EPSON"); // EPSON
			mHTManufacturer.Add("EHJ", "EPSON"); // EPSON
			mHTManufacturer.Add("SEC", "EPSON"); // EPSON
			mHTManufacturer.Add("FPA", "FUJITSU"); // FUJITSU
			mHTManufacturer.Add("FUJ", "FUJITSU"); // FUJITSU
			mHTManufacturer.Add("FCM", "Funai Electric Company of Taiwan"); // Funai Electric Company of Taiwan
			mHTManufacturer.Add("GWY", "Gateway"); // Gateway 2000
			mHTManufacturer.Add("HSL", "Hansol Electronics"); // Hansol Electronics Co., Ltd
			mHTManufacturer.Add("HIT", "Hitachi"); // Hitachi, Ltd. (Tokyo, Japan)
			mHTManufacturer.Add("HTC", "Hitachi"); // Hitachi, Ltd. (Tokyo, Japan)
			mHTManufacturer.Add("HWP", "Hewlett Packard"); // Hewlett Packard
			mHTManufacturer.Add("HEI", "Hyundai Electronics Industries Co., Ltd"); // Hyundai Electronics Industries Co., Ltd
			mHTManufacturer.Add("IBM", "IBM"); // IBM T.J. Watson
			mHTManufacturer.Add("ICL", "Fujitsu ICL"); // Fujitsu ICL
			mHTManufacturer.Add("IVM", "Iiyama"); // Iiyama North America, Inc.
			mHTManufacturer.Add("IOD", "I-O DATA DEVICE,INC."); // I-O DATA DEVICE,INC.
			mHTManufacturer.Add("KDS", "Korea Data Systems"); // Korea Data Systems
			mHTManufacturer.Add("GSM", "LG"); // LG Electronics, Inc.
			mHTManufacturer.Add("MAG", "MAG"); // MAG InnoVision
			mHTManufacturer.Add("MIR", "miro Computer Products AG"); // miro Computer Products AG (former microdisplay)
			mHTManufacturer.Add("MTC", "MITAC"); // MITAC
			mHTManufacturer.Add("MEL", "NEC-MITSUBISHI ELECTRIC VISUAL SYSTEMS"); // NEC-MITSUBISHI ELECTRIC VISUAL SYSTEMS CORPORATION
			mHTManufacturer.Add("MDD", "MODIS"); // MODIS
			mHTManufacturer.Add("NEC", "NEC"); // NEC-Mitsubishi
			mHTManufacturer.Add("ADI", "ADI"); // ADI Corporation (Formerly Arnos Data Ins.)
			mHTManufacturer.Add("NOK", "NOKIA"); // NOKIA Data
			mHTManufacturer.Add("OKI", "OKI"); // OKI ELECTRIC INDUSTRY CO.
			mHTManufacturer.Add("PBN", "Packard Bell"); // Packard Bell
			mHTManufacturer.Add("MEI", "Panasonic"); // Panasonic
			mHTManufacturer.Add("PHL", "Philips Consumer Electronics Co."); // Philips Consumer Electronics Co.
			mHTManufacturer.Add("PLB", "PLB Monitor,Inc"); // PLB Monitor,Inc
			mHTManufacturer.Add("PGS", "Princeton Graphic Systems"); // Princeton Graphic Systems
			mHTManufacturer.Add("PTS", "Proview Technology Corp."); // Proview Technology Corp. (Taiwan)
			mHTManufacturer.Add("REL", "Relisys"); // Relisys
			mHTManufacturer.Add("SAM", "Samsung"); // Samsung
			mHTManufacturer.Add("SDI", "Samsung"); // Samsung display division (former Cotron Corp)
			mHTManufacturer.Add("STN", "SAMTRON"); // SAMTRON
			mHTManufacturer.Add("SIB", "SANYO"); // SANYO Electric Co., Ltd
			mHTManufacturer.Add("SGX", "Silicon Graphics"); // Silicon Graphics
			mHTManufacturer.Add("SML", "Smile International Corp."); // Smile International Corp. (Korea)
			mHTManufacturer.Add("SNY", "SONY Corporation"); // SONY Corporation
			mHTManufacturer.Add("STC", "Sampo"); // Sampo
			mHTManufacturer.Add("TAT", "Tatung"); // Tatung Co. of America, Inc.
			mHTManufacturer.Add("TAX", "Taxan"); // Taxan
			mHTManufacturer.Add("TEA", "TEAC"); // TEAC CORPORATION
			mHTManufacturer.Add("TOS", "Toshiba"); // Toshiba, Inc.
			mHTManufacturer.Add("TTK", "TOTOKU"); // TOTOKU ELECTRIC CO., LTD.
			mHTManufacturer.Add("TRL", "Royal Information Company"); // Royal Information Company
			mHTManufacturer.Add("TVM", "TVM"); // TVM Co., Ltd.
			mHTManufacturer.Add("UNM", "Unisys"); // Unisys
			mHTManufacturer.Add("OQI", "ViewSonic"); // ViewSonic, Inc.
			mHTManufacturer.Add("VSC", "ViewSonic"); // ViewSonic, Inc.
		}

		/// <summary>
		/// The user-friendly manufacturer of the monitor, empty if the ID Manufacturer is unknown.
		/// </summary>
		public string Manufacturer
		{
			get { return mManufacturer; }
		}

		/// <summary>
		/// The name of the monitor in plain english; will default to IDManufacturerName
		/// followed by IDProductCode if name can't be determined.
		/// </summary>
		public string Model
		{
			get	{ return mModel; }
		}

		/// <summary>
		/// The ID Manufacturer name is the 3 character code for the monitor.
		/// </summary>
		public string IDManufacturerName
		{
			get { return mIDManufacturerName; }
		}

		/// <summary>
		/// The ID Product Code is 2 hexi-decimal values combined to form
		/// a unique identifier for the monitor.
		/// </summary>
		public string IDProductCode
		{
			get	{ return mIDProductCode; }
		}

		/// <summary>
		/// The ID Manufacturer name is the 3 character code for the monitor.
		/// </summary>
		public string IDManufacturer
		{
			get { return mIDManufacturerName; }
		}

		/// <summary>
		/// SerialNumber will default to 32 bit decimal value unique to the monitor.
		/// </summary>
		public string SerialNumber
		{
			get { return mSerialNumber; }
		}

		/// <summary>
		/// Week of manufacture (1-53).
		/// </summary>
		public Int32 ManufactureWeek
		{
			get { return mManufactureWeek; }
		}

		/// <summary>
		/// Year of manufacture (from 1990).
		/// </summary>
		public Int32 ManufactureYear
		{
			get { return mManufactureYear; }
		}

		/// <summary>
		/// A value that specifies whether the display monitor support GTF.
		/// </summary>
		public bool GTFCompliant
		{
			get { return mGTFCompliant; }
		}

		/// <summary>
		/// Returns whether or not this is a valid EDID.
		/// </summary>
		public bool DataValid
		{
			get	{ return mValid; }
		}
	}
}
