using System;
using System.Collections;
using System.Drawing;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IMatroxDisplay objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class provides a set of static methods and properties so that client applications
	/// can obtain references to IMatroxDisplay objects.  It employs the factory design
	/// pattern in exporting these references.
	/// </para>
	/// </remarks>
	public sealed class MatroxDisplay
	{
		#region Private static data

		private static ArrayList sDisplayList;

		#endregion

		#region Private constructor

		private MatroxDisplay()
		{
		}

		#endregion

		#region Statics

		// One-time construct the set of all interfaces here, caching them for all subsequent obtainers of interfaces.
		static MatroxDisplay()
		{
			sDisplayList = new ArrayList();
			foreach(IDisplay display in Display.All)
			{
				if (MatroxDisplay.IsMatrox(display))
				{
					// FromDisplay is called from inside the static constructor; this works only
					// because IMatroxDisplayImpl's constructor does not read sDisplayList.
					sDisplayList.Add(MatroxDisplay.FromDisplay(display));
				}
			}
		}

		#endregion

		#region Factory

		/// <summary>
		/// Access the set of all known displays.
		/// </summary>
		/// <remarks>
		/// <para>
		/// All valid instances of class that implements IMatroxDisplay can be obtained via this property.
		/// </para>
		/// <para>
		/// Note that index ordering is not guaranteed to be consistent between calls.
		/// </para>
		/// </remarks>
		public static IMatroxDisplay[] All
		{
			get
			{
				// A new array is returned on every call, so callers cannot alter the cached list
				// through it.
				return (IMatroxDisplay[])sDisplayList.ToArray(typeof(IMatroxDisplay));
			}
		}

		/// <summary>
		/// Indicates whether the passed display is a Matrox display or not.
		/// </summary>
		/// <param name="display">
		/// Display to identify.
		/// </param>
		/// <returns>
		/// True if the passed display is a Matrox display; otherwise false.
		/// </returns>
		public static bool IsMatrox(IDisplay display)
		{
			if (display == null)
			{
				throw new ArgumentNullException("display");
			}
			// A display counts as Matrox solely by its adapter; the display itself is not
			// inspected.
			return MatroxAdapter.IsMatrox(display.Adapter);
		}

	/// <summary>
		/// Obtain an IMatroxDisplay interface to the passed display.
		/// </summary>
		/// <param name="display">
		/// Display to obtain an IMatroxDisplay interface for.
		/// </param>
		/// <returns>
		/// Serialized IMatroxDisplay described by the object passed in.
		/// </returns>
		public static IMatroxDisplay FromDisplay(IDisplay display)
		{
			return new IMatroxDisplayImpl(display);
		}

		/// <summary>
		/// Obtain an IMatroxDisplay as described by the serialized data passed in.
		/// </summary>
		/// <param name="data">
		/// Serialized IMatroxDisplay to be returned as an IMatroxDisplay interface.
		/// </param>
		/// <returns>
		/// An IMatroxDisplay describing the object serialized to the data parameter.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If a null object is passed in, throw a System.ArgumentNullException.
		/// </exception>
		/// <exception cref="ApplicationException">
		/// If a non-null data object is passed in but fails to deserialize into an IMatroxDisplay interface,
		/// throw a System.ApplicationException.
		/// </exception>
		/// <remarks>
		/// This method takes serialized IMatroxDisplay data and marshals it into an IMatroxDisplay
		/// interface.  The data parameter is not guaranteed to match the structure of the parameter type of
		/// the same signature in IMatroxDisplayFactory.  Further, the data parameter type need not
		/// derive from Utility::ISerializedData.
		/// </remarks>
		public static IMatroxDisplay FromSerializedObject(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// Only the exact private implementation type is accepted; any other IMatroxDisplay,
			// including an IMatroxAttachedDisplay wrapper, throws.
			if (data.GetType().Equals(typeof(IMatroxDisplayImpl)))
			{
				return (IMatroxDisplay)data;
			}
			throw new ApplicationException("Unknown serialized type");
		}
		#endregion

		#region Utility

		internal static bool IsValid(IMatroxDisplay display)
		{
			// Display.IsValid runs first so that the Matrox test is applied only to a display
			// already known to be valid.
			return Display.IsValid(display) && MatroxDisplay.IsMatrox(display);
		}

		internal static void Validate(IMatroxDisplay display)
		{
			if (!MatroxDisplay.IsValid(display))
			{
				throw new ApplicationException("Invalid display: " + display);
			}
		}

		#endregion

		#region IMatroxDisplayImpl

		/// <summary>
		/// Concrete implementation of IMatroxDisplay.  This class is sharable between .Net remoting-peered applications.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This class acts as the shared bridge on the .Net remoting bus between the possibly-remote instances of
		/// IMatroxDisplay and its respective servers and clients.  .Net remoting will serialize across all of this class'
		/// private non-static members().
		/// </para>
		/// <para>
		/// Creation of instantiations of this class outside of IMatroxDisplayFactory is
		/// not permissable since it would be possible for a non-valid display to be described by such an instance.
		/// </para>
		/// </remarks>
		[Serializable]
		private class IMatroxDisplayImpl : IMatroxDisplay
		{
			#region Construction

			public IMatroxDisplayImpl(IDisplay display)
			{
				if (display == null)
				{
					throw new ArgumentNullException("display");
				}
				mDisplay = display;
				// The result is discarded, so construction never fails for a valid non-null
				// display that is not Matrox.
				MatroxDisplay.IsValid(this);
			}

			#endregion

			#region IDisplay implementation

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
			bool IDisplay.Valid { get { return MatroxDisplay.IsValid(this); } }

			#endregion

			#region IMatroxDisplay implementation

			IMatroxAdapter IMatroxDisplay.MatroxAdapter
			{
				get
				{
					// Unlike the attached variant, this getter throws ApplicationException when
					// the display is no longer valid.
					MatroxDisplay.Validate(this);
					return MatroxAdapter.FromAdapter(mDisplay.Adapter);
				}
			}

			#endregion

			#region Conversion utilities

			private IMatroxDisplay ThisIMatroxDisplay { get { return this; } }

			#endregion

			#region Overrides

			public override string ToString() { return mDisplay + " (Matrox)"; }
			/// <summary>
			/// Equality and hashing delegate to the wrapped display, so two wrappers of the same
			/// display compare equal and hash alike.
			/// </summary>
			public override bool Equals(object src) { return mDisplay.Equals(src); }
			public override int GetHashCode() { return mDisplay.GetHashCode(); }

			#endregion
		
			#region Private serialized items

			private IDisplay				mDisplay;

			#endregion
		}
		#endregion
	}
}
