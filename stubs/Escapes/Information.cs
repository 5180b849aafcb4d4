// Stand-in for the graphics driver's escape interface: the board is a device that is not here.
// Query escapes for the driver, the board, its outputs and the monitors on them.
using System;
using System.Drawing;

namespace Matrox.PowerDesk.Escapes
{
	/// <summary>
	/// Tells whether a device answers the driver's escapes: only the simulated board's
	/// displays do.
	/// </summary>
	public static class Escape
	{
		public static bool IsSupported(string displayName)
		{
			return Device.Find(displayName) != null;
		}
	}

	/// <summary>
	/// The driver version check; throws for a device that is not on the board.
	/// </summary>
	public class QueryVersion
	{
		public QueryVersion(string displayName)
		{
			Device.Require(displayName);
		}

		public bool Supported
		{
			get { return true; }
		}
	}

	public class BoardInfo
	{
		public BoardInfo(string displayName)
		{
			Device.Require(displayName);
		}

		public int EngineID { get { return Device.EngineID; } }
		public int ProductID { get { return Device.ProductID; } }
		public int ChipRevision { get { return Device.ChipRevision; } }
		public int SubsysID { get { return Device.SubsysID; } }
		public int DeviceNumber { get { return Device.DeviceNumber; } }
		public int OutputCount { get { return Device.OutputCount; } }
		public string SerialNumber { get { return Device.SerialNumber; } }
		public string DeviceName { get { return Device.DeviceName; } }
		public int OnBoardFeatures { get { return Device.OnBoardFeatures; } }
		public int AddOnFeatures { get { return Device.AddOnFeatures; } }
	}

	public static class DriverInfoProperties
	{
		public const int FullScreen = 1;
	}

	/// <summary>
	/// The driver package; no full-screen DirectX application runs on the simulated board, so
	/// Properties is 0.
	/// </summary>
	public class DriverInfo
	{
		public DriverInfo(string displayName)
		{
			Device.Require(displayName);
		}

		public string PackageVersion { get { return Device.PackageVersion; } }
		public int Properties { get { return 0; } }
	}

	public class DriverNames
	{
		public DriverNames(string displayName)
		{
			Device.Require(displayName);
		}

		public string DisplayDriver { get { return Device.DisplayDriver; } }
		public string DisplayKernel { get { return Device.DisplayKernel; } }
		public string DirectXDriver { get { return Device.DirectXDriver; } }
	}

	public class BiosInfo
	{
		public BiosInfo(string displayName)
		{
			Device.Require(displayName);
		}

		public string Version { get { return Device.BiosVersion; } }
		public int Features { get { return Device.BiosFeatures; } }
	}

	/// <summary>
	/// The board's memory: Size in bytes, Type as a bit of the memory kinds.
	/// </summary>
	public class MemoryInfo
	{
		public MemoryInfo(string displayName)
		{
			Device.Require(displayName);
		}

		public int Size { get { return Device.MemorySize; } }
		public int Type { get { return Device.MemoryType; } }
	}

	/// <summary>
	/// The output's RAMDAC limits, in MHz.
	/// </summary>
	public class RamDacInfo
	{
		private int mOutput;

		public RamDacInfo(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			Device.CheckOutput(outputIndex);
			mOutput = outputIndex;
		}

		public int SpeedAnalog { get { return Device.RamDacAnalog(mOutput); } }
		public int SpeedDigital { get { return Device.RamDacDigital(mOutput); } }
	}

	/// <summary>
	/// Capabilities and current properties of an output, and its visible (panning) area, which
	/// is empty until a panning notification sets it.
	/// </summary>
	public class OutputInfo
	{
		private int mCapabilities;
		private int mProperties;
		private Rectangle mVisibleArea;

		public OutputInfo(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			mCapabilities = Device.Capabilities(outputIndex);
			mProperties = Device.OutputProperties(outputIndex);
			mVisibleArea = Device.VisibleArea(outputIndex);
		}

		public int Capabilities { get { return mCapabilities; } }
		public int Properties { get { return mProperties; } }
		public Rectangle VisibleArea { get { return mVisibleArea; } }
	}

	/// <summary>
	/// Walks the outputs of a display: setting EnumIndex queries the entry again; IndexValid
	/// turns false one step past the last output.
	/// </summary>
	public class EnumDisplayOutputs
	{
		private string mDisplay;
		private int mEnumIndex;
		private int[] mOutputs;

		public EnumDisplayOutputs(string displayName)
		{
			mDisplay = Device.Require(displayName);
			EnumIndex = 0;
		}

		public int EnumIndex
		{
			get { return mEnumIndex; }
			set
			{
				mEnumIndex = value;
				mOutputs = Device.DisplayOutputs(mDisplay);
			}
		}

		public bool IndexValid
		{
			get { return mEnumIndex >= 0 && mEnumIndex < mOutputs.Length; }
		}

		public int OutputIndex
		{
			get { return IndexValid ? mOutputs[mEnumIndex] : -1; }
		}
	}

	/// <summary>
	/// The monitor on an output: its EDID block (empty for the TV), its type (1 unknown, 2 CRT,
	/// 3 TV, 4 flat panel) and flags (1 adjustable).
	/// </summary>
	public class MonitorInfo
	{
		private int mOutput;

		public MonitorInfo(string displayName, int outputIndex)
		{
			Device.Require(displayName);
			Device.CheckOutput(outputIndex);
			mOutput = outputIndex;
		}

		public byte[] EDID { get { return Device.MonitorEdid(mOutput); } }
		public int MonitorType { get { return Device.MonitorType(mOutput); } }
		public int MonitorFlags { get { return Device.MonitorFlags(mOutput); } }
	}

	/// <summary>
	/// A mode's frequency limits, as sent to the driver.
	/// </summary>
	[Serializable]
	public struct MonitorRange
	{
		public int iWidth;
		public int iHeight;
		public int iMinHoriFreq;
		public int iMaxHoriFreq;
		public int iMinVertiFreq;
		public int iMaxVertiFreq;
	}

	/// <summary>
	/// Sends the monitor ranges of a display as soon as MonitorRangeInfo is assigned; the board
	/// keeps the last list per display.
	/// </summary>
	public class SetMonitorRange
	{
		private string mDisplay;

		public SetMonitorRange(string displayName)
		{
			mDisplay = Device.Require(displayName);
		}

		public MonitorRange[] MonitorRangeInfo
		{
			set
			{
				DisplayState display = Device.Display(mDisplay);
				lock (Device.Sync)
				{
					display.MonitorRanges = value == null ? new MonitorRange[0] : (MonitorRange[])value.Clone();
				}
			}
		}
	}

	/// <summary>
	/// Makes the driver apply its configuration again; the constructor sends it, and the board
	/// counts the requests per display.
	/// </summary>
	public class ForceConfigurationApply
	{
		public ForceConfigurationApply(string displayName)
		{
			DisplayState display = Device.Display(displayName);
			lock (Device.Sync)
			{
				display.ConfigurationApplies++;
			}
		}
	}
}
