/*
 * Manages the driver attributes of one output. Reads (supported and adjustable ids, TV standards,
 * current TV standard) build a new driver escape from the adapter's display name and the output
 * index on every call. Writes are only staged in one SetOutputAttributes escape and mark the
 * object dirty. The object is also its own attributes applier: Test or Apply sends the staged
 * escape and turns the driver's completion data into tasks, Reset throws the staged values away,
 * and OnCompletion raises the change notification for the output after a successful application.
 */
using System;
using System.Collections;
using Matrox.PowerDesk;
using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices
{
	/// <summary>
	/// Class/factory object to provide access to IOutputSettings objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class provides a set of static methods and properties so that client applications
	/// can obtain references to IOutputSettings objects.  It employs the factory design
	/// pattern in exporting these references.
	/// </para>
	/// </remarks>
	public sealed class OutputSettings
	{
		#region Private constants

		/// <summary>
		/// Key shared by the event's add/remove and by OnCompletion's Notify; each use pairs it
		/// with the output, so subscribers hear only about that output.
		/// </summary>
		private const string ChangeNotification = "Notifications.OutputSettings.Change";

		#endregion

		#region Private constructor

		private OutputSettings()
		{
		}

		#endregion

		#region Factory

		/// <summary>
		/// Obtain an IOutputSettings interface to the passed output.
		/// </summary>
		/// <param name="output">
		/// IOutput interface for which to obtain an IOutputSettings interface.
		/// </param>
		/// <returns>
		/// Serialized IOutputSettings described by the object passed in.
		/// </returns>
		public static IOutputSettings FromOutput(IOutput output)
		{
			// Each call returns a separate wrapper with its own staged escape and dirty flag, so
			// two wrappers on one output do not share pending changes.
			return new IOutputSettingsImpl(output);
		}

		#endregion	Factory


		#region	IOutputSettingsImpl

		/// <summary>
		/// Concrete implementation of IOutputSettings interface.
		/// </summary>
		private class IOutputSettingsImpl : IOutputSettings, IApplicable, IAttributesApplier, IApplier
		{
			#region Construction

			public IOutputSettingsImpl(IOutput output)
			{
				if (output == null)
				{
					throw new ArgumentNullException("output");
				}

				//	Store for settings queries
				mOutput = output;

				//	Create set-only driver escape for settings changes.
				mSetAttribs = new SetOutputAttributes(output.PowerDeskCompatibleAdapter.SafeDisplay.Name,output.Index);
			}

			#endregion
			
			#region IOutputSettings implementation

			IOutput IOutputSettings.Output { get { return mOutput; } }

			OutputSettingsId[] IOutputSettings.Supported
			{
				get
				{
					// Nothing is cached: each read queries the driver again, so the result
					// reflects the driver at call time.
					FindSupportedOutputAttributes queryAttributes = new FindSupportedOutputAttributes(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name,mOutput.Index);
					return (OutputSettingsId[])queryAttributes.SupportedAttributes;
				}
			}

			OutputSettingsId[] IOutputSettings.Adjustable
			{
				get
				{
					FindAdjustableOutputAttributes queryAttributes = new FindAdjustableOutputAttributes(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name,mOutput.Index);
					return (OutputSettingsId[])queryAttributes.AdjustableAttributes;
				}
			}

			bool IOutputSettings.IsSupported(OutputSettingsId id)
			{
				// Re-queries Supported on every call and scans it linearly.
				foreach(OutputSettingsId stdId in ThisIOutputSettings.Supported)
				{
					if (id == stdId)
					{
						return true;
					}
				}
				return false;
			}

			bool IOutputSettings.IsAdjustable(OutputSettingsId id)
			{
				foreach(OutputSettingsId stdId in ThisIOutputSettings.Adjustable)
				{
					if (id == stdId)
					{
						return true;
					}
				}
				return false;
			}


			TVStandard[] IOutputSettings.SupportedTVStandards
			{
				get
				{
					// Throws rather than returning an empty array when the output lacks the
					// attribute.
					if (!ThisIOutputSettings.IsSupported(OutputSettingsId.TVStandard))
					{
						throw new InvalidOperationException("TV Standard not supported");
					}

					GetOutputAttributes queryAttributes = new GetOutputAttributes(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name,mOutput.Index,new OutputSettingsId[] { OutputSettingsId.TVStandard });
					ArrayList list = new ArrayList();
					// Copies the escape's values into a typed array; an empty driver list yields
					// an empty array.
					foreach(TVStandard value in queryAttributes.SupportedTVStandards)
					{
						list.Add(value);
					}
					return (TVStandard[])list.ToArray(typeof(TVStandard));
				}
			}
			
			TVStandard IOutputSettings.TVStandard
			{
				get
				{
					if (!ThisIOutputSettings.IsSupported(OutputSettingsId.TVStandard))
					{
						throw new InvalidOperationException("TV Standard not supported");
					}

					GetOutputAttributes queryAttributes = new GetOutputAttributes(mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name,mOutput.Index,new OutputSettingsId[] { OutputSettingsId.TVStandard });
					return (TVStandard)queryAttributes.TVStandard;
				}

				set
				{
					if (!ThisIOutputSettings.IsAdjustable(OutputSettingsId.TVStandard))
					{
						throw new InvalidOperationException("TV Standard not adjustable");
					}

					// The setter queries the driver up to four times (adjustable list, supported
					// list, supported list again inside SupportedTVStandards, then the standards).
					// A value outside the supported standards throws ArgumentException, and
					// nothing is staged.
					if (Array.IndexOf(ThisIOutputSettings.SupportedTVStandards,value) == -1)
					{
						throw new ArgumentException("Not a supported TV Standard");
					}

					// Only staged; the driver sees it on Apply, so a get before then still returns
					// the driver's current value.
					mSetAttribs.TVStandard = (int)value;
					mDirty = true;
				}
			}

			event OutputSettingsChangeHandler IOutputSettings.OutputSettingsChanged
			{
				add { Notifications.Add(ChangeNotification,mOutput,value); }
				remove { Notifications.Remove(ChangeNotification,mOutput,value); }
			}

			#endregion
			
			#region IApplicable implementation

			/// <summary>
			/// Only the attributes part is offered for application; there is no state applier.
			/// </summary>
			IStateApplier IApplicable.StateApplier { get { return null; } }
			IAttributesApplier[] IApplicable.AttributesAppliers { get { return new IAttributesApplier[] { this }; } }
			void IApplicable.OnCompletion(
				object	sender			//	Originator of state/attributes application.
				,bool	stateApplied	//	True if state was applied successfully.
				,bool	attributesApplied	//	True if attributes were applied successfully.
			)
			{
				// Fires if either part succeeded, passing the originator as the only argument.
				if (stateApplied || attributesApplied)
				{
					Notifications.Notify(
						ChangeNotification
						,mOutput
						,new object[] {sender}
					);
				}
			}

			#endregion
			
			#region IAttributesApplier implementation

			bool IApplier.IsDirty { get { return mDirty; } }

			bool IApplier.Test(out ICompletionTask[] tasks)
			{
				bool result = false;
				// Test leaves the dirty flag set, so the staged values can still be applied
				// afterwards.
				result = mSetAttribs.Test();
				tasks = CompletionTask.FromDriverData(
					mOutput.PowerDeskCompatibleAdapter.SafeDisplay
					,mSetAttribs.CompletionTasks
				);
				return result;
			}

			bool IApplier.Apply(out ICompletionTask[] tasks)
			{
				bool result = false;
				result = mSetAttribs.Apply();
				tasks = CompletionTask.FromDriverData(
					mOutput.PowerDeskCompatibleAdapter.SafeDisplay
					,mSetAttribs.CompletionTasks
				);
				// Cleared even when Apply returns false; unlike Reset, mSetAttribs is not replaced
				// here.
				mDirty = false;
				return result;
			}

			void IApplier.Reset()
			{
				mDirty = false;
				// A fresh escape discards every staged value for this output.
				mSetAttribs = new SetOutputAttributes(
					mOutput.PowerDeskCompatibleAdapter.SafeDisplay.Name
					,mOutput.Index
				);
			}

			#endregion

			#region Overrides
		
			private IOutputSettings ThisIOutputSettings { get { return this; } }

			#endregion

			#region Private constructor support, serializables and non-serializables

			private IOutput					mOutput;	//	Allows all client-side queries.
			private SetOutputAttributes		mSetAttribs;//	All attributes set through this driver escape.

			/// <summary>
			/// Set only by the TVStandard setter; cleared by Apply and Reset.
			/// </summary>
			private bool					mDirty = false;

			#endregion
		}

		#endregion	IOutputSettingsImpl
	}
}
