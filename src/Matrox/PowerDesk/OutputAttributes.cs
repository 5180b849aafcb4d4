/*
 * Reads and stages the attributes of one output on an adapter; the TV standard is the only
 * attribute with its own property. Every driver command is addressed by the adapter's SafeDisplay
 * name together with the output's index. The TVStandard setter checks the value against fresh
 * supported, adjustable and TV-standard queries, then writes it only into the held
 * SetOutputAttributes command and marks the instance dirty. Test and Apply through
 * IAttributesApplier forward to that command and wrap its completion data for the adapter's
 * SafeDisplay.
 */
using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	public class OutputAttributes : IAttributesApplier
	{
		#region private members
		private Output output;
		/// <summary>
		/// Built once per instance, so the staged TV standard persists until Apply.
		/// </summary>
		private SetOutputAttributes setOutputAttributes;
		private bool dirty = false;
		#endregion
		public OutputAttributes(Output output)
		{
			if (output == null)
				throw new ArgumentNullException("output");
			this.output = output;
			// Only output itself is checked for null; its AttachedAdapter and SafeDisplay are
			// dereferenced here without checks.
			setOutputAttributes = new SetOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index);
		}
		#region OutputAttributes public properties
		/// <summary>
		/// Get the attributes applier's output.
		/// </summary>
		public Output Output
		{
			get
			{
				return output;
			}
		}
		/// <summary>
		/// Gets the output attribute ID supported by the attributes applier.
		/// </summary>
		public OutputAttributeID[] Supported
		{
			get
			{
				FindSupportedOutputAttributes cmd = new FindSupportedOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index);
				return (OutputAttributeID[]) cmd.SupportedAttributes;
			}
		}
		/// <summary>
		/// Is the attribute supported?
		/// </summary>
		public bool IsSupported(OutputAttributeID id)
		{			
			// Each call runs a new driver query and a linear scan, so an empty list gives false.
			FindSupportedOutputAttributes cmd = new FindSupportedOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index);
			OutputAttributeID[] IDs = (OutputAttributeID[])cmd.SupportedAttributes;
			bool isSupported = false;
			foreach (OutputAttributeID ID in IDs)
			{
				isSupported = (ID == id);
				if (isSupported)
					break;
			}
			
			return isSupported;
		}
		/// <summary>
		/// Gets the output attribute IDs value adjustable by the attributes applier.
		/// </summary>
		public OutputAttributeID[] Adjustables
		{
			get
			{
				FindAdjustableOutputAttributes cmd = new FindAdjustableOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index);
				return (OutputAttributeID[]) cmd.AdjustableAttributes;
			}
		}

		/// <summary>
		/// Is the attribute adjustable ?
		/// </summary>
		public bool IsAdjustable(OutputAttributeID id)
		{
			FindAdjustableOutputAttributes cmd = new FindAdjustableOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index);
			OutputAttributeID[] IDs = (OutputAttributeID[]) cmd.AdjustableAttributes;
			bool isAdjustable = false;
			foreach (OutputAttributeID ID in IDs)
			{
				isAdjustable = (ID == id);
				if (isAdjustable)
					break;
			}
			
			return isAdjustable;
		}
		/// <summary>
		/// Gets the TVStandards supported by the attributes applier.
		/// </summary>
		public TVStandard[] SupportedTVStandards
		{
			get
			{
				// Returns an empty array when the TVStandard attribute is unsupported, whereas the
				// TVStandard property throws in that case.
				if (!IsSupported(OutputAttributeID.TVStandard))
					return new TVStandard[]{};
				OutputAttributeID[] attribIDs = {OutputAttributeID.SupportedTVStandards};
				GetOutputAttributes cmd = new GetOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index, attribIDs);
				return (TVStandard[])cmd.SupportedTVStandards;
			}
		}

		/// <summary>
		/// Checks if the applier supports a given TVStandards.
		/// </summary>
		public bool IsTVStandardSupported(TVStandard standard)
		{
			// Queries the supported standards without first checking IsSupported. Inside the
			// TVStandard setter that check has already passed.
			OutputAttributeID[] attribIDs = {OutputAttributeID.SupportedTVStandards};
			GetOutputAttributes cmd = new GetOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index, attribIDs);
			TVStandard[] IDs = (TVStandard[]) cmd.SupportedTVStandards;

			bool isSupported = false;
			foreach (TVStandard aux in IDs)
			{
				isSupported = (aux == standard);
				if (isSupported)
					break;
			}
			return isSupported;
		}

		/// <summary>
		/// Gets or sets the TVStandard.
		/// </summary>
		public TVStandard TVStandard
		{
			get
			{
				// Reads fail with InvalidOperationException rather than returning a default
				// standard.
				if (!IsSupported(OutputAttributeID.TVStandard))
					throw new InvalidOperationException("TVStandard attribute not supported");
				
				OutputAttributeID[] IDs = {OutputAttributeID.TVStandard};
				GetOutputAttributes cmd = new GetOutputAttributes(output.AttachedAdapter.SafeDisplay.Name, output.Index, IDs);
				return (TVStandard) cmd.TVStandard;
			}
			set
			{
				// The checks run in order, each as its own driver query. A value is rejected with
				// ArgumentException only after the attribute has proved both supported and
				// adjustable.
				if (!IsSupported(OutputAttributeID.TVStandard))
					throw new InvalidOperationException("TVStandard attribute not supported");
				if (!IsAdjustable(OutputAttributeID.TVStandard))
					throw new InvalidOperationException("TVStandard attribute not adjustable");
				if (!IsTVStandardSupported(value))
					throw new ArgumentException("TVStandard not supported: " + value);

				// Staged as an int on the command. The getter reads the driver, so it keeps
				// returning the old standard until Apply.
				setOutputAttributes.TVStandard = (int)value;
				dirty = true;
			}
		}
		#endregion

		#region IAttributesApplier Members

		bool IAttributesApplier.Dirty
		{
			get
			{
				return dirty;
			}
		}

		bool IAttributesApplier.Test(out CompletionTask[] tasks)
		{								
			bool success = false;
			
			success = setOutputAttributes.Test();
			// Completion tasks are reported against the adapter's SafeDisplay, not against the
			// output itself.
			tasks = CompletionTask.FromTaskData(output.AttachedAdapter.SafeDisplay, (gcDrvCompletionTask[]) setOutputAttributes.CompletionTasks);
			
			return success;
		}

		bool IAttributesApplier.Reset()
		{			
			return setOutputAttributes.Reset();
		}
		
		bool IAttributesApplier.Apply(out CompletionTask[] tasks)
		{
			bool success = false;
			success = setOutputAttributes.Apply();
			tasks = CompletionTask.FromTaskData(output.AttachedAdapter.SafeDisplay, (gcDrvCompletionTask[]) setOutputAttributes.CompletionTasks);
			// Cleared even when Apply reports failure.
			dirty = false;
			return success;
		}

		#endregion
	}
}
