using System;
using System.Collections;
using System.Drawing;
using Matrox.PowerDesk;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IMatroxAttachedDisplay objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class provides a set of static methods and properties so that client applications
	/// can obtain references to IMatroxAttachedDisplay objects.  It employs the factory design
	/// pattern in exporting these references.
	/// </para>
	/// </remarks>
	public sealed class MatroxAttachedDisplay
	{
		#region Private constructor

		private MatroxAttachedDisplay()
		{
		}

		#endregion

		#region Factories

		/// <summary>
		/// Access the set of all known displays.
		/// </summary>
		/// <remarks>
		/// <para>
		/// All valid instances of class that implements IMatroxAttachedDisplay can be obtained via this property.
		/// </para>
		/// <para>
		/// Note that index ordering is not guaranteed to be consistent between calls.
		/// </para>
		/// </remarks>
		public static IMatroxAttachedDisplay[] All
		{
			get
			{
				ArrayList attachedList = new ArrayList();
				// Each read re-enumerates AttachedDisplay.All, unlike MatroxDisplay.All, so
				// displays attached or detached since the last call are reflected here.
				foreach(IAttachedDisplay display in AttachedDisplay.All)
				{
					// IsMatrox throws on a null display, so a null entry in AttachedDisplay.All
					// would abort the whole enumeration.
					if (MatroxDisplay.IsMatrox(display))
					{
						attachedList.Add(MatroxAttachedDisplay.FromDisplay(display));
					}
				}
				// The cast array is built fresh on each read, so callers may modify it without
				// affecting later results; an empty array is returned when no Matrox display is
				// attached.
				return (IMatroxAttachedDisplay[])attachedList.ToArray(typeof(IMatroxAttachedDisplay));
			}
		}

		/// <summary>
		/// Obtain an IMatroxAttachedDisplay interface to the passed display.
		/// </summary>
		/// <param name="display">
		/// Display to obtain an IMatroxAttachedDisplay interface for.
		/// </param>
		/// <returns>
		/// Serialized IMatroxAttachedDisplay described by the object passed in.
		/// </returns>
		public static IMatroxAttachedDisplay FromDisplay(IDisplay display)
		{
			return new IMatroxAttachedDisplayImpl(display);
		}

		/// <summary>
		/// Obtain an IMatroxAttachedDisplay as described by the serialized data passed in.
		/// </summary>
		/// <param name="data">
		/// Serialized IMatroxAttachedDisplay to be returned as an IMatroxAttachedDisplay interface.
		/// </param>
		/// <returns>
		/// An IMatroxAttachedDisplay describing the object serialized to the data parameter.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If a null object is passed in, throw a System.ArgumentNullException.
		/// </exception>
		/// <exception cref="ApplicationException">
		/// If a non-null data object is passed in but fails to deserialize into an IMatroxAttachedDisplay interface,
		/// throw a System.ApplicationException.
		/// </exception>
		/// <remarks>
		/// This method takes serialized IMatroxAttachedDisplay data and marshals it into an IMatroxAttachedDisplay
		/// interface.  The data parameter is not guaranteed to match the structure of the parameter type of
		/// the same signature in IMatroxAttachedDisplayFactory.  Further, the data parameter type need not
		/// derive from Utility::ISerializedData.
		/// </remarks>
		public static IMatroxAttachedDisplay FromSerializedObject(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// Only the exact private implementation type is accepted; a subclass or another
			// IMatroxAttachedDisplay implementation falls through to the exception.
			if (data.GetType().Equals(typeof(IMatroxAttachedDisplayImpl)))
			{
				return (IMatroxAttachedDisplay)data;
			}
			throw new ApplicationException("Unknown serialized type");
		}
		#endregion

		#region Utility

		internal static bool IsValid(IMatroxAttachedDisplay display)
		{
			// Short-circuit order matters: AttachedToDesktop is read only after the Matrox checks
			// pass, so a non-Matrox display is rejected before its attachment state is queried.
			return MatroxDisplay.IsValid(display) && display.AttachedToDesktop;
		}

		internal static void Validate(IMatroxAttachedDisplay display)
		{
			if (!MatroxAttachedDisplay.IsValid(display))
			{
				throw new ApplicationException("Invalid display: " + display);
			}
		}

		#endregion
		
		#region IMatroxAttachedDisplayImpl

		/// <summary>
		/// Concrete implementation of IMatroxAttachedDisplay.  This class is sharable between .Net remoting-peered applications.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This class acts as the shared bridge on the .Net remoting bus between the possibly-remote instances of
		/// IMatroxAttachedDisplay and its respective servers and clients.  .Net remoting will serialize across all of this class'
		/// private non-static members().
		/// </para>
		/// <para>
		/// Creation of instantiations of this class outside of IMatroxAttachedDisplayFactory is
		/// not permissable since it would be possible for a non-valid display to be described by such an instance.
		/// </para>
		/// </remarks>
		[Serializable]
		private class IMatroxAttachedDisplayImpl : IMatroxAttachedDisplay
		{
			#region Construction

			public IMatroxAttachedDisplayImpl(IDisplay display)
			{
				if (display == null)
				{
					throw new ArgumentNullException("display");
				}
				mDisplay = display;
				// The result is discarded, so construction succeeds even for an invalid or
				// detached display; invalidity surfaces later through Valid or the members that
				// validate.
				MatroxAttachedDisplay.IsValid(this);
			}

			#endregion

			#region Display implementation

			string IDisplay.Name { get { return mDisplay.Name; } }
			string IDisplay.DeviceKey { get { return mDisplay.DeviceKey; } }
			IAdapter IDisplay.Adapter { get { return mDisplay.Adapter; } }
			int IDisplay.AdapterDisplayIndex { get { return mDisplay.AdapterDisplayIndex; } }
			int IDisplay.DesktopIndex { get { return mDisplay.DesktopIndex; } }
			bool IDisplay.AttachedToDesktop { get { return mDisplay.AttachedToDesktop; } set { mDisplay.AttachedToDesktop = value; } }
			bool IDisplay.AttachToDesktop(ModeChange mode) { return mDisplay.AttachToDesktop(mode); }
			bool IDisplay.AttachToDesktop(ModeChange mode,Point point) { return mDisplay.AttachToDesktop(mode,point); }
			Mode[] IDisplay.AvailableModes { get { return mDisplay.AvailableModes; } }
			Mode[] IDisplay.AvailableRawModes { get { return mDisplay.AvailableRawModes; } }
			/// <summary>
			/// Valid is recomputed on every read, so a display detached after construction reports
			/// false here.
			/// </summary>
			bool IDisplay.Valid { get { return MatroxAttachedDisplay.IsValid(this); } }

			#endregion

			#region IAttachedDisplay implementation

			/// <summary>
			/// Attached-display members go through a lazily created wrapper rather than mDisplay,
			/// since IDisplay does not expose these members.
			/// </summary>
			IAttachedMonitor IAttachedDisplay.AttachedMonitor { get { return InternalAttachedDisplay.AttachedMonitor; } }
			IAttachedAdapter IAttachedDisplay.AttachedAdapter { get { return InternalAttachedDisplay.AttachedAdapter; } }
			bool IAttachedDisplay.Primary { get { return InternalAttachedDisplay.Primary; } set { InternalAttachedDisplay.Primary = value; } }
			Rectangle IAttachedDisplay.Area { get { return InternalAttachedDisplay.Area; } }
			Rectangle IAttachedDisplay.WorkArea { get { return InternalAttachedDisplay.WorkArea; } }
			Mode IAttachedDisplay.Mode { get { return InternalAttachedDisplay.Mode; } }
			bool IAttachedDisplay.TestMode(ModeChange mode) { return InternalAttachedDisplay.TestMode(mode); }
			bool IAttachedDisplay.ChangeMode(ModeChange mode) { return InternalAttachedDisplay.ChangeMode(mode); }
			bool IAttachedDisplay.ForceChangeMode(ModeChange mode) { return InternalAttachedDisplay.ForceChangeMode(mode); }

			#endregion

			#region IMatroxDisplay implementation

			IMatroxAdapter IMatroxDisplay.MatroxAdapter { get { return InternalMatroxDisplay.MatroxAdapter; } }
			IMatroxAttachedAdapter IMatroxAttachedDisplay.MatroxAttachedAdapter
			{
				get
				{
					// The result is discarded, so this getter returns an adapter wrapper even when
					// the display is no longer valid or attached.
					MatroxAttachedDisplay.IsValid(this);
					return MatroxAttachedAdapter.FromAdapter(mDisplay.Adapter);
				}
			}

			#endregion

			#region Conversion utilities

			private IMatroxAttachedDisplay ThisIMatroxAttachedDisplay { get { return this; } }

			private IAttachedDisplay InternalAttachedDisplay
			{
				get
				{
					// The cache is not serialized, so after remoting it is null on the receiving
					// side and is rebuilt on first use there.
					if (mAttachedDisplay == null)
					{
						mAttachedDisplay = AttachedDisplay.FromDisplay(mDisplay);
					}
					return mAttachedDisplay;
				}
			}

			private IMatroxDisplay InternalMatroxDisplay
			{
				get
				{
					if (mMatroxDisplay == null)
					{
						mMatroxDisplay = MatroxDisplay.FromDisplay(mDisplay);
					}
					return mMatroxDisplay;
				}
			}

			#endregion

			#region Overrides

			public override string ToString() { return mDisplay + " (Matrox & Attached)"; }
			/// <summary>
			/// Equality and hashing delegate to the wrapped display, so two wrappers of the same
			/// display compare equal and hash alike.
			/// </summary>
			public override bool Equals(object src) { return mDisplay.Equals(src); }
			public override int GetHashCode() { return mDisplay.GetHashCode(); }

			#endregion
		
			#region Private serialized items

			/// <summary>
			/// This is the only serialized state; the cached wrappers below are recreated on demand
			/// after deserialization.
			/// </summary>
			private IDisplay				mDisplay;

			#endregion

			#region Private non-serialized items

			/// <summary>
			/// Marked non-serialized so that remoting sends only mDisplay and the wrappers are
			/// rebuilt against the receiving process.
			/// </summary>
			[NonSerialized()]
			private IAttachedDisplay		mAttachedDisplay;
			[NonSerialized()]
			private IMatroxDisplay			mMatroxDisplay;

			#endregion
		}
		#endregion
	}
}
