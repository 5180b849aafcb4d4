/// <summary>
/// Parses a 128-byte EDID block. Fields are filled only when the checksum and header checks pass;
/// otherwise IsValid is false and the fields keep their initial values.
/// </summary>
public class EdidParser
{
	private byte[] m_edidData;
	private System.Collections.Hashtable m_manufactoryTable = null;
		private bool m_isValid = false;
		private bool m_isDigital = false;
		private string m_manufactoryID = "";
		private string m_productID = "";
		private string m_serialNumber = "";
		private string m_name = "";
		private string m_monitorName = "";
		private int m_weekOfManufacture = 0;
		private int m_yearOfManufacture = 0;
		private byte[] m_vesaHeader = new byte[2];
		private byte[] m_headerPattern = new byte[] {0, 255, 255, 255, 255, 255, 255, 0};

	public EdidParser(byte[] edid)
	{
		if (edid == null)
		{
			throw new System.ArgumentNullException("edid");
		}
		if (edid.Length != 128)
		{
			throw new System.ArgumentException("The length of the EDID is not the one expected");
		}
		// The name table has to exist before CheckEdidData, because that method calls GetName.
		InitializeManufactoryTable();
		m_edidData = edid;
		m_isValid = CheckEdidData();
	}

	private bool CheckEdidData()
	{
		// The byte sum wraps modulo 256, so a correct block adds up to exactly 0.
		byte sum = 0;
		uint i;

		//check Edid checksum
		for (i = 0; i < 128; i++)
		{
			sum += m_edidData[i];
		}
		if (sum != 0)
		{
			return false;
		}

		//check header pattern
		if (!Search(m_edidData, 0, m_headerPattern))
		{
			return false;
		}

		//get week of manufacture
		m_weekOfManufacture = GetWeek(16);

		//get year of manufacture
		m_yearOfManufacture = GetYear(17);

		//get signal type
		m_isDigital = GetType(20);

		//get monitor name in the EDID
		bool hasName = false;
		bool hasSerial = false;
		// The four 18-byte descriptor blocks start at offset 54 and end at 126 (54 + 4 * 18).
		uint descriptor = 54;
		uint block;

		// The loop stops as soon as both a name and a serial descriptor have been found. A later
		// duplicate tag overwrites an earlier one only while the loop is still running.
		for (block = 0; block < 4; block++)
		{
			//check monitor name
			if (GetDetailType(descriptor) == 0xFC)
			{
				m_monitorName = GetMonitorName(descriptor);
				hasName = true;
			}

			//check monitor serial
			if (GetDetailType(descriptor) == 0xFF)
			{
				m_serialNumber = GetSerial(descriptor);
				hasSerial = true;
			}

			if (hasName && hasSerial)
			{
				//found both values
				break;
			}
			//next descriptor block
			descriptor += 18;
		}

		//use the numeric serial number when no serial descriptor is present
		if (m_serialNumber.Length == 0)
		{
			// Builds a little-endian number from bytes 12 to 15. For example, bytes 01 00 00 00
			// give "1".
			m_serialNumber = GetFourBytesSerialNumber(12);
		}

		//parse manufacturer id and product code
		m_manufactoryID = GetManufactoryID(8);
		m_productID = GetProductID(10);
		// When there is no name descriptor, the name is the code plus the product id, for example
		// "DEL" + "A07B".
		if (m_monitorName.Length == 0)
		{
			m_monitorName = m_manufactoryID + m_productID;
		}
		//get manufacturer name
		m_name = GetName(m_manufactoryID);
		return true;
	}

	private string GetManufactoryID(uint index)
	{
		string id = "";
		// Packs the bytes big-endian: byte 8 is the high byte and byte 9 is the low byte.
		ushort m = ConvertValue(m_edidData[index], m_edidData[index + 1]);

		// Each 5-bit field maps 1 to 'A', so 0x10AC splits into 4, 5 and 12, giving "DEL".
		id += (char) (((m >> 10) & 0x1F) + 'A' - 1);
		id += (char) (((m >> 5) & 0x1F) + 'A' - 1);
		id += (char) ((m & 0x1F) + 'A' - 1);
		return id;
	}

	private string GetProductID(uint index)
	{
		string id = "";
		// Byte 11 is the high byte and byte 10 the low byte. Each byte is printed as two hex
		// digits, so 0x0A07 becomes "0A07".
		id = m_edidData[index + 1].ToString("X2") + m_edidData[index].ToString("X2");
		return id;
	}

	private string GetMonitorName(uint index)
	{
		string name = "";
		uint i;
		// The text starts 5 bytes into the descriptor. The 13 bytes end at a 0x0A terminator or at
		// the field end, and each byte becomes one char.
		index += 5;

		for (i = 0; i < 13; i ++)
		{
			if (m_edidData[index] == 0x0A)
			{
				return name;
			}
			name += (char) m_edidData[index];
			index ++;
		}
		return name;
	}

