using System;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IOutput objects.
	/// </summary>
	public sealed class Output
	{
		#region Private constructor

		private Output()
		{
		}

		#endregion

		#region Factory

		/// <summary>
		/// Obtain an IOutput interface for the output at the passed or
		/// Matrox PowerDesk-compatible adapter at the index passed in.
		/// </summary>
		/// <param name="adapter">
		/// Adapter for which to obtain an IOutput interface.
		/// </param>
		/// <param name="index">
		/// Index of the output on the passed-in adapter for which to be given an
		/// IOutput interface.
		/// </param>
		/// <returns>
		/// An IOutput interface to the specified output on the passed-in adapter.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <param>adapter</param> is null.
		/// </exception>
		/// <exception cref="ApplicationException">
		/// Thrown if the adapter is not valid or the index does not describe one of its outputs.
		/// </exception>
		public static IOutput FromAdapter(
			IPowerDeskCompatibleAdapter	adapter
			,int						index
		)
		{
			return new IOutputImpl(adapter,index);
		}

		/// <summary>
		/// Obtain an IOutput instance as described by the serialized data passed in.
		/// </summary>
		/// <param name="data">
		/// Serialized IOutput to be returned as an IOutput interface.
		/// </param>
		/// <returns>
		/// An IOutput describing the object serialized to the data parameter.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If a null object is passed in, throw a System.ArgumentNullException.
		/// </exception>
		/// <exception cref="ApplicationException">
		/// If a non-null data object is passed in but fails to deserialize into an IOutput interface,
		/// throw a System.ApplicationException.
		/// </exception>
		/// <remarks>
		/// This method takes serialized IOutput data and marshals it into an IOutput interface.  The data
		/// parameter is not guaranteed to match the structure of the parameter type of the same signature
		/// in IOutput.  Further, the data parameter type need not derive from Utility.ISerializedData.
		/// </remarks>
		public static IOutput FromSerializedObject(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (data.GetType().Equals(typeof(IOutputImpl)))
			{
				return (IOutput)data;
			}
			throw new ApplicationException("Unknown serialized type");
		}

		#endregion

		#region IOutputImpl

		/// <summary>
		/// Concrete implementation of IOutput.  This class is sharable between .Net remoting-peered applications.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This class acts as the shared bridge on the .Net remoting bus between the possibly-remote instances of
		/// IOutput and its respective servers and clients.  .Net remoting will serialize across all of this class'
		/// private non-static members.
		/// </para>
		/// <para>
		/// Note that creation of instantiations of this class outside of OutputFactory is
		/// not permissable since it would be possible for a non-valid adapter to be described by such an instance.
		/// </para>
		/// </remarks>
		[Serializable]
		private class IOutputImpl : IOutput
		{
			#region Output information flags

			/// <summary>
			/// Capability values are single bits tested against OutputInfo.Capabilities, and
			/// properties are bits tested against OutputInfo.Properties; the two sets are read from
			/// separate fields, so equal values do not clash.
			/// </summary>
			private const int CapabilityOverlayPresent = 1;
			private const int CapabilityGammaRampPresent = 2;
			private const int CapabilityCapableForDesktop = 4;
			private const int CapabilityCapableForFeature = 8;

			private const int PropertyFeatureBusy = 2;
			private const int PropertyVideoRunning = 4;

			#endregion

			#region Construction

			/// <summary>
			/// Construct an IOutputImpl at a specified index on a Matrox PowerDesk-compatible adapter.
			/// </summary>
			/// <param name="adapter">
			/// Matrox PowerDesk-compatible adapter for which to create an IOutput instance.
			/// </param>
			/// <param name="index">
			/// Index of the output on the passed-in adapter for which to be given an IOutput instance.
			/// </param>
			public IOutputImpl(
				IPowerDeskCompatibleAdapter	adapter
				,int						index
			)
			{
				if (adapter == null)
				{
					throw new ArgumentNullException("adapter");
				}
				mAdapter = adapter;
				mIndex = index;
				// Unlike the display wrappers, construction throws immediately for an invalid
				// adapter or out-of-range index.
				Validate();
			}

			#endregion
			
			#region IOutput implementation

			/// <summary>
			/// The index must lie from 0 to the adapter's output count less one.
			/// </summary>
			bool IOutput.Valid { get { return mAdapter.Valid && mIndex >= 0 && mIndex < mAdapter.OutputCount; } }
			IPowerDeskCompatibleAdapter IOutput.PowerDeskCompatibleAdapter { get { Validate(); return mAdapter; } }
			IPowerDeskCompatibleMonitor IOutput.PowerDeskCompatibleMonitor { get { Validate(); return PowerDeskCompatibleMonitor.FromOutput(this); } }
			/// <summary>
			/// Each capability read issues a new driver query, so the results reflect the current
			/// state and nothing is cached between calls.
			/// </summary>
			bool IOutput.GammaRampPresent { get { Validate(); OutputInfo outputInfo = new OutputInfo(mAdapter.SafeDisplay.Name,mIndex); return (outputInfo.Capabilities & CapabilityGammaRampPresent) == CapabilityGammaRampPresent; } }
			bool IOutput.OverlayPresent { get { Validate(); OutputInfo outputInfo = new OutputInfo(mAdapter.SafeDisplay.Name,mIndex); return (outputInfo.Capabilities & CapabilityOverlayPresent) == CapabilityOverlayPresent; } }
			bool IOutput.VideoRunning { get { Validate(); OutputInfo outputInfo = new OutputInfo(mAdapter.SafeDisplay.Name,mIndex); return (outputInfo.Properties & PropertyVideoRunning) == PropertyVideoRunning; } }

			int IOutput.Index { get { Validate(); return mIndex; } }
			bool IOutput.AttachedToDesktop
			{
				get
				{
					Validate();
					// The output counts as attached when any display on the adapter enumerates
					// this output index; with no displays, the result is false.
					foreach(IPowerDeskCompatibleDisplay display in mAdapter.PowerDeskCompatibleDisplays)
					{
						EnumDisplayOutputs displayOutputs = new EnumDisplayOutputs(display.Name);
						// The enumerator advances through its EnumIndex setter, and the loop stops
						// once IndexValid turns false.
						while(displayOutputs.IndexValid)
						{
							if (displayOutputs.OutputIndex == mIndex)
							{
								return true;
							}
							++displayOutputs.EnumIndex;
						}
					}
					return false;
				}
			}
			bool IOutput.UsableForDesktop { get { Validate(); OutputInfo outputInfo = new OutputInfo(mAdapter.SafeDisplay.Name,mIndex); return (outputInfo.Capabilities & CapabilityCapableForDesktop) == CapabilityCapableForDesktop; } }
			bool IOutput.UsableForFeatures { get { Validate(); OutputInfo outputInfo = new OutputInfo(mAdapter.SafeDisplay.Name,mIndex); return (outputInfo.Capabilities & CapabilityCapableForFeature) == CapabilityCapableForFeature; } }
			bool IOutput.UsedForFeature { get { Validate(); OutputInfo outputInfo = new OutputInfo(mAdapter.SafeDisplay.Name,mIndex); return (outputInfo.Properties & PropertyFeatureBusy) == PropertyFeatureBusy; } }

			/// <summary>
			/// This is the one member here that does not validate first; the returned object
			/// validates on its own member accesses.
			/// </summary>
			IRamDacInfo IOutput.RamDac { get { return Output.RamDacInfo.FromOutput(this); } }

			#endregion

			#region Conversion utilities

			private IOutput ThisIOutput { get { return this; } }

			#endregion

			#region Overrides

			public override string ToString() { return mAdapter + ", " + mIndex; }
			private void Validate() { if (!(ThisIOutput.Valid)) throw new ApplicationException("Invalid output: " + this); }
			public override bool Equals(object src)
			{
				if (src == null || !(src is IOutput))
				{
					return false;
				}
				IOutput rhs = (IOutput)src;
				// Reading rhs.PowerDeskCompatibleAdapter and rhs.Index validates rhs, so comparing
				// against an invalid output throws instead of returning false.
				return mAdapter.Equals(rhs.PowerDeskCompatibleAdapter) && mIndex == rhs.Index;
			}

			public override int GetHashCode()
			{
				return mAdapter.GetHashCode()+mIndex.GetHashCode();
			}

			#endregion

			#region Private serializables

			private IPowerDeskCompatibleAdapter	mAdapter;
			private int							mIndex;

			#endregion
		}
		#endregion

		#region RamDacInfo

		/// <summary>
		/// Factory class for concrete instances of IRamDacInfo
		/// </summary>
		public sealed class RamDacInfo
		{
			#region Private constructor

			private RamDacInfo()
			{
			}

			#endregion

			#region Factory

			/// <summary>
			/// Obtain an IRamDacInfo instance that describes the output passed in.
			/// </summary>
			/// <param name="output">
			/// Output for which to obtain an IRamDacInfo interface.
			/// </param>
			/// <returns>
			/// An IRamDacInfo interface for the passed-in output.
			/// </returns>
			/// <exception cref="ArgumentNullException">
			/// Thrown if <param>output</param> is null.
			/// </exception>
			public static IRamDacInfo FromOutput(IOutput output)
			{
				return new IRamDacInfoImpl(output);
			}

			/// <summary>
			/// Obtain an IRamDacInfo instance as described by the serialized data passed in.
			/// </summary>
			/// <param name="data">
			/// Serialized IRamDacInfo to be returned as an IRamDacInfo interface.
			/// </param>
			/// <returns>
			/// An IRamDacInfo describing the object serialized to the data parameter.
			/// </returns>
			/// <exception cref="ArgumentNullException">
			/// If a null object is passed in, throw a System.ArgumentNullException.
			/// </exception>
			/// <exception cref="ApplicationException">
			/// If a non-null data object is passed in but fails to deserialize into an IRamDacInfo interface,
			/// throw a System.ApplicationException.
			/// </exception>
			/// <remarks>
			/// This method takes serialized IRamDacInfo data and marshals it into an IRamDacInfo interface.  The data
			/// parameter is not guaranteed to match the structure of the parameter type of the same signature
			/// in IRamDacInfo.  Further, the data parameter type need not derive from Utility::ISerializedData.
			/// </remarks>
			public static IRamDacInfo FromSerializedObject(object data)
			{
				if (data == null)
				{
					throw new ArgumentNullException("data");
				}
				if (data.GetType().Equals(typeof(IRamDacInfoImpl)))
				{
					return (IRamDacInfo)data;
				}
				throw new ApplicationException("Unknown serialized type");
			}

			#endregion

			#region IRamDacInfoImpl

			/// <summary>
			/// Concrete implementation of IRamDacInfo interface.  This class is sharable between .Net remoting-peered applications.
			/// </summary>
			/// <remarks>
			/// <para>
			/// This class acts as the shared bridge on the .Net remoting bus between the possibly-remote instances of
			/// IRamDacInfo and its respective servers and clients.  .Net remoting will serialize across all of this class'
			/// private non-static members.
			/// </para>
			/// <para>
			/// Note that creation of instantiations of this class outside of RamDacInfo.FromOutput() is
			/// not permissable since it would be possible for a non-valid adapter to be described by such an instance.
			/// </para>
			/// </remarks>
			[Serializable]
			private class IRamDacInfoImpl : IRamDacInfo
			{
				#region Construction

				public IRamDacInfoImpl(IOutput output)
				{
					if (output == null)
					{
						throw new ArgumentNullException("output");
					}
					mOutput = output;
				}

				#endregion

				#region IRamDacInfo implementation

				/// <summary>
				/// Validity depends entirely on the wrapped output; construction does not validate.
				/// </summary>
				bool IRamDacInfo.Valid { get { return mOutput.Valid; } }
				IOutput IRamDacInfo.Output { get { Validate(); return mOutput; } }
				int IRamDacInfo.MaxAnalogFrequency
				{
					get
					{
						Validate();
						// Each read queries the driver again; the analog and digital speeds come
						// from separate queries.
						Escapes.RamDacInfo ramDacInfo = new Escapes.RamDacInfo(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name,mOutput.Index);
						return ramDacInfo.SpeedAnalog;
					}
				}
				int IRamDacInfo.MaxDigitalFrequency
				{
					get
					{
						Validate();
						Escapes.RamDacInfo ramDacInfo = new Escapes.RamDacInfo(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name,mOutput.Index);
						return ramDacInfo.SpeedDigital;
					}
				}

				#endregion

				#region Conversion utilities

				private IRamDacInfo ThisIRamDacInfo { get { return this; } }

				#endregion

				#region Overrides

				public override string ToString() { return mOutput.ToString(); }

				private void Validate()
				{
					if (!(ThisIRamDacInfo.Valid))
					{
						throw new ApplicationException("Invalid RamDacInfo: " + this);
					}
				}

				public override bool Equals(object src)
				{
					if (src == null || !(src is IRamDacInfo))
					{
						return false;
					}
					IRamDacInfo rhs = (IRamDacInfo)src;
					// Reading rhs.Output validates rhs, so comparing against an invalid instance
					// throws.
					return mOutput.Equals(rhs.Output);
				}

				public override int GetHashCode()
				{
					return mOutput.GetHashCode();
				}

				#endregion

				#region Private serializables

				private IOutput		mOutput;

				#endregion
			}
			#endregion
		}
		#endregion
	}
}
