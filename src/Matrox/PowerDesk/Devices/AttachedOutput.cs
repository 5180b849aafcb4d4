using System;
using System.Drawing;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IAttachedOutput objects: the outputs that show a
	/// part of the desktop.
	/// </summary>
	public sealed class AttachedOutput
	{
		private AttachedOutput()
		{
		}

		public static IAttachedOutput FromOutput(IOutput output)
		{
			return new IAttachedOutputImpl(output);
		}

		public static IAttachedOutput FromSerializedObject(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (data.GetType().Equals(typeof(IAttachedOutputImpl)))
			{
				return (IAttachedOutput)data;
			}
			throw new ApplicationException("Unknown serialized type");
		}

		/// <summary>
		/// Concrete implementation of IAttachedOutput. This class is sharable between .Net
		/// remoting-peered applications.
		/// </summary>
		[Serializable]
		private class IAttachedOutputImpl : IAttachedOutput
		{
			public IAttachedOutputImpl(IOutput output)
			{
				if (output == null)
				{
					throw new ArgumentNullException("output");
				}
				mOutput = output;
			}

			#region IOutput implementation

			bool IOutput.Valid { get { return mOutput.Valid; } }
			IPowerDeskCompatibleAdapter IOutput.PowerDeskCompatibleAdapter { get { return mOutput.PowerDeskCompatibleAdapter; } }
			IPowerDeskCompatibleMonitor IOutput.PowerDeskCompatibleMonitor { get { return mOutput.PowerDeskCompatibleMonitor; } }
			bool IOutput.GammaRampPresent { get { return mOutput.GammaRampPresent; } }
			bool IOutput.OverlayPresent { get { return mOutput.OverlayPresent; } }
			bool IOutput.VideoRunning { get { return mOutput.VideoRunning; } }
			int IOutput.Index { get { return mOutput.Index; } }
			bool IOutput.AttachedToDesktop { get { return mOutput.AttachedToDesktop; } }
			bool IOutput.UsableForDesktop { get { return mOutput.UsableForDesktop; } }
			bool IOutput.UsableForFeatures { get { return mOutput.UsableForFeatures; } }
			bool IOutput.UsedForFeature { get { return mOutput.UsedForFeature; } }
			IRamDacInfo IOutput.RamDac { get { return mOutput.RamDac; } }

			#endregion

			#region IAttachedOutput implementation

			/// <summary>
			/// The compatible display of the adapter whose outputs include this one.
			/// </summary>
			/// <exception cref="ApplicationException">No display shows this output.</exception>
			IPowerDeskCompatibleDisplay IAttachedOutput.PowerDeskCompatibleDisplay
			{
				get
				{
					foreach (IPowerDeskCompatibleDisplay display in mOutput.PowerDeskCompatibleAdapter.PowerDeskCompatibleDisplays)
					{
						EnumDisplayOutputs displayOutputs = new EnumDisplayOutputs(display.Name);
						while (displayOutputs.IndexValid)
						{
							if (displayOutputs.OutputIndex == mOutput.Index)
							{
								return display;
							}
							++displayOutputs.EnumIndex;
						}
					}
					throw new ApplicationException("Output not attached to the desktop: " + mOutput);
				}
			}

			Rectangle IAttachedOutput.Area { get { return ThisIAttachedOutput.PowerDeskCompatibleDisplay.Area; } }
			Rectangle IAttachedOutput.WorkArea { get { return ThisIAttachedOutput.PowerDeskCompatibleDisplay.WorkArea; } }

			/// <summary>
			/// The part of the desktop the output shows now, in desktop coordinates; smaller than
			/// the Area while the output pans.
			/// </summary>
			Rectangle IAttachedOutput.VisibleArea
			{
				get
				{
					OutputInfo outputInfo = new OutputInfo(ThisIAttachedOutput.PowerDeskCompatibleDisplay.Name, mOutput.Index);
					return outputInfo.VisibleArea;
				}
			}

			#endregion

			private IAttachedOutput ThisIAttachedOutput { get { return this; } }

			public override string ToString() { return mOutput + " (Attached)"; }
			public override bool Equals(object src) { return mOutput.Equals(src); }
			public override int GetHashCode() { return mOutput.GetHashCode(); }

			private IOutput mOutput;
		}
	}
}
