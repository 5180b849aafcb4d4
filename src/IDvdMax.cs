/// <summary>
/// Video feature contracts that link source displays to destination outputs on one adapter: an
/// internal many-to-many group, a public single path, and separate source and destination attribute
/// interfaces, each in a reader form and a multi-target writer form. Supported and Adjustable list
/// the attributes, and IsSupported and IsAdjustable test one at a time.
/// </summary>
internal interface IDvdMax
{
	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutputDisplay[] Sources { get; }
	IOutput[] Destinations { get; }

	/// <summary>
	/// Single-target getters return the reader forms; the GetMultiple calls take arrays and return
	/// the writer forms.
	/// </summary>
	IDvdMaxSourceAttributes GetSourceAttributes(IOutputDisplay sources);
	IDvdMaxSourceAttributesWriter GetMultipleSourcesAttributes(IOutputDisplay[] sources);
	IDvdMaxDestinationAttributes GetDestinationAttributes(IOutput destination);
	IDvdMaxDestinationAttributesWriter GetMultipleDestinationsAttributes(IOutput[] destinations);

	event FeatureChangedHandler DVDMaxChanged;
}

/// <summary>
/// Mirrors the group but holds exactly one Source and one Destination, together with both attribute
/// views.
/// </summary>
public interface IDvdMaxPath
{
	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutputDisplay Source { get; }
	IOutput Destination { get; }

	IDvdMaxSourceAttributes SourceAttributes { get; }
	IDvdMaxDestinationAttributes DestinationAttributes { get; }

	event FeatureChangedHandler DVDMaxChanged;
}

public interface IDvdMaxSourceAttributes
{
	Matrox.PowerDesk.Features.DVDMaxSourceAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.DVDMaxSourceAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.DVDMaxSourceAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.DVDMaxSourceAttribute attrib);

	bool PreserveCropping { get; set; }
	Matrox.PowerDesk.Features.DVDMaxPreserveAspectRatioMethod PreserveAspectRatio { get; set; }
	Matrox.PowerDesk.Features.DVDMaxSyncMethod SyncMethod { get; set; }
	bool ChangeFieldOrder { get; set; }
}

public interface IDvdMaxSourceAttributesWriter
{
	Matrox.PowerDesk.Features.DVDMaxSourceAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.DVDMaxSourceAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.DVDMaxSourceAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.DVDMaxSourceAttribute attrib);

	/// <summary>
	/// These setters have no getters, so a value written through a multi-source writer cannot be
	/// read back through it.
	/// </summary>
	bool PreserveCropping { set; }
	Matrox.PowerDesk.Features.DVDMaxPreserveAspectRatioMethod PreserveAspectRatio { set; }
	Matrox.PowerDesk.Features.DVDMaxSyncMethod SyncMethod { set; }
	bool ChangeFieldOrder { set; }
}

public interface IDvdMaxDestinationAttributes
{
	Matrox.PowerDesk.Features.DVDMaxDestinationAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.DVDMaxDestinationAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.DVDMaxDestinationAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.DVDMaxDestinationAttribute attrib);

	bool OnTop { get; set; }
	Matrox.PowerDesk.Features.DVDMaxAspectRatio AspectRatio { get; set; }
	/// <summary>
	/// ToggleStream is write-only and VideoRunning is read-only; neither appears on the destination
	/// writer.
	/// </summary>
	bool ToggleStream { set; }
	bool VideoRunning { get; }
}

public interface IDvdMaxDestinationAttributesWriter
{
	Matrox.PowerDesk.Features.DVDMaxDestinationAttribute[] Supported { get; }
	Matrox.PowerDesk.Features.DVDMaxDestinationAttribute[] Adjustable { get; }

	bool IsSupported(Matrox.PowerDesk.Features.DVDMaxDestinationAttribute attrib);
	bool IsAdjustable(Matrox.PowerDesk.Features.DVDMaxDestinationAttribute attrib);

	/// <summary>
	/// Only OnTop stays readable on this writer; AspectRatio is set-only.
	/// </summary>
	bool OnTop { get; set; }
	Matrox.PowerDesk.Features.DVDMaxAspectRatio AspectRatio { set; }
}
