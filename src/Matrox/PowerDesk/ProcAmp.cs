/*
 * Represents one processing-amplifier control on an adapter, identified by a category and a type
 * fixed at construction. Every property builds a new GetProcAmp or SetProcAmp command against the
 * adapter's SafeDisplay name, always with index 0, so no value is cached. Setting Current calls
 * Apply at once instead of staging the value.
 */
using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	public class ProcAmp
	{
		#region private members
		private ProcAmpCategory category;
		private ProcAmpType procAmpType;
		private AttachedAdapter adapter = null;
		#endregion

		public ProcAmp(AttachedAdapter adapter, ProcAmpCategory category ,ProcAmpType type)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter");
			this.category = category;
			this.procAmpType = type;
			this.adapter = adapter;
		}
		#region public properties
		public ProcAmpType Type
		{
			get
			{
				return procAmpType;
			}
		}
		public ProcAmpCategory Category
		{
			get
			{
				return this.category;
			}
		}
		public bool Supported
		{
			get
			{
				// Each read of Supported, Current, Default, Minimum, Maximum or Increment is a
				// separate driver query. Reading the range and then the current value therefore
				// takes several round trips.
				GetProcAmp cmd = new GetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)this.category, (int)procAmpType);
				return cmd.Supported;
			}
		}
		public int Current
		{
			get
			{
				GetProcAmp cmd = new GetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)this.category, (int)procAmpType);
				return cmd.ProcAmp.Current;
			}
			set
			{
				SetProcAmp cmd = new SetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)category, (int)this.procAmpType);
				// The value is passed unchanged; Minimum, Maximum and Increment are not consulted
				// here.
				cmd.ProcAmp = value;
				cmd.Apply();
			}
		}
		public int Default
		{
			get
			{
				GetProcAmp cmd = new GetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)this.category, (int)this.procAmpType);
				return cmd.ProcAmp.Default;
			}
		}
		public int Minimum
		{
			get
			{
				GetProcAmp cmd = new GetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)this.category, (int)this.procAmpType);
				return cmd.ProcAmp.Minimum;
			}
		}
		public int Maximum
		{
			get
			{
				GetProcAmp cmd = new GetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)this.category, (int)this.procAmpType);
				return cmd.ProcAmp.Maximum;
			}
		}
		public int Increment
		{
			get
			{
				GetProcAmp cmd = new GetProcAmp(this.adapter.SafeDisplay.Name, 0, (int)this.category, (int)this.procAmpType);
				return cmd.ProcAmp.Increment;
			}
		}
		#endregion
	}
}
