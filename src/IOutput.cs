/*
 * Output contract with validity, links to an adapter, a monitor and a RAM DAC, presence flags and
 * usability flags; IOutputDisplay adds desktop rectangles.
 */
using System;
using System.Drawing;

public interface IOutput
{
	bool Valid { get; }

	IAdapter PowerDeskCompatibleAdapter { get; }
	IMonitor PowerDeskCompatibleMonitor { get; }

	bool GammaRampPresent { get; }
	bool OverlayPresent { get; }
	bool VideoRunning { get; }

	int Index { get; }

	bool AttachedToDesktop { get; }
	bool UsableForDesktop { get; }
	bool UsableForFeatures { get; }
	bool UsedForFeature { get; }
	bool UsableInGrayOnly { get; }

	/// <summary>
	/// IRamDac and IMonitor each expose Output, so these links can be walked in both directions.
	/// </summary>
	IRamDac RamDac { get; }
}

public interface IOutputDisplay : IOutput
{
	IDisplayInfo PowerDeskCompatibleDisplay { get; }

	System.Drawing.Rectangle Area { get; }
	System.Drawing.Rectangle VisibleArea { get; }
	System.Drawing.Rectangle WorkArea { get; }
}
