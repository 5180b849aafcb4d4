using System.Drawing;

/// <summary>
/// Pixel zoom feature on one display output: attribute checks, a zoom factor and zoom type chosen
/// from supported lists, an origin point, a panning style and a change event.
/// </summary>
public interface IPixelTouch
{
	bool Active { get; set; }
	IAdapter Adapter { get; }
	IOutputDisplay Output { get; }

	Matrox.PowerDesk.Features.PixelTouchAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.PixelTouchAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.PixelTouchAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.PixelTouchAttribute attrib);

	bool OnTop { get; set; }

	Matrox.PowerDesk.Features.PixelTouchZoomFactor[] SupportedZooms { get; }
	/// <summary>
	/// CurrentZoom and ZoomType each have a matching Supported list, but an interface cannot force
	/// a set value to come from that list.
	/// </summary>
	Matrox.PowerDesk.Features.PixelTouchZoomFactor CurrentZoom { get; set; }

	System.Drawing.Point Origin { get; set; }

	Matrox.PowerDesk.Features.PixelTouchPanningStyle PanningStyle { get; set; }

	Matrox.PowerDesk.Features.PixelTouchZoomType[] SupportedZoomTypes { get; }
	Matrox.PowerDesk.Features.PixelTouchZoomType ZoomType { get; set; }

	event FeatureChangedHandler PixelTouchChanged;
}
