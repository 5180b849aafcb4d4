/// <summary>
/// Clone feature contracts: an internal group of source displays and destination outputs on one
/// adapter, a public single source-to-destination path, and destination attributes in reader and
/// writer form.
/// </summary>
internal interface IClone
{
	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutputDisplay[] Sources { get; }
	IOutput[] Destinations { get; }

	/// <summary>
	/// One destination yields the full reader view; GetMultipleDestinationsAttributes takes an
	/// array and returns the writer form, in which Method and AllowPrescale are set-only while
	/// OnTop can still be read.
	/// </summary>
	ICloneDestinationAttributes GetDestinationAttributes(IOutput destination);
	ICloneDestinationAttributesWriter GetMultipleDestinationsAttributes(IOutput[] destinations);

	event FeatureChangedHandler CloneChanged;
}

public interface IClonePath
{
	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutputDisplay Source { get; }
	IOutput Destination { get; }

	ICloneDestinationAttributes DestinationAttributes { get; }

	event FeatureChangedHandler CloneChanged;
}

public interface ICloneDestinationAttributes
{
	/// <summary>
	/// Supported and Adjustable are separate lists, with IsSupported and IsAdjustable as the
	/// per-attribute checks.
	/// </summary>
	Matrox.PowerDesk.Features.CloneDestinationAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.CloneDestinationAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.CloneDestinationAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.CloneDestinationAttribute attrib);

	Matrox.PowerDesk.Features.CloneMethod Method { get; set; }
	bool AllowPrescale { get; set; }
	bool OnTop { get; set; }
}

public interface ICloneDestinationAttributesWriter
{
	Matrox.PowerDesk.Features.CloneDestinationAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.CloneDestinationAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.CloneDestinationAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.CloneDestinationAttribute attrib);

	Matrox.PowerDesk.Features.CloneMethod Method { set; }
	bool AllowPrescale { set; }
	bool OnTop { get; set; }
}
