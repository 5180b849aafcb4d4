/*
 * Declares the device, feature and settings contracts as interfaces only, with no implementation.
 * Display and adapter interfaces stack in levels (generic, Matrox, Matrox attached,
 * PowerDesk-compatible), and each level adds a property typed to the matching level on the other
 * side, so a caller holding a PowerDesk-compatible display reaches its adapter without casting.
 * Outputs belong to a PowerDesk-compatible adapter and lead on to a monitor and RAMDAC. Feature
 * interfaces take those outputs as sources and destinations. Settings and attribute interfaces
 * share one shape: Supported and Adjustable lists, matching IsSupported and IsAdjustable checks,
 * the values, and a change event.
 */
namespace Matrox.PowerDesk.Devices {
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Matrox.PowerDesk.Features;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Settings;
/// <summary>
/// Carries only the sender, so a handler learns that some output setting changed but not which one,
/// unlike FeatureChangeHandler, which also passes a FeatureChanges value.
/// </summary>
public delegate void OutputSettingsChangeHandler(object sender);
public interface IDisplay
{
   bool Valid { get; }
   IAdapter Adapter { get; }
   int AdapterDisplayIndex { get; }
   string Name { get; }
   string DeviceKey { get; }
   int DesktopIndex { get; }
   bool AttachedToDesktop { get; set; }
   /// <summary>
   /// Besides the settable AttachedToDesktop flag, these two overloads attach with a given mode and
   /// report success as a bool; the second overload also fixes the desktop position as a Point.
   /// </summary>
   bool AttachToDesktop(ModeChange mode);
   bool AttachToDesktop(ModeChange mode, Point position);
   Mode[] AvailableModes { get; }
   Mode[] AvailableRawModes { get; }
}
/// <summary>
/// Adds only a Matrox-typed adapter link on top of IDisplay.
/// </summary>
public interface IMatroxDisplay : IDisplay
{
   IMatroxAdapter MatroxAdapter { get; }
}
/// <summary>
/// The top display level: it inherits every member of the Matrox and attached display levels and
/// adds the outputs it drives and a DirectX full-screen flag.
/// </summary>
public interface IPowerDeskCompatibleDisplay : IMatroxAttachedDisplay
{
   IPowerDeskCompatibleAdapter PowerDeskCompatibleAdapter { get; }
   IAttachedOutput[] AttachedOutputs { get; }
   bool DirectXFullScreenInProgress { get; }
}
public interface IMatroxAdapter : IAdapter
{
   IMatroxDisplay[] MatroxDisplays { get; }
}
/// <summary>
/// Merges two separate chains, the Matrox one and the attached one, so its members come from both
/// IMatroxDisplay and IAttachedDisplay.
/// </summary>
public interface IMatroxAttachedDisplay : IMatroxDisplay, IAttachedDisplay
{
   IMatroxAttachedAdapter MatroxAttachedAdapter { get; }
}
/// <summary>
/// Mirrors IMatroxAttachedDisplay on the adapter side; its display list is typed to the same level.
/// </summary>
public interface IMatroxAttachedAdapter : IMatroxAdapter, IAttachedAdapter
{
   IMatroxAttachedDisplay[] MatroxAttachedDisplays { get; }
}
/// <summary>
/// Besides the typed display list, this exposes OutputCount, Outputs and AttachedOutputs as
/// separate members, plus read-only hardware facts such as driver file names, BIOS, memory and
/// on-board and add-on features.
/// </summary>
public interface IPowerDeskCompatibleAdapter : IMatroxAttachedAdapter
{
   IPowerDeskCompatibleDisplay[] PowerDeskCompatibleDisplays { get; }
   IPowerDeskCompatibleDisplay SafeDisplay { get; }
   int OutputCount { get; }
   IOutput[] Outputs { get; }
   IAttachedOutput[] AttachedOutputs { get; }
   int DeviceIdEx { get; }
   int SubSysIdEx { get; }
   int ProductId { get; }
   string DescriptionEx { get; }
   string DirectXDriverFileName { get; }
   string DisplayDriverFileName { get; }
   string KernelDriverFileName { get; }
   string PackageVersion { get; }
   AdapterType AdapterType { get; }
   IBiosInfo Bios { get; }
   IMemoryInfo Memory { get; }
   string SerialNumber { get; }
   AdapterFeature[] OnBoardFeatures { get; }
   AdapterFeature[] AddOnFeatures { get; }
}
/// <summary>
/// Each adjustable option comes as a get/set property, and most have a read-only Default twin for
/// resetting to the stock value. Callers can check IsSupported and IsAdjustable before touching a
/// property.
/// </summary>
public interface IPowerDeskCompatibleAdapterSettings
{
   IPowerDeskCompatibleAdapter Adapter { get; }
   PowerDeskCompatibleAdapterSettingsId[] Supported { get; }
   PowerDeskCompatibleAdapterSettingsId[] Adjustable { get; }
   bool IsSupported(PowerDeskCompatibleAdapterSettingsId id);
   bool IsAdjustable(PowerDeskCompatibleAdapterSettingsId id);
   bool BusMastering { get; set; }
   event AdapterSettingsChangeHandler AdapterSettingsChanged;
   AGPSpeed[] SupportAGPSpeeds { get; }
   AGPSpeed AGPSpeed { get; set; }
   DesktopMode[] SupportedDesktopModes { get; }
   DesktopMode DesktopMode { get; set; }
   Matrox.PowerDesk.Escapes.DisplaySetup[] SupportedDisplaySetups { get; }
   Matrox.PowerDesk.Escapes.DisplaySetup DisplaySetup { get; set; }
   bool Registration { get; set; }
   DX10BitsFrameBuffer DX10BitsFrameBuffer { get; set; }
   DX10BitsFrameBuffer DefaultDX10BitsFrameBuffer { get; }
   DXFullScreenAntiAliasing DXFullScreenAntiAliasing { get; set; }
   DXFullScreenAntiAliasing DefaultDXFullScreenAntiAliasing { get; }
   DXTextureFiltering DXTextureFiltering { get; set; }
   DXTextureFiltering DefaultDXTextureFiltering { get; }
   DXFlipOnVBlank DXFlipOnVBlank { get; set; }
   DXFlipOnVBlank DefaultDXFlipOnVBlank { get; }
   DXPolygonOffsetMethod DXPolygonOffsetMethod { get; set; }
   DXPolygonOffsetMethod DefaultDXPolygonOffsetMethod { get; }
   Desktop10bits Desktop10bits { get; set; }
   Desktop10bits DefaultDesktop10bits { get; }
   DesktopLineAntiAliasing DesktopLineAntiAliasing { get; set; }
   DesktopLineAntiAliasing DefaultDesktopLineAntiAliasing { get; }
   int DesktopTextAntiAliasingGamma { get; set; }
   MotionCompensation MotionCompensation { get; set; }
   MotionCompensation DefaultMotionCompensation { get; }
   OverlaySupport OverlaySupport { get; set; }
   OverlaySupport DefaultOverlaySupport { get; }
}
/// <summary>
/// Holds per-display flags for the cursor, caching, polygon fill and portrait, using the same
/// Supported/Adjustable pattern as the adapter settings.
/// </summary>
public interface IPowerDeskCompatibleDisplaySettings
{
   IPowerDeskCompatibleDisplay Display { get; }
   PowerDeskCompatibleDisplaySettingsId[] Supported { get; }
   PowerDeskCompatibleDisplaySettingsId[] Adjustable { get; }
   bool IsSupported(PowerDeskCompatibleDisplaySettingsId id);
   bool IsAdjustable(PowerDeskCompatibleDisplaySettingsId id);
   bool LargeCursor { get; set; }
   bool ColorCursor { get; set; }
   bool AlphaCursor { get; set; }
   bool DeviceBitmapCaching { get; set; }
   bool AlternateFillPolygons { get; set; }
   bool Portrait { get; set; }
   event DisplaySettingsChangeHandler DisplaySettingsChanged;
}
/// <summary>
/// Names one output of a PowerDesk-compatible adapter by Index. The Usable and Used flags describe
/// whether the output can serve the desktop or a feature, and the Valid flag is on the object
/// itself.
/// </summary>
public interface IOutput
{
   bool Valid { get; }
   IPowerDeskCompatibleAdapter PowerDeskCompatibleAdapter { get; }
   IPowerDeskCompatibleMonitor PowerDeskCompatibleMonitor { get; }
   bool GammaRampPresent { get; }
   bool OverlayPresent { get; }
   bool VideoRunning { get; }
   int Index { get; }
   bool AttachedToDesktop { get; }
   bool UsableForDesktop { get; }
   bool UsableForFeatures { get; }
   bool UsedForFeature { get; }
   IRamDacInfo RamDac { get; }
}
/// <summary>
/// Only TV standard is settable here; SupportedTVStandards lists the values the getter and setter
/// work with.
/// </summary>
public interface IOutputSettings
{
   IOutput Output { get; }
   OutputSettingsId[] Supported { get; }
   OutputSettingsId[] Adjustable { get; }
   bool IsSupported(OutputSettingsId id);
   bool IsAdjustable(OutputSettingsId id);
   TVStandard[] SupportedTVStandards { get; }
   TVStandard TVStandard { get; set; }
   event OutputSettingsChangeHandler OutputSettingsChanged;
}
/// <summary>
/// All members but the two methods are read-only; the Output link points back to the output the
/// monitor hangs on.
/// </summary>
public interface IPowerDeskCompatibleMonitor
{
   bool Valid { get; }
   IOutput Output { get; }
   string Model { get; }
   string SerialNumber { get; }
   string Manufacturer { get; }
   MonitorType Type { get; }
   bool Adjustable { get; }
   bool DDCCompliant { get; }
   bool GTFCompliant { get; }
   void SetMonitorRange();
   void ForceConfigurationApply();
}
/// <summary>
/// Describes one integer control by its range and step: Minimum, Maximum, Increment and Default are
/// read-only, and only Current can be written.
/// </summary>
public interface IProcAmp
{
   ProcAmpType Type { get; }
   ProcAmpCategory Category { get; }
   int Current { get; set; }
   int Default { get; }
   int Minimum { get; }
   int Maximum { get; }
   int Increment { get; }
}
/// <summary>
/// Gives separate analog and digital frequency limits for the output it points back to.
/// </summary>
public interface IRamDacInfo
{
   bool Valid { get; }
   IOutput Output { get; }
   int MaxAnalogFrequency { get; }
   int MaxDigitalFrequency { get; }
}
/// <summary>
/// Read-only BIOS facts for one adapter, including TV output and cable type.
/// </summary>
public interface IBiosInfo
{
   bool Valid { get; }
   IPowerDeskCompatibleAdapter PowerDeskCompatibleAdapter { get; }
   string Version { get; }
   bool SyncOnGreen { get; }
   BiosTVOutput BiosTVOutput { get; }
   BiosTVCableType BiosTVCableType { get; }
}
/// <summary>
/// Size and type of the adapter's memory, with a back link to that adapter.
/// </summary>
public interface IMemoryInfo
{
   bool Valid { get; }
   IPowerDeskCompatibleAdapter PowerDeskCompatibleAdapter { get; }
   int Size { get; }
   MemoryType Type { get; }
}
}
namespace Matrox.PowerDesk.Features {
using System;
/// <summary>
/// The FeatureChanges argument tells a handler what changed, not just that a change happened.
/// </summary>
public delegate void FeatureChangeHandler(object sender, FeatureChanges changes);
/// <summary>
/// The one internal contract that lets Sources and Destinations be written; the feature interfaces
/// below expose them read-only. GetIApplicable takes a list of updaters, which links it to
/// IAttributesUpdater.
/// </summary>
internal interface IFeature
{
   FeatureType Type { get; }
   int Handle { get; }
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IOutput[] Sources { get; set; }
   Matrox.PowerDesk.Devices.IOutput[] Destinations { get; set; }
   IApplicable GetIApplicable(IAttributesUpdater[] updaters);
}
/// <summary>
/// A single no-argument hook; the updaters passed to IFeature.GetIApplicable are of this type.
/// </summary>
internal interface IAttributesUpdater
{
   void UpdateAttributes();
}
/// <summary>
/// The desktop feature has only an OnTop flag and a change event, on a single attached output.
/// </summary>
public interface IDesktop
{
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput Output { get; }
   bool OnTop { get; set; }
   event FeatureChangeHandler DesktopChanged;
}
/// <summary>
/// Most members are get/set, but some are one-way: OutsideWindowsPruning can only be read, and the
/// CustomizationCommand and ImageCommand properties can only be written, so a command cannot be
/// read back.
/// </summary>
public interface IMonitorAdjust
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IOutput Output { get; }
   MonitorAdjustAttribute[] Supported { get; }
   MonitorAdjustAttribute[] Adjustable { get; }
   bool IsSupported(MonitorAdjustAttribute attrib);
   bool IsAdjustable(MonitorAdjustAttribute attrib);
   bool OnTop { get; set; }
   bool CustomizationsInUse { get; set; }
   int RefreshRate { get; set; }
   bool CurrentModeCustomized { get; set; }
   bool OutsideWindowsPruning { get; }
   CustomizationCommand CustomizationCommand { set; }
   ImageCommand ImageCommand { set; }
   event FeatureChangeHandler MonitorAdjustChanged;
}
/// <summary>
/// Zoom level is picked from SupportedZooms and zoom type from SupportedZoomTypes. Origin is a
/// Point on the attached output.
/// </summary>
public interface IPixelTouch
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput Output { get; }
   PixelTouchAttribute[] Supported { get; }
   PixelTouchAttribute[] Adjustable { get; }
   bool IsSupported(PixelTouchAttribute attrib);
   bool IsAdjustable(PixelTouchAttribute attrib);
   bool OnTop { get; set; }
   PixelTouchZoomFactor[] SupportedZooms { get; }
   PixelTouchZoomFactor CurrentZoom { get; set; }
   System.Drawing.Point Origin { get; set; }
   PixelTouchPanningStyle PanningStyle { get; set; }
   PixelTouchZoomType[] SupportedZoomTypes { get; }
   PixelTouchZoomType ZoomType { get; set; }
   event FeatureChangeHandler PixelTouchChanged;
}
/// <summary>
/// BoundingRect is read-only while DisplayRect is settable, so a caller can read the bounds and
/// then set the shown area inside them.
/// </summary>
public interface ITVAdjust
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IOutput Output { get; }
   TVAdjustAttribute[] Supported { get; }
   TVAdjustAttribute[] Adjustable { get; }
   bool IsSupported(TVAdjustAttribute attrib);
   bool IsAdjustable(TVAdjustAttribute attrib);
   bool OnTop { get; set; }
   System.Drawing.Rectangle BoundingRect { get; }
   System.Drawing.Rectangle DisplayRect { get; set; }
   bool Overscan { get; set; }
   event FeatureChangeHandler TVAdjustChanged;
}
/// <summary>
/// Internal, with output arrays; ICloneDualHead is the public single-source, single-destination
/// form.
/// </summary>
internal interface IClone
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput[] Sources { get; }
   Matrox.PowerDesk.Devices.IOutput[] Destinations { get; }
   ICloneDestinationAttributes GetDestinationAttributes(Matrox.PowerDesk.Devices.IOutput destination);
   ICloneMultipleDestinationsAttributes GetMultipleDestinationsAttributes(Matrox.PowerDesk.Devices.IOutput[] destinations);
   event FeatureChangeHandler CloneChanged;
}
/// <summary>
/// Lets one clone destination's method, prescale and OnTop values be both read and written.
/// </summary>
public interface ICloneDestinationAttributes
{
   CloneDestinationAttribute[] Supported { get; }
   CloneDestinationAttribute[] Adjustable { get; }
   bool IsSupported(CloneDestinationAttribute attrib);
   bool IsAdjustable(CloneDestinationAttribute attrib);
   CloneMethod Method { get; set; }
   bool AllowPrescale { get; set; }
   bool OnTop { get; set; }
}
/// <summary>
/// For a group of destinations, Method and AllowPrescale are write-only, so one value can be pushed
/// to the whole group but not read back; only OnTop stays readable.
/// </summary>
public interface ICloneMultipleDestinationsAttributes
{
   CloneDestinationAttribute[] Supported { get; }
   CloneDestinationAttribute[] Adjustable { get; }
   bool IsSupported(CloneDestinationAttribute attrib);
   bool IsAdjustable(CloneDestinationAttribute attrib);
   CloneMethod Method { set; }
   bool AllowPrescale { set; }
   bool OnTop { get; set; }
}
/// <summary>
/// Exposes one source and one destination, and its DestinationAttributes are the single-destination
/// kind with readable values.
/// </summary>
public interface ICloneDualHead
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput Source { get; }
   Matrox.PowerDesk.Devices.IOutput Destination { get; }
   ICloneDestinationAttributes DestinationAttributes { get; }
   event FeatureChangeHandler CloneChanged;
}
/// <summary>
/// Internal, with output arrays and separate single and group attribute getters for sources and for
/// destinations.
/// </summary>
internal interface IDVDMax
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput[] Sources { get; }
   Matrox.PowerDesk.Devices.IOutput[] Destinations { get; }
   /// <summary>
   /// The parameter takes a single output. Use GetMultipleSourcesAttributes for an array.
   /// </summary>
   IDVDMaxSourceAttributes GetSourceAttributes(Matrox.PowerDesk.Devices.IAttachedOutput source);
   IDVDMaxMultipleSourcesAttributes GetMultipleSourcesAttributes(Matrox.PowerDesk.Devices.IAttachedOutput[] sources);
   IDVDMaxDestinationAttributes GetDestinationAttributes(Matrox.PowerDesk.Devices.IOutput destination);
   IDVDMaxMultipleDestinationsAttributes GetMultipleDestinationsAttributes(Matrox.PowerDesk.Devices.IOutput[] destinations);
   event FeatureChangeHandler DVDMaxChanged;
}
public interface IDVDMaxSourceAttributes
{
   DVDMaxSourceAttribute[] Supported { get; }
   DVDMaxSourceAttribute[] Adjustable { get; }
   bool IsSupported(DVDMaxSourceAttribute attrib);
   bool IsAdjustable(DVDMaxSourceAttribute attrib);
   bool PreserveCropping { get; set; }
   DVDMaxPreserveAspectRatioMethod PreserveAspectRatio { get; set; }
   DVDMaxSyncMethod SyncMethod { get; set; }
}
/// <summary>
/// As in the other group forms, every value here is write-only; the Supported and Adjustable lists
/// and checks stay readable.
/// </summary>
public interface IDVDMaxMultipleSourcesAttributes
{
   DVDMaxSourceAttribute[] Supported { get; }
   DVDMaxSourceAttribute[] Adjustable { get; }
   bool IsSupported(DVDMaxSourceAttribute attrib);
   bool IsAdjustable(DVDMaxSourceAttribute attrib);
   bool PreserveCropping { set; }
   DVDMaxPreserveAspectRatioMethod PreserveAspectRatio { set; }
   DVDMaxSyncMethod SyncMethod { set; }
}
/// <summary>
/// VideoRunning is read-only; OnTop and AspectRatio can be read and set for a single destination.
/// </summary>
public interface IDVDMaxDestinationAttributes
{
   DVDMaxDestinationAttribute[] Supported { get; }
   DVDMaxDestinationAttribute[] Adjustable { get; }
   bool IsSupported(DVDMaxDestinationAttribute attrib);
   bool IsAdjustable(DVDMaxDestinationAttribute attrib);
   bool OnTop { get; set; }
   DVDMaxAspectRatio AspectRatio { get; set; }
   bool VideoRunning { get; }
}
/// <summary>
/// AspectRatio can only be written across the group, while OnTop is still get/set.
/// </summary>
public interface IDVDMaxMultipleDestinationsAttributes
{
   DVDMaxDestinationAttribute[] Supported { get; }
   DVDMaxDestinationAttribute[] Adjustable { get; }
   bool IsSupported(DVDMaxDestinationAttribute attrib);
   bool IsAdjustable(DVDMaxDestinationAttribute attrib);
   bool OnTop { get; set; }
   DVDMaxAspectRatio AspectRatio { set; }
}
/// <summary>
/// Public one-to-one form that hands out both source and destination attributes as their
/// single-output, readable kinds.
/// </summary>
public interface IDVDMaxDualHead
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput Source { get; }
   Matrox.PowerDesk.Devices.IOutput Destination { get; }
   IDVDMaxSourceAttributes SourceAttributes { get; }
   IDVDMaxDestinationAttributes DestinationAttributes { get; }
   event FeatureChangeHandler DVDMaxChanged;
}
/// <summary>
/// Internal zoom feature, laid out like IDVDMax: output arrays plus single and group attribute
/// getters.
/// </summary>
internal interface IZoom
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput[] Sources { get; }
   Matrox.PowerDesk.Devices.IOutput[] Destinations { get; }
   IZoomSourceAttributes GetSourceAttributes(Matrox.PowerDesk.Devices.IAttachedOutput source);
   IZoomMultipleSourcesAttributes GetMultipleSourcesAttributes(Matrox.PowerDesk.Devices.IAttachedOutput[] sources);
   IZoomDestinationAttributes GetDestinationAttributes(Matrox.PowerDesk.Devices.IOutput destination);
   IZoomMultipleDestinationsAttributes GetMultipleDestinationsAttributes(Matrox.PowerDesk.Devices.IOutput[] destinations);
   event FeatureChangeHandler ZoomChanged;
}
/// <summary>
/// SourceRect is the zoomed area of one source, readable and settable along with its panning style.
/// </summary>
public interface IZoomSourceAttributes
{
   ZoomSourceAttribute[] Supported { get; }
   ZoomSourceAttribute[] Adjustable { get; }
   bool IsSupported(ZoomSourceAttribute attrib);
   bool IsAdjustable(ZoomSourceAttribute attrib);
   ZoomPanningStyle PanningStyle { get; set; }
   System.Drawing.Rectangle SourceRect { get; set; }
}
/// <summary>
/// PanningStyle and SourceRect are write-only for a group of sources.
/// </summary>
public interface IZoomMultipleSourcesAttributes
{
   ZoomSourceAttribute[] Supported { get; }
   ZoomSourceAttribute[] Adjustable { get; }
   bool IsSupported(ZoomSourceAttribute attrib);
   bool IsAdjustable(ZoomSourceAttribute attrib);
   ZoomPanningStyle PanningStyle { set; }
   System.Drawing.Rectangle SourceRect { set; }
}
/// <summary>
/// FilteringType and OnTop are get/set for a single zoom destination.
/// </summary>
public interface IZoomDestinationAttributes
{
   ZoomDestinationAttribute[] Supported { get; }
   ZoomDestinationAttribute[] Adjustable { get; }
   bool IsSupported(ZoomDestinationAttribute attrib);
   bool IsAdjustable(ZoomDestinationAttribute attrib);
   bool OnTop { get; set; }
   ZoomFilteringType FilteringType { get; set; }
}
/// <summary>
/// Only OnTop can be read for a group of destinations; FilteringType is write-only.
/// </summary>
public interface IZoomMultipleDestinationsAttributes
{
   ZoomDestinationAttribute[] Supported { get; }
   ZoomDestinationAttribute[] Adjustable { get; }
   bool IsSupported(ZoomDestinationAttribute attrib);
   bool IsAdjustable(ZoomDestinationAttribute attrib);
   bool OnTop { get; set; }
   ZoomFilteringType FilteringType { set; }
}
/// <summary>
/// Public one-to-one zoom form with readable source and destination attributes.
/// </summary>
public interface IZoomDualHead
{
   bool Active { get; set; }
   Matrox.PowerDesk.Devices.IPowerDeskCompatibleAdapter Adapter { get; }
   Matrox.PowerDesk.Devices.IAttachedOutput Source { get; }
   Matrox.PowerDesk.Devices.IOutput Destination { get; }
   IZoomSourceAttributes SourceAttributes { get; }
   IZoomDestinationAttributes DestinationAttributes { get; }
   event FeatureChangeHandler ZoomChanged;
}
}
namespace Matrox.PowerDesk.Settings {
using System;
/// <summary>
/// Settings are looked up by name. The overloads with a defaultValue argument also take a value to
/// fall back on, and the Ex forms add an instance argument beside the name.
/// </summary>
public interface ISettingsReader
{
   object GetSetting(string name);
   object GetSetting(string name, object defaultValue);
   object GetSettingEx(string name, object instance);
   object GetSettingEx(string name, object instance, object defaultValue);
}
/// <summary>
/// Adds writing and removal to the reader. Writes mirror the reader's naming, with SetSettingEx
/// taking the same instance argument as GetSettingEx.
/// </summary>
public interface ISettingsEditor : ISettingsReader
{
   void SetSetting(string name, object value);
   void SetSettingEx(string name, object instance, object value);
   void DeleteSetting(string name);
   /// <summary>
   /// Takes a string parameter named startsWith rather than a full name, unlike DeleteSetting,
   /// which takes a name.
   /// </summary>
   void DeleteSettings(string startsWith);
   void DeleteAll();
}
}
