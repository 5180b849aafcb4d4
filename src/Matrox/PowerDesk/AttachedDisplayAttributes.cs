/*
 * Reads and stages display settings (cursor options, bitmap caching, polygon fill, portrait) for
 * one attached display. Each getter queries the driver afresh through a GetDisplayAttributes
 * command built from the display's name. Each setter only writes into a single
 * SetDisplayAttributes object held for the instance's lifetime, and marks the instance dirty. The
 * staged values go out only through the IAttributesApplier members: Test and Apply call the
 * command's own Test and Apply, then turn its completion data into CompletionTask objects for this
 * display. Static helpers ask the driver which attribute IDs a display supports or lets callers
 * change.
 */
using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	public class AttachedDisplayAttributes : IAttributesApplier
	{
		#region private members
		/// <summary>
		/// Never null: the constructor rejects a null display, and nothing else assigns this field.
		/// </summary>
		private AttachedDisplay display;
		private ICompletionTasksHandler completionTasksHandler;
		/// <summary>
		/// Built once in the constructor and shared by every setter, so values set one after
		/// another sit on the same command object until Test or Apply is called.
		/// </summary>
		private SetDisplayAttributes setDisplayAttributes;
		/// <summary>
		/// Set by any property setter and cleared only by Apply; Reset does not touch it.
		/// </summary>
		private bool dirty = false;
		#endregion
        #region Static members
        /// <summary>
        /// Returns true at the first PowerDesk-compatible display that supports the ID, and false
        /// when none do or the list is empty. Each display visited costs a separate driver query.
        /// </summary>
        public static bool IsSupported(AttachedDisplayAttributeID id)
		{
			bool isSupported = false;
            foreach( AttachedDisplay display in AttachedDisplay.AllPowerDeskCompatibleAttachedDisplays ) 
			{
				isSupported = IsSupported(display, id);
				if (isSupported)
					break;
			}

			return isSupported;
		}

        /// <summary>
        /// Compares each reported ID with the enum's integer value in a linear scan, so an empty
        /// list from the driver yields false.
        /// </summary>
        public static bool IsSupported(AttachedDisplay display, AttachedDisplayAttributeID id)
        {
            if (display == null)
                throw new ArgumentNullException("display");

			bool isSupported = false;
			FindSupportedDisplayAttributes cmd = new FindSupportedDisplayAttributes(display.Name);
			Array supportedIDs = cmd.SupportedAttributes;

			foreach (int supportedID in supportedIDs)
			{
				isSupported = (supportedID == (int) id);
				if (isSupported)
					break;
			}

			return isSupported;
        }

        /// <summary>
        /// Same search as IsSupported, but over the adjustable list, so it stops at the first
        /// display that allows the ID to be changed.
        /// </summary>
        public static bool IsAdjustable(AttachedDisplayAttributeID id)
		{
			bool isAdjustable = false;
			foreach( AttachedDisplay display in AttachedDisplay.AllPowerDeskCompatibleAttachedDisplays ) 
			{
				isAdjustable = IsAdjustable(display, id);
				if (isAdjustable)
					break;
			}
			return isAdjustable;
		}

		public static bool IsAdjustable(AttachedDisplay display, AttachedDisplayAttributeID id)
		{
			if (display == null)
				throw new ArgumentNullException("display");

			bool isAdjustable = false;
			FindAdjustableDisplayAttributes cmd = new FindAdjustableDisplayAttributes(display.Name);
			Array adjustableIDs = cmd.AdjustableAttributes;

			foreach (int adjustableID in adjustableIDs)
			{
				isAdjustable = (adjustableID == (int) id);
				if (isAdjustable)
					break;
			}
			return isAdjustable;
		}

		/// <summary>
		/// Factory for the protected constructor, so a null display throws ArgumentNullException
		/// here too.
		/// </summary>
		public static AttachedDisplayAttributes FromAttachedDisplay(AttachedDisplay display)
		{
			return new AttachedDisplayAttributes(display);
		}
		#endregion
		/// <summary>
		/// Create a AttachedDisplayAttributes
		/// </summary>
		protected AttachedDisplayAttributes(AttachedDisplay display)
		{
            if (display == null)
                throw new ArgumentNullException("display");

			this.display = display;
			// Default handler, which the CompletionTasksHandler property can replace but never set
			// to null.
			this.completionTasksHandler = new CompletionTasksHandler();
			this.setDisplayAttributes = new SetDisplayAttributes(display.Name);
		}
		#region public properties
		/// <summary>
		/// Get the attributes applier's display.
		/// </summary>
		public AttachedDisplay Display
		{
			get
			{
				return display;
			}
		}
		/// <summary>
		/// Gets the display attribute ID supported by the attributes applier.
		/// </summary>
		public AttachedDisplayAttributeID[] Supported
		{
			get
			{
				// Queries the driver on every read. The cast succeeds only if the command's array
				// really is an AttachedDisplayAttributeID[]; any other array type throws
				// InvalidCastException.
				FindSupportedDisplayAttributes cmd = new FindSupportedDisplayAttributes(display.Name);
				return (AttachedDisplayAttributeID[]) cmd.SupportedAttributes;
			}
		}
		
		/// <summary>
		/// Gets the display attribute IDs value adjustable by the attributes applier.
		/// </summary>
		public AttachedDisplayAttributeID[] Adjustable
		{
			get
			{
				FindAdjustableDisplayAttributes cmd = new FindAdjustableDisplayAttributes(display.Name);
				return (AttachedDisplayAttributeID[]) cmd.AdjustableAttributes;
			}
		}
		/// <summary>
		/// Gets or sets the flag for large cursors.
		/// </summary>
		public bool LargeCursor
		{
			get
			{
				// Asks the driver for just this one attribute and returns its current value. It
				// does not read the staged value, so after a set and before Apply the getter still
				// returns the old setting.
				AttachedDisplayAttributeID[] IDs = {AttachedDisplayAttributeID.LargeCursors};
				GetDisplayAttributes cmd = new GetDisplayAttributes(display.Name, IDs);
				return cmd.LargeCursors;
			}
			set
			{
				// Only staged on the shared command; nothing reaches the driver until Apply.
				setDisplayAttributes.LargeCursors = value;
				this.dirty = true;
			}
		}
		
		/// <summary>
		/// Gets or sets the color cursor support.
		/// </summary>
		public bool ColorCursor
		{
			get
			{
				AttachedDisplayAttributeID[] IDs = {AttachedDisplayAttributeID.ColorCursors};
				GetDisplayAttributes cmd = new GetDisplayAttributes(display.Name, IDs);
				return cmd.ColorCursors;
			}
			set
			{
				setDisplayAttributes.ColorCursors = value;
				this.dirty = true;
			}
		}
		
		/// <summary>
		/// Gets or sets the alpha cursor support (transparency)
		/// </summary>
		public bool AlphaCursor
		{
			get
			{
				AttachedDisplayAttributeID[] IDs = {AttachedDisplayAttributeID.AlphaCursors};
				GetDisplayAttributes cmd = new GetDisplayAttributes(display.Name, IDs);
				return cmd.AlphaCursors;
			}
			set
			{
				setDisplayAttributes.AlphaCursors = value;
				this.dirty = true;
			}
		}
		/// <summary>
		/// Gets or sets the flag for using the device bitmap caching.
		/// </summary>
		public bool DeviceBitmapCaching
		{
			get
			{
				AttachedDisplayAttributeID[] IDs = {AttachedDisplayAttributeID.DeviceBitmapCaching};
				GetDisplayAttributes cmd = new GetDisplayAttributes(display.Name, IDs);
				return cmd.DeviceBitmapCaching;
			}
			set
			{
				setDisplayAttributes.DeviceBitmapCaching = value;
				this.dirty = true;
			}
		}
		/// <summary>
		/// Gets or sets the flag for alternating the filling complex polygon.
		/// </summary>
		public bool AlternateFillPolygons
		{
			get
			{
				AttachedDisplayAttributeID[] IDs = {AttachedDisplayAttributeID.AlternateFillPolygons};
				GetDisplayAttributes cmd = new GetDisplayAttributes(display.Name, IDs);
				return cmd.AlternateFillPolygons;
			}
			set
			{
				setDisplayAttributes.AlternateFillPolygons = value;
				this.dirty = true;
			}
		}
		/// <summary>
		/// Gets or sets the flag for using the display in portrait mode.
		/// </summary>
		public bool Portrait
		{
			get
			{
				AttachedDisplayAttributeID[] IDs = {AttachedDisplayAttributeID.Portrait};
				GetDisplayAttributes cmd = new GetDisplayAttributes(display.Name, IDs);
				return cmd.Portrait;
			}
			set
			{
				setDisplayAttributes.Portrait = value;
				this.dirty = true;
			}
		}
		/// <summary>
		/// Gets or sets the completion task handler. Default is an instance of CompletionTasksHandler class.
		/// </summary>
		public ICompletionTasksHandler CompletionTasksHandler
		{
			get
			{
				return completionTasksHandler;
			}
			set
			{
				// Rejecting null keeps the handler usable by anyone who reads this property.
				if (value == null)
					throw new ArgumentNullException();
				completionTasksHandler = value;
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

		/// <summary>
		/// Leaves the dirty flag unchanged, so Test can be called before Apply without losing the
		/// pending state.
		/// </summary>
		bool IAttributesApplier.Test(out CompletionTask[] tasks)
		{								
			bool success = false;
			
			success = setDisplayAttributes.Test();
			// Completion tasks are read after Test runs, so they reflect that call.
			tasks = CompletionTask.FromTaskData(display, (gcDrvCompletionTask[]) setDisplayAttributes.CompletionTasks);
			
			return success;
		}

		bool IAttributesApplier.Reset()
		{			
			return setDisplayAttributes.Reset();
		}
		
		bool IAttributesApplier.Apply(out CompletionTask[] tasks)
		{
			bool success = false;
			success = setDisplayAttributes.Apply();
			tasks = CompletionTask.FromTaskData(display, (gcDrvCompletionTask[]) setDisplayAttributes.CompletionTasks);
			// The flag is cleared whether or not Apply reported success.
			dirty = false;
			return success;
		}

		#endregion
	}
}
