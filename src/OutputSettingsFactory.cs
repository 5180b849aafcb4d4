/*
 * Wraps an IOutput as IOutputSettings. Each query builds a new query object keyed by the adapter's
 * SafeDisplay name and the output index. Setting the TV standard only writes the value into an
 * OutputSettingsSnapshot and marks the wrapper dirty. Through IApplyTasks and IApplyCompletion the
 * same object reports that flag, offers itself as the only attributes applier, and raises the
 * change notification after anything is applied.
 */
using System;
using System.Collections;
using Matrox.PowerDesk.Devices;

public sealed class OutputSettingsFactory {
	public static IOutputSettings Create(IOutput output) {
		return new OutputSettingsWrapper(output);
	}
	private OutputSettingsFactory() {
	}

	private class OutputSettingsWrapper : IOutputSettings, IApplyCompletion, IAttributesApplier, IApplyTasks {
		public OutputSettingsWrapper(IOutput output) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			this.output = output;
			// Reads SafeDisplay, so construction throws when the adapter has no compatible
			// display.
			this.info = new OutputSettingsSnapshot(output.PowerDeskCompatibleAdapter.SafeDisplay.Name, output.Index);
		}
		IOutput IOutputSettings.Output {
			get {
				return this.output;
			}
		}
		
		OutputSettingsId[] IOutputSettings.Supported {
			get {
				SupportedSettingsQuery settings = new SupportedSettingsQuery(this.output.PowerDeskCompatibleAdapter.SafeDisplay.Name, this.output.Index);
				return (OutputSettingsId[])settings.SupportedSettings;
			}
		}
		OutputSettingsId[] IOutputSettings.Adjustable {
			get {
				AdjustableSettingsQuery settings = new AdjustableSettingsQuery(this.output.PowerDeskCompatibleAdapter.SafeDisplay.Name, this.output.Index);
				return (OutputSettingsId[])settings.AdjustableSettings;
			}
		}
		/// <summary>
		/// Does a linear search over a newly queried Supported list, reached through GetWrapper
		/// because Supported is an explicit member. Each call repeats the device query.
		/// </summary>
		bool IOutputSettings.IsSupported(OutputSettingsId id) {
			foreach (OutputSettingsId i in this.GetWrapper().Supported) {
				if (id == i) {
					return true;
				}
			}
			return false;
		}
		bool IOutputSettings.IsAdjustable(OutputSettingsId id) {
			foreach (OutputSettingsId i in this.GetWrapper().Adjustable) {
				if (id == i) {
					return true;
				}
			}
			return false;
		}
		TVStandard[] IOutputSettings.SupportedTVStandards {
			get {
				// You can't probe standards unless it's supported
				if (!this.GetWrapper().IsSupported(OutputSettingsId.TVStandard))
					throw new InvalidOperationException("TV Standard not supported");
				// first, probe for standards
				OutputSettingsId[] modes = new OutputSettingsId[] {OutputSettingsId.TVStandard};
				// The query is given only the TVStandard id, and its results are copied into a
				// typed TVStandard array.
				TVStandardQuery settings = new TVStandardQuery(this.output.PowerDeskCompatibleAdapter.SafeDisplay.Name, this.output.Index, modes);
				ArrayList list = new ArrayList();
				foreach (TVStandard mode in settings.SupportedTVStandards) {
					list.Add(mode);
				}
				return (TVStandard[])list.ToArray(typeof(TVStandard));
			}
		}
		TVStandard IOutputSettings.TVStandard {
			get {
				// It must be supported before the current value is queried
				if (!this.GetWrapper().IsSupported(OutputSettingsId.TVStandard)) {
					throw new InvalidOperationException("TV Standard not supported");
				}
				// first, probe
				OutputSettingsId[] modes = new OutputSettingsId[] {OutputSettingsId.TVStandard};
				TVStandardQuery properties = new TVStandardQuery(this.output.PowerDeskCompatibleAdapter.SafeDisplay.Name, this.output.Index, modes);
				return (TVStandard)properties.TVStandard;
			}
			// Checks first that the standard is adjustable, then that the value is in
			// SupportedTVStandards, and each check queries again. Nothing here writes to the
			// device; only the snapshot and the dirty flag change.
			set {
				// It must be adjustable
				if (!this.GetWrapper().IsAdjustable(OutputSettingsId.TVStandard)) {
					throw new InvalidOperationException("TV Standard not adjustable");
				}
				// It must be in the list of supported stands
				if (Array.IndexOf(this.GetWrapper().SupportedTVStandards, value) == -1) {
					throw new ArgumentException("Not a supported TV Standard");
				}
				this.info.SetTVStandard((int)value);
				this.dirty = true;
			}
		}
		event OutputSettingsChangedHandler IOutputSettings.OutputSettingsChanged {
			add {
				// Handlers are registered under this name and the output; OnCompletion raises the
				// same notification.
				NotificationCenter.RegisterEvent("Notifications.OutputSettings.Change", this.output, value);
			}
			remove {
				NotificationCenter.UnregisterEvent("Notifications.OutputSettings.Change", this.output, value);
			}
		}
		// Implementation of IApplyCompletion.
		// Notifies registered clients once the output settings have been applied.
		IStateApplier IApplyCompletion.StateApplier {
			get {
				return null;
			}
		}
		IAttributesApplier[] IApplyCompletion.AttributesAppliers {
			get {
				return new IAttributesApplier[]{this};
			}
		}
		/// <summary>
		/// Notifies only when state or attributes were actually applied, passing the sender as the
		/// single argument.
		/// </summary>
		void IApplyCompletion.OnCompletion(object sender, bool stateApplied, bool attributesApplied) {
			if (stateApplied || attributesApplied) {
				NotificationCenter.Notify("Notifications.OutputSettings.Change", this.output, new object[] {sender});
			}
		}
		bool IApplyTasks.IsDirty {
			get {
				return this.dirty;
			}
		}
		/// <summary>
		/// Clearing dirty and taking a new snapshot discards any TV standard that was set but not
		/// applied.
		/// </summary>
		void IApplyTasks.Reset() {
			this.dirty = false;
			this.info = new OutputSettingsSnapshot(this.output.PowerDeskCompatibleAdapter.SafeDisplay.Name, this.output.Index);
		}
		private IOutputSettings GetWrapper() {
			return this;
		}
					
		private IOutput output;
		private OutputSettingsSnapshot info;
		private bool dirty = false;
	}
}
