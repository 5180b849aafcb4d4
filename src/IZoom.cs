/*
 * Zoom feature contracts shaped like the other multi-path features: an internal group of source
 * displays and destination outputs on one adapter, a public single path, and source and
 * destination attributes, each with a reader and a writer. The source side holds the panning style
 * and a source rectangle, and the destination side holds on-top and the filtering type.
 */
using System.Drawing;

internal interface IZoom
{
	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutputDisplay[] Sources { get; }
	IOutput[] Destinations { get; }

	/// <summary>
	/// Single-target calls give the reader forms; the array calls give writer forms that are mostly
	/// set-only.
	/// </summary>
	IZoomSourceAttributes GetSourceAttributes(IOutputDisplay sources);
	IZoomSourceAttributesWriter GetMultipleSourcesAttributes(IOutputDisplay[] sources);
	IZoomDestinationAttributes GetDestinationAttributes(IOutput destination);
	IZoomDestinationAttributesWriter GetMultipleDestinationsAttributes(IOutput[] destinations);

	event FeatureChangedHandler ZoomChanged;
}

/// <summary>
/// Holds exactly one Source and one Destination plus both attribute views, and raises ZoomChanged
/// like the group.
/// </summary>
public interface IZoomPath
{
	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutputDisplay Source { get; }
	IOutput Destination { get; }

	IZoomSourceAttributes SourceAttributes { get; }
	IZoomDestinationAttributes DestinationAttributes { get; }

	event FeatureChangedHandler ZoomChanged;
}

public interface IZoomSourceAttributes
{
	Matrox.PowerDesk.Features.ZoomSourceAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.ZoomSourceAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.ZoomSourceAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.ZoomSourceAttribute attrib);

	Matrox.PowerDesk.Features.ZoomPanningStyle PanningStyle { get; set; }
	System.Drawing.Rectangle SourceRect { get; set; }
}

public interface IZoomSourceAttributesWriter
{
	Matrox.PowerDesk.Features.ZoomSourceAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.ZoomSourceAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.ZoomSourceAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.ZoomSourceAttribute attrib);

	Matrox.PowerDesk.Features.ZoomPanningStyle PanningStyle { set; }
	/// <summary>
	/// PanningStyle and SourceRect are set-only on this writer.
	/// </summary>
	System.Drawing.Rectangle SourceRect { set; }
}

public interface IZoomDestinationAttributes
{
	Matrox.PowerDesk.Features.ZoomDestinationAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.ZoomDestinationAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.ZoomDestinationAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.ZoomDestinationAttribute attrib);

	bool OnTop { get; set; }
	Matrox.PowerDesk.Features.ZoomFilteringType FilteringType { get; set; }
}

public interface IZoomDestinationAttributesWriter
{
	Matrox.PowerDesk.Features.ZoomDestinationAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.ZoomDestinationAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.ZoomDestinationAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.ZoomDestinationAttribute attrib);

	/// <summary>
	/// OnTop remains readable on the destination writer, while FilteringType is set-only.
	/// </summary>
	bool OnTop { get; set; }
	Matrox.PowerDesk.Features.ZoomFilteringType FilteringType { set; }
}
