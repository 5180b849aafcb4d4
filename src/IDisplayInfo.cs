/// <summary>
/// Aggregate display interface adding the adapter, attached outputs and a full-screen-in-progress
/// flag.
/// </summary>
public interface IDisplayInfo : IMatroxAttachedDisplay, IMatroxDisplay, IDesktopDisplay, IDesktopDevice
{
	IAdapter PowerDeskCompatibleAdapter { get; }

	IOutputDisplay[] AttachedOutputs { get; }

	bool DirectXFullScreenInProgress { get; }
}
