/// <summary>
/// Contracts for applying changes: task sources can be tested, applied or reset and hand back setup
/// tasks, and each task carries prompting and reboot flags with a bool result from Execute.
/// </summary>
internal interface IApplyCompletion
{
	IStateApplier StateApplier { get; }
	IAttributesApplier[] AttributesAppliers { get; }

	void OnCompletion(object sender, bool stateApplier, bool attributesApplied);
}

internal interface IApplyTasks
{
	bool IsDirty { get; }

	bool Test(out ISetupTask[] tasks);
	bool Apply(out ISetupTask[] tasks);
	void Reset();
}

internal interface IStateApplier : IApplyTasks
{
	bool State { get; }
}

internal interface ISetupTask
{
	bool NeedsPrompting { get; }
	string Description { get; }

	bool Execute();

	bool Reboots { get; }
}
