/*
 * TV adjustment on one adapter output: attribute checks, an on-top flag, overscan, and a settable
 * display rectangle next to a read-only bounding one.
 */
using System.Drawing;

public interface ITvAdjust
{
	bool Active { get; set; }
	IAdapter Adapter { get; }
	IOutput Output { get; }

	Matrox.PowerDesk.Features.TVAdjustAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.TVAdjustAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.TVAdjustAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.TVAdjustAttribute attrib);

	bool OnTop { get; set; }

	System.Drawing.Rectangle BoundingRect { get; }
	System.Drawing.Rectangle DisplayRect { get; set; }

	bool Overscan { get; set; }

	event FeatureChangedHandler TVAdjustChanged;
}