	private bool GetType(uint index)
	{
		// The signal type comes from the top bit of the input definition byte, byte 20.
		return ((m_edidData[index] & 0x80) == 0x80);
	}

	private string GetSerial(uint index)
	{
		string name = "";
		uint i;
		index += 5;
		for (i = 0; i < 13; i ++)
		{
			if (m_edidData[index] == 0x0A)
			{
				return name;
			}
			name += (char) m_edidData[index];
			index ++;
		}
		return name;
	}

	private string GetFourBytesSerialNumber(uint index)
	{
		uint value = 0;
		uint i;
		for (i = 0; i < 4; i ++)
		{
			// The number is unsigned, so a top byte of 0x80 or more still prints as a positive
			// number.
			value += (uint) m_edidData[index + i] << (byte) (8 * i);
		}
		return value.ToString();
	}

	private int GetDetailType(uint index)
	{
		// m_vesaHeader is two zero bytes. The descriptor must start with them; otherwise it is a
		// timing block and the result is -2.
		if (m_edidData[index] == m_vesaHeader[0] && m_edidData[index + 1] == m_vesaHeader[1])
		{
			// The tag is read only when byte 2 of the descriptor is 0. Any other value gives -1.
			if (m_edidData[index + 2] != 0)
			{
				//not a display descriptor
				return -1;
			}
			else
			{
				//display descriptor tag
				return m_edidData[index + 3];
			}
		}
		else
		{
			return -2;
		}
	}

	private string GetName(string id)
	{
		if (m_manufactoryTable != null)
		{
			if (m_manufactoryTable.ContainsKey(id))
			{
				return (string) m_manufactoryTable[id];
			}
		}
		return "";
	}

	private int GetYear(uint index)
	{
		// The stored year counts from 1990. For example, 20 gives 2010.
		return (m_edidData[index] + 1990);
	}

	private int GetWeek(uint index)
	{
		return m_edidData[index];
	}

	private ushort ConvertValue(uint highByte, uint lowByte)
	{
		// The arguments are byte values, not indices. The first becomes the high byte.
		return ((ushort) (highByte << 8 | lowByte));
	}

	private bool Search(byte[] sourceArray, int index, byte[] serchArray)
	{
		int i = index;
		// Only the start position is tried: the pattern must sit at index and fit there. An empty
		// pattern matches immediately.
		if (i <= (sourceArray.Length - serchArray.Length))
		{
			int j;
			for (j = 0; j < serchArray.Length; j++)
			{
				if (sourceArray[i + j] != serchArray[j])
				{
					break;
				}
			}
			return (j == serchArray.Length);
		}
		return false;
	}

	private void InitializeManufactoryTable()
	{
		// Keys are three-letter codes. Several codes map to the same company name.
		m_manufactoryTable = new System.Collections.Hashtable();
		m_manufactoryTable.Add("AOC", "AOC International (U.S.A.), Ltd.");
		m_manufactoryTable.Add("API", "Acer");
		m_manufactoryTable.Add("APP", "Apple Computer, Inc.");
		m_manufactoryTable.Add("AST", "AST");
		m_manufactoryTable.Add("MAX", "Maxdata Computer GmbH");
		m_manufactoryTable.Add("BRG", "Bridge Information Co.,Ltd");
		m_manufactoryTable.Add("CPQ", "COMPAQ");
		m_manufactoryTable.Add("CTX", "CTX - Chuntex Electronic");
		m_manufactoryTable.Add("CPC", "Daewoo");
		m_manufactoryTable.Add("DWE", "Daewoo");
		m_manufactoryTable.Add("DEC", "DEC");
		m_manufactoryTable.Add("DEL", "Dell Computer Corp.");
		m_manufactoryTable.Add("DPC", "Delta Electronics, Inc.");
		m_manufactoryTable.Add("ECS", "ELITEGROUP Computer Systems");
		m_manufactoryTable.Add("EIZ", "EIZO NANAO");
		m_manufactoryTable.Add("ENC", "EIZO NANAO");
		m_manufactoryTable.Add("NAN", "EIZO NANAO");
		m_manufactoryTable.Add("ELS", "Elsa AG");
		m_manufactoryTable.Add("CCP", "EPSON");
		m_manufactoryTable.Add("EHJ", "EPSON");
		m_manufactoryTable.Add("SEC", "EPSON");
		m_manufactoryTable.Add("FPA", "FUJITSU");
		m_manufactoryTable.Add("FUJ", "FUJITSU");
		m_manufactoryTable.Add("FCM", "Funai Electric Company of Taiwan");
		m_manufactoryTable.Add("GWY", "Gateway");
		m_manufactoryTable.Add("HSL", "Hansol Electronics");
		m_manufactoryTable.Add("HIT", "Hitachi");
		m_manufactoryTable.Add("HTC", "Hitachi");
		m_manufactoryTable.Add("HWP", "Hewlett Packard");
		m_manufactoryTable.Add("HEI", "Hyundai Electronics Industries Co., Ltd");
		m_manufactoryTable.Add("IBM", "IBM");
		m_manufactoryTable.Add("ICL", "Fujitsu ICL");
		m_manufactoryTable.Add("IVM", "Iiyama");
		m_manufactoryTable.Add("IOD", "I-O DATA DEVICE,INC.");
		m_manufactoryTable.Add("KDS", "Korea Data Systems");
		m_manufactoryTable.Add("GSM", "LG");
		m_manufactoryTable.Add("MAG", "MAG");
		m_manufactoryTable.Add("MIR", "miro Computer Products AG");
		m_manufactoryTable.Add("MTC", "MITAC");
		m_manufactoryTable.Add("MEL", "NEC-MITSUBISHI ELECTRIC VISUAL SYSTEMS");
		m_manufactoryTable.Add("MDD", "MODIS");
		m_manufactoryTable.Add("NEC", "NEC");
		m_manufactoryTable.Add("ADI", "ADI");
		m_manufactoryTable.Add("NOK", "NOKIA");
		m_manufactoryTable.Add("OKI", "OKI");
		m_manufactoryTable.Add("PBN", "Packard Bell");
		m_manufactoryTable.Add("MEI", "Panasonic");
		m_manufactoryTable.Add("PHL", "Philips Consumer Electronics Co.");
		m_manufactoryTable.Add("PLB", "PLB Monitor,Inc");
		m_manufactoryTable.Add("PGS", "Princeton Graphic Systems");
		m_manufactoryTable.Add("PTS", "Proview Technology Corp.");
		m_manufactoryTable.Add("REL", "Relisys");
		m_manufactoryTable.Add("SAM", "Samsung");
		m_manufactoryTable.Add("SDI", "Samsung");
		m_manufactoryTable.Add("STN", "SAMTRON");
		m_manufactoryTable.Add("SIB", "SANYO");
		m_manufactoryTable.Add("SGX", "Silicon Graphics");
		m_manufactoryTable.Add("SML", "Smile International Corp.");
		m_manufactoryTable.Add("SNY", "SONY Corporation");
		m_manufactoryTable.Add("STC", "Sampo");
		m_manufactoryTable.Add("TAT", "Tatung");
		m_manufactoryTable.Add("TAX", "Taxan");
		m_manufactoryTable.Add("TEA", "TEAC");
		m_manufactoryTable.Add("TOS", "Toshiba");
		m_manufactoryTable.Add("TTK", "TOTOKU");
		m_manufactoryTable.Add("TRL", "Royal Information Company");
		m_manufactoryTable.Add("TVM", "TVM");
		m_manufactoryTable.Add("UNM", "Unisys");
		m_manufactoryTable.Add("OQI", "ViewSonic");
		m_manufactoryTable.Add("VSC", "ViewSonic");
	}
	///<summary>
	/// A string representing the monitor manufacturer's name.</summary>
	public string ManufacturerName
	{
		get
		{
			return m_name;
		}
	}
	///<summary>
	/// A string representing the monitor's name.</summary>
	public string MonitorName
	{
		get
		{
			return m_monitorName;
		}
	}
	///<summary>
	/// A string representing the three-letter manufacturer code.</summary>
	public string ManufacturerCode
	{
		get
		{
			return m_manufactoryID;
		}
	}
			/// <summary>
			/// The product code of the monitor.
			/// </summary>
			/// <returns>A string representing the product code of the monitor.</returns>
	public string ProductCode
	{
		get
		{
			return m_productID;
		}
	}
	///<summary>
	/// A string representing the three-letter manufacturer identifier.</summary>
	public string ManufacturerId
	{
		get
		{
			return m_manufactoryID;
		}
	}
		/// <summary>
		/// Return the EDID serial number.
		/// </summary>
		/// <returns>A string representing the serial number.</returns>
	public string SerialNumber
	{
		get
		{
			return m_serialNumber;
		}
	}
	///<summary>
	/// Return the week of manufacture.</summary>
	public int WeekOfManufacture
	{
		get
		{
			return m_weekOfManufacture;
		}
	}
	///<summary>
	/// Return the year of manufacture.</summary>
	public int YearOfManufacture
	{
		get
		{
			return m_yearOfManufacture;
		}
	}
	///<summary>
	/// A <see cref="IsDigital"/> indicates if the monitor is digital.</summary>
	///<returns>
	///<b>true</b> if the monitor is digital, otherwise, <b>false</b>.</returns>
	public bool IsDigital
	{
		get
		{
			return m_isDigital;
		}
	}
	///<summary>
	///To determine whether the <see cref="EdidParser"/> instance is valid.</summary>
	///<returns>
	///<b>true</b> if the instance is valid, otherwise, <b>false</b>.</returns>
	public bool IsValid
	{
		get
		{
			return m_isValid;
		}
	}
}
