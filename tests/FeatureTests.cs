/*
 * Tests for the feature layer and its clients against the board that Machine.Reset sets up.
 * Features are created through Feature or their singletons, changed through properties, and
 * committed with Applier.Apply, Test or PromptAndApply. The Recorder waits for the driver's
 * notifications, which arrive through a display's watcher. User choices that tests stage are
 * deleted in finally blocks, and ResetMachine also clears the host's shared feature objects. That
 * way the next GetInstance builds new objects on the freshly reset board. Together these tests
 * cover ordering on top, refused values, the updater after display changes, the notifications hub
 * and session locks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;
using Xunit;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Features;
using Matrox.PowerDesk.Settings;

namespace Matrox.PowerDesk.Tests
{
	/// <summary>
	/// The board's features through their singletons and the Applier, the notifications hub,
	/// the feature updater and the session manager.
	/// </summary>
	[Collection("Host")]
	public class FeatureTests
	{
		/// <summary>
		/// The first compatible adapter; Output and Attached reach its outputs by index.
		/// </summary>
		private static IPowerDeskCompatibleAdapter Adapter { get { return PowerDeskCompatibleAdapter.All[0]; } }
		private static IOutput Output(int index) { return Devices.Output.FromAdapter(Adapter, index); }
		private static IAttachedOutput Attached(int index) { return AttachedOutput.FromOutput(Output(index)); }

		/// <summary>
		/// Machine.Reset(). The board then forgets its feature instances, so the host's shared
		/// feature objects, which hold their handles, are dropped as well.
		/// </summary>
		private static void ResetMachine()
		{
			Machine.Reset();
			// The adapter's string is part of every key, so only this adapter's shared objects are
			// cleared.
			string adapter = Adapter.ToString();
			// Each key is a feature interface's type name followed by the adapter string, plus the
			// output for per-output features. The three per-output features get one key for each
			// of outputs 0 to 2.
			ArrayList keys = new ArrayList(new string[] { typeof(IZoomDualHead) + adapter, typeof(ICloneDualHead) + adapter,
				typeof(IDVDMaxDualHead) + adapter, typeof(ITVAdjust) + adapter + Output(2) });
			for (int i = 0; i < 3; i++)
			{
				keys.Add(typeof(IPixelTouch) + Attached(i).ToString());
				keys.Add(typeof(IDesktop) + adapter + Attached(i));
				keys.Add(typeof(IMonitorAdjust) + adapter + Attached(i));
			}
			Singleton.SingletonInternal shared = (Singleton.SingletonInternal)Activator.GetObject(typeof(Singleton.SingletonInternal),
				"pipe://Matrox.PowerDesk.IPCPipe." + Environment.UserName + "//PowerDesk.Singleton");
			foreach (string key in keys)
			{
				// With the instance set to null, the next GetInstance builds a new object; the
				// DVDMax test checks this with Assert.NotSame.
				shared.SetInstance(key, null);
			}
		}

		/// <summary>
		/// Forgets the user's choices kept for every instance of a feature.
		/// </summary>
		private static void DeleteChoices(string feature, params string[] names)
		{
			foreach (string name in names)
			{
				// Settings are named "Feature.<feature>.<attribute>", for example
				// "Feature.Zoom.SourceRect".
				UserSettings.GetSettingsEditor().DeleteSetting("Feature." + feature + "." + name);
			}
		}

		/// <summary>
		/// Collects what a Changed event reports, with who reported it.
		/// </summary>
		private sealed class Recorder
		{
			/// <summary>
			/// Synchronized, because notifications from the display's watcher can add entries while
			/// the test thread reads them.
			/// </summary>
			private readonly ArrayList mSeen = ArrayList.Synchronized(new ArrayList());

			public void Handler(object sender, FeatureChanges changes)
			{
				// The entry pairs sender with changes. DictionaryEntry compares by value, so tests
				// can match it against a newly built entry.
				mSeen.Add(new DictionaryEntry(sender, changes));
			}

			public int Count { get { return mSeen.Count; } }
			public DictionaryEntry Last { get { return (DictionaryEntry)mSeen[mSeen.Count - 1]; } }

			/// <summary>
			/// Waits for the changes told by the driver's FeaturesChanged notification, which a
			/// display's watcher passes on.
			/// </summary>
			public void WaitFromDriver(FeatureChanges changes)
			{
				Machine.WaitFor(delegate() {
					FeatureChanges told = FeatureChanges.None;
					// ToArray takes a copy to loop over while the handler keeps adding.
					foreach (DictionaryEntry seen in mSeen.ToArray())
					{
						// Only notifications sent by a DisplayNotifications count; events raised
						// directly by the feature, with another or a null sender, do not.
						if (seen.Key is DisplayNotifications)
						{
							told |= (FeatureChanges)seen.Value;
						}
					}
					// The wanted bits may arrive across several notifications. For example, State
					// in one and Attributes in another together satisfy State | Attributes.
					return (told & changes) == changes;
				}, "the driver's " + changes + " notification");
			}
		}

		// -- The generic feature layer ----------------------------------------------------------

		[Fact]
		public void FeatureLayerFindsCombinationsAndCreatesActivatesAndMovesInstances()
		{
			ResetMachine();
			IOutput o0 = Output(0), o1 = Output(1), o2 = Output(2);

			Assert.True(Feature.IsSupported(FeatureType.Zoom) && Feature.IsAvailable(FeatureType.Zoom, Adapter));
			// Zoom takes only output 0 as its source, and then output 1 or output 2 as its
			// destination.
			Assert.Equal(new IOutput[][] { new IOutput[] { o0 } }, Feature.GetAllSupportedSourceCombinations(FeatureType.Zoom, Adapter));
			Assert.Equal(new IOutput[][] { new IOutput[] { o1 }, new IOutput[] { o2 } },
				Feature.GetAllSupportedDestinationCombinations(FeatureType.Zoom, Adapter, new IOutput[] { o0 }));
			// Worked example: outputs 2 and 0 give 5, that is 4 + 1. Decoding 5 returns them in
			// index order, o0 then o2.
			Assert.Equal(5, Feature.OutputCombination.FromOutputs(new IOutput[] { o2, o0 }));
			Assert.Equal(new IOutput[] { o0, o2 }, Feature.OutputCombination.FromIndexFlags(Adapter, 5));

			IFeature zoom = Feature.FromOutputs(FeatureType.Zoom, Adapter, new IOutput[] { o0 }, new IOutput[] { o1 });
			// Looking up the handle gives a different object with the same type and destinations.
			IFeature found = Feature.FromHandle(Adapter, zoom.Handle);
			Assert.Equal(FeatureType.Zoom, found.Type);
			Assert.Equal(new IOutput[] { o1 }, found.Destinations);
			Hashtable byInstance = new Hashtable();
			byInstance[new Feature.FeatureInstance(zoom)] = zoom;
			// FeatureInstance wrappers of the same instance are equal keys, so the entry stored
			// under zoom is found through found.
			Assert.Same(zoom, byInstance[new Feature.FeatureInstance(found)]);
			Assert.Equal(new IFeature[] { zoom }, Feature.GetAllInstances(FeatureType.Zoom, Adapter));
			// Setting Active alone does not make the instance active; only the Apply below does.
			Assert.Empty(Feature.GetAllActiveInstances(FeatureType.Zoom));

			IApplicable applicable = zoom.GetIApplicable(new IAttributesUpdater[0]);
			zoom.Active = true;
			Assert.True(Applier.Apply(applicable));
			Assert.Equal(new IFeature[] { zoom }, Feature.GetAllActiveInstances(FeatureType.Zoom));

			// The attributes applier moves the instance to the TV output.
			zoom.Destinations = new IOutput[] { o2 };
			// Applying the changed Destinations moves the instance on the board itself: FromHandle
			// reads o2 back.
			Assert.True(Applier.Apply(applicable));
			Assert.Equal(new IOutput[] { o2 }, zoom.Destinations);
			Assert.Equal(new IOutput[] { o2 }, Feature.FromHandle(Adapter, zoom.Handle).Destinations);

			zoom.Active = false;
			Assert.True(Applier.Apply(applicable));
			Assert.False(zoom.Active);
		}

		[Fact]
		public void FeatureLayerRefusesWhatTheBoardDoesNotOfferAndTestsWithoutApplying()
		{
			ResetMachine();
			IOutput o0 = Output(0), o1 = Output(1), o2 = Output(2);

			// Zoom needs a display setup that keeps an output for features.
			foreach (Escapes.DisplaySetup setup in PowerDeskCompatibleAdapterSettings.FromAdapter(Adapter).SupportedDisplaySetups)
			{
				// Zoom is supported exactly for the display setups that reserve an output for
				// features.
				Assert.Equal(setup.fOutputsReservedForFeatures != 0, Feature.IsSupported(FeatureType.Zoom, setup, Adapter));
			}
			Assert.False(Feature.IsSourceCombinationValid(FeatureType.Zoom, Adapter, new IOutput[] { o1 }));
			Assert.Throws<ArgumentException>(delegate() { Feature.GetAllSupportedDestinationCombinations(FeatureType.Zoom, Adapter, new IOutput[] { o1 }); });
			Assert.Throws<ArgumentException>(delegate() { Feature.FromOutputs(FeatureType.Zoom, Adapter, new IOutput[] { o1 }, new IOutput[] { o2 }); });
			Assert.Throws<ArgumentException>(delegate() { Feature.FromOutputs(FeatureType.Zoom, Adapter, new IOutput[] { o0 }, new IOutput[] { o0 }); });
			// The refused FromOutputs calls left no instance behind on the adapter.
			Assert.Empty(Feature.GetAllInstances(Adapter));
			// A handle that no instance has throws ArgumentException.
			Assert.Throws<ArgumentException>(delegate() { Feature.FromHandle(Adapter, 0x7777); });

			IFeature zoom = Feature.FromOutputs(FeatureType.Zoom, Adapter, new IOutput[] { o0 }, new IOutput[] { o1 });
			IApplicable applicable = zoom.GetIApplicable(new IAttributesUpdater[0]);

			// A move to an output the instance cannot use fails and changes nothing.
			zoom.Destinations = new IOutput[] { o0 };
			// Output 0 is Zoom's source and cannot also be its destination. Both Test and Apply
			// return false, and neither the object nor the board keeps the change.
			Assert.False(Applier.Test(applicable, true));
			Assert.False(Applier.Apply(applicable));
			Assert.Equal(new IOutput[] { o1 }, zoom.Destinations);
			Assert.Equal(new IOutput[] { o1 }, Feature.FromHandle(Adapter, zoom.Handle).Destinations);

			// A valid move and an activation only tested change nothing, and the reset drops them.
			zoom.Destinations = new IOutput[] { o2 };
			zoom.Active = true;
			// The move to o2 and the activation pass Test, but afterwards Apply succeeds with
			// nothing left to apply: the instance is inactive and still on o1.
			Assert.True(Applier.Test(applicable, true));
			Assert.True(Applier.Apply(applicable));
			Assert.False(zoom.Active);
			Assert.Equal(new IOutput[] { o1 }, zoom.Destinations);
			Assert.Equal(new IOutput[] { o1 }, Feature.FromHandle(Adapter, zoom.Handle).Destinations);
		}

		// -- Each feature through its singleton -------------------------------------------------

		[Fact]
		public void ZoomDualHeadShowsOutputZeroZoomedOnOutputOne()
		{
			ResetMachine();
			IZoomDualHead zoom = ZoomDualHeadSingleton.GetInstance(Adapter);
			Recorder changes = new Recorder();
			// The singleton returns the same object for the same adapter.
			Assert.Same(zoom, ZoomDualHeadSingleton.GetInstance(Adapter));
			Assert.Equal(Output(0), zoom.Source);
			Assert.Equal(Output(1), zoom.Destination);
			zoom.ZoomChanged += changes.Handler;
			try
			{
				zoom.Active = true;
				zoom.SourceAttributes.PanningStyle = ZoomPanningStyle.Edge;
				zoom.SourceAttributes.SourceRect = new Rectangle(100, 50, 320, 240);
				zoom.DestinationAttributes.FilteringType = ZoomFilteringType.None;
				// The activation and the attribute changes are committed in one Apply.
				Assert.True(Applier.Apply(zoom));

				Assert.True(zoom.Active);
				Assert.Equal(new IZoomDualHead[] { zoom }, ZoomDualHeadSingleton.GetAllActiveInstances());
				// A newly activated zoom comes on top of its destination.
				Assert.True(zoom.DestinationAttributes.OnTop);
				changes.WaitFromDriver(FeatureChanges.State | FeatureChanges.Attributes);
				// The user's choices are kept; without them the board gives the same values.
				for (int pass = 0; pass < 2; pass++)
				{
					// On the first pass these values come from the kept choices; they are then
					// deleted, so the second pass reads the board's own values.
					Assert.Equal(ZoomPanningStyle.Edge, zoom.SourceAttributes.PanningStyle);
					Assert.Equal(new Rectangle(100, 50, 320, 240), zoom.SourceAttributes.SourceRect);
					Assert.Equal(ZoomFilteringType.None, zoom.DestinationAttributes.FilteringType);
					DeleteChoices("Zoom", "PanningStyle", "SourceRect", "Filtering");
				}
				// With DISPLAY2 made primary, the source display sits at (-1280,0).
				AttachedDisplay.FromDisplay(Display.FromName(@"\\.\DISPLAY2")).Primary = true;
				// Worked example: DISPLAY1 now starts at x = -1280, so the earlier x of 100 is
				// written in desktop coordinates as -1280 + 100 = -1180.
				zoom.SourceAttributes.SourceRect = new Rectangle(-1180, 50, 320, 240);
				Assert.True(Applier.Apply(zoom));
				Assert.Equal(new Rectangle(-1180, 50, 320, 240), zoom.SourceAttributes.SourceRect);
			}
			finally
			{
				zoom.ZoomChanged -= changes.Handler;
				// Deactivating and deleting the choices in finally keeps a failed run from leaving
				// an active zoom or staged values for later tests.
				zoom.Active = false;
				Applier.Apply(zoom);
				DeleteChoices("Zoom", "PanningStyle", "SourceRect", "Filtering");
			}
			Assert.False(zoom.Active);
		}

		[Fact]
		public void CloneDualHeadMirrorsOutputZeroOnOutputOne()
		{
			ResetMachine();
			ICloneDualHead clone = CloneDualHeadSingleton.GetInstance(Adapter);
			Recorder changes = new Recorder();
			Assert.Same(clone, CloneDualHeadSingleton.GetInstance(Adapter));
			clone.CloneChanged += changes.Handler;
			try
			{
				clone.Active = true;
				clone.DestinationAttributes.Method = CloneMethod.Quality;
				clone.DestinationAttributes.AllowPrescale = false;
				// PromptAndApply commits the changes just as Apply does and returns true here.
				Assert.True(Applier.PromptAndApply(clone));

				Assert.True(clone.Active);
				Assert.True(clone.DestinationAttributes.OnTop);
				changes.WaitFromDriver(FeatureChanges.State | FeatureChanges.Attributes);
				for (int pass = 0; pass < 2; pass++)
				{
					Assert.Equal(CloneMethod.Quality, clone.DestinationAttributes.Method);
					Assert.False(clone.DestinationAttributes.AllowPrescale);
					DeleteChoices("Clone", "Method", "AllowPrescale");
				}
			}
			finally
			{
				clone.CloneChanged -= changes.Handler;
				clone.Active = false;
				Applier.Apply(clone);
				DeleteChoices("Clone", "Method", "AllowPrescale");
			}
			Assert.False(clone.Active);
		}

		[Fact]
		public void DVDMaxKeepsTheUsersChoicesPerFeatureInstance()
		{
			ResetMachine();
			IDVDMaxDualHead dvd = DVDMaxDualHeadSingleton.GetInstance(Adapter);
			Recorder changes = new Recorder();
			dvd.DVDMaxChanged += changes.Handler;
			try
			{
				dvd.SourceAttributes.PreserveAspectRatio = DVDMaxPreserveAspectRatioMethod.UseWndSize;
				dvd.SourceAttributes.PreserveCropping = false;
				dvd.DestinationAttributes.AspectRatio = DVDMaxAspectRatio.Aspect16x9;
				dvd.Active = true;
				Assert.True(Applier.Apply(dvd));
				Assert.True(dvd.Active);
				Assert.True(dvd.DestinationAttributes.OnTop);
				Assert.False(dvd.DestinationAttributes.VideoRunning);
				// VideoRunning is read from the board: it becomes true once the board's flag for
				// the destination output is set.
				Board.SetVideoRunning(dvd.Destination.Index, true);
				Assert.True(dvd.DestinationAttributes.VideoRunning);
				changes.WaitFromDriver(FeatureChanges.State | FeatureChanges.Attributes);
				IFeature feature = Feature.GetAllInstances(FeatureType.DVDMax, Adapter)[0];
				// The choice is stored per feature instance, as GetSettingEx with the
				// FeatureInstance key shows.
				Assert.Equal(DVDMaxAspectRatio.Aspect16x9,
					UserSettings.GetSettingsEditor().GetSettingEx("Feature.DVDMax.AspectRatio", new Feature.FeatureInstance(feature)));

				// The board forgets: an instance on the same outputs still has the user's
				// choices, one on other outputs has the board's.
				ResetMachine();
				IDVDMaxDualHead again = DVDMaxDualHeadSingleton.GetInstance(Adapter);
				// After ResetMachine the singleton builds a new object; because its outputs match,
				// it still reads the stored choices.
				Assert.NotSame(dvd, again);
				Assert.Equal(DVDMaxAspectRatio.Aspect16x9, again.DestinationAttributes.AspectRatio);
				Assert.Equal(DVDMaxPreserveAspectRatioMethod.UseWndSize, again.SourceAttributes.PreserveAspectRatio);
				Assert.False(again.SourceAttributes.PreserveCropping);
				IDVDMax onTV = DVDMax.FromOutputs(Adapter, new IAttachedOutput[] { Attached(0) }, new IOutput[] { Output(2) });
				// An instance on output 2 is a different instance, so it reads the board's
				// defaults: 4:3 and UseClipSize.
				Assert.Equal(DVDMaxAspectRatio.Aspect4x3, onTV.GetDestinationAttributes(Output(2)).AspectRatio);
				Assert.Equal(DVDMaxPreserveAspectRatioMethod.UseClipSize, onTV.GetSourceAttributes(Attached(0)).PreserveAspectRatio);

				// Activating it hands them back to the board.
				again.Active = true;
				Assert.True(Applier.PromptAndApply(again));
				DeleteChoices("DVDMax", "PreserveAspectRatio", "PreserveCropping", "SyncMethod", "AspectRatio");
				// After the apply the choices are deleted, yet the values stay: the board now
				// holds them.
				Assert.Equal(DVDMaxAspectRatio.Aspect16x9, again.DestinationAttributes.AspectRatio);
				Assert.Equal(DVDMaxPreserveAspectRatioMethod.UseWndSize, again.SourceAttributes.PreserveAspectRatio);
				again.Active = false;
				Assert.True(Applier.Apply(again));
			}
			finally
			{
				dvd.DVDMaxChanged -= changes.Handler;
				DeleteChoices("DVDMax", "PreserveAspectRatio", "PreserveCropping", "SyncMethod", "AspectRatio");
			}
		}

		[Fact]
		public void PixelTouchMagnifiesAnOutput()
		{
			ResetMachine();
			IPixelTouch touch = PixelTouchSingleton.GetInstance(PixelTouch.GetAllSupportedOutputs()[0]);
			Recorder changes = new Recorder();
			// The board offers zoom factors 2 and 4.
			Assert.Equal(new PixelTouchZoomFactor[] { PixelTouchZoomFactor.ZoomX2, PixelTouchZoomFactor.ZoomX4 }, touch.SupportedZooms);
			touch.PixelTouchChanged += changes.Handler;
			try
			{
				touch.Active = true;
				touch.CurrentZoom = PixelTouchZoomFactor.ZoomX4;
				touch.Origin = new Point(100, 50);
				touch.PanningStyle = PixelTouchPanningStyle.Edge;
				Assert.True(Applier.Apply(touch));

				Assert.True(touch.Active);
				Assert.Equal(new IPixelTouch[] { touch }, PixelTouchSingleton.GetAllActiveInstances());
				Assert.True(touch.OnTop);
				changes.WaitFromDriver(FeatureChanges.State | FeatureChanges.Attributes);
				for (int pass = 0; pass < 2; pass++)
				{
					Assert.Equal(PixelTouchZoomFactor.ZoomX4, touch.CurrentZoom);
					Assert.Equal(new Point(100, 50), touch.Origin);
					Assert.Equal(PixelTouchPanningStyle.Edge, touch.PanningStyle);
					// ZoomType is deleted as well, although this test never sets it.
					DeleteChoices("PixelTouch", "CurrentZoom", "Origin", "PanningStyle", "ZoomType");
				}
			}
			finally
			{
				touch.PixelTouchChanged -= changes.Handler;
				touch.Active = false;
				Applier.Apply(touch);
				DeleteChoices("PixelTouch", "CurrentZoom", "Origin", "PanningStyle", "ZoomType");
			}
			Assert.False(touch.Active);
		}

		[Fact]
		public void TVAdjusterMovesAndSizesTheDesktopOnTheTV()
		{
			ResetMachine();
			// The adjustment needs the TV output only, not a desktop on it: DISPLAY3 stays detached.
			IOutput tv = TVAdjust.GetAllSupportedOutputs()[0];
			Assert.Equal(Output(2), tv);
			ITVAdjust adjust = TVAdjustSingleton.GetInstance(Adapter, tv);
			TVAdjuster adjuster = new TVAdjuster("tv panel", tv.PowerDeskCompatibleMonitor);
			Recorder changes = new Recorder();
			adjuster.TVAdjustChanged += changes.Handler;
			try
			{
				adjuster.Adjust = true;
				// Turning Adjust on activates the TV adjust instance of the same adapter and
				// output.
				Assert.True(adjuster.Adjust && adjust.Active);
				Assert.Equal(new Rectangle(0, 0, 720, 576), adjust.BoundingRect);
				// At the start the picture fills the whole 720x576 frame.
				Assert.Equal(adjust.BoundingRect, adjust.DisplayRect);

				// The picture fills the frame: it can only shrink first, then move inside it.
				Assert.False(adjuster.CanMove(TVAdjuster.AdjustItem.Left));
				Assert.False(adjuster.CanExpand(TVAdjuster.AdjustItem.Right));
				adjuster.Shrink(TVAdjuster.AdjustItem.DownRight);
				// Worked example: shrinking toward the bottom right takes 14 pixels from each
				// dimension, 720 - 14 = 706 and 576 - 14 = 562.
				Assert.Equal(new Rectangle(0, 0, 706, 562), adjust.DisplayRect);
				adjuster.FineTunning = true;
				adjuster.Move(TVAdjuster.AdjustItem.DownRight);
				// With fine tuning on, one move shifts the picture by 2 pixels.
				Assert.Equal(new Rectangle(2, 2, 706, 562), adjust.DisplayRect);
				Assert.True(adjuster.ApplyChanges());
				// ApplyChanges() succeeds but leaves Dirty set; ApplyChanges(true) clears it.
				Assert.True(adjuster.Dirty);
				Assert.True(adjuster.ApplyChanges(true));
				Assert.False(adjuster.Dirty);
				changes.WaitFromDriver(FeatureChanges.State | FeatureChanges.Attributes);

				adjuster.Move(TVAdjuster.AdjustItem.Center);
				// Worked example: centering gives (720 - 706) / 2 = 7 on each axis.
				Assert.Equal(new Rectangle(7, 7, 706, 562), adjust.DisplayRect);
				Assert.True(adjuster.ResetChanges());
				// ResetChanges returns the picture to (2, 2), the last position applied with
				// ApplyChanges(true).
				Assert.Equal(new Rectangle(2, 2, 706, 562), adjust.DisplayRect);
				adjuster.OverScan = true;
				Assert.True(adjust.Overscan);
			}
			finally
			{
				adjuster.TVAdjustChanged -= changes.Handler;
				adjuster.Adjust = false;
			}
			Assert.False(adjust.Active);
		}

		[Fact]
		public void MonitorAdjusterCustomizesTheCurrentMode()
		{
			ResetMachine();
			IOutput crt = MonitorAdjust.GetAllSupportedOutputs()[0];
			MonitorAdjuster adjuster = new MonitorAdjuster(null, AttachedOutput.FromOutput(crt));
			Recorder changes = new Recorder();
			adjuster.AdjustmentChanged += changes.Handler;
			try
			{
				adjuster.Adjusting = true;
				Assert.True(adjuster.Adjusting);
				// The current mode starts at 60 Hz.
				Assert.Equal(60, adjuster.RefreshRate);
				adjuster.RefreshRate = 75;
				Assert.Equal(75, adjuster.RefreshRate);

				// Asking whether the picture can move only tests the command.
				Assert.True(adjuster.CanMoveLeft);
				Assert.False(adjuster.CurrentModeCustomized);
				Assert.True(adjuster.MoveLeft());
				Assert.True(adjuster.CurrentModeCustomized);
				Assert.False(adjuster.UseCustomizations);
				// Saving the customization turns UseCustomizations on; resetting clears both
				// flags.
				Assert.True(adjuster.SaveCurrentModeCustomization());
				Assert.True(adjuster.UseCustomizations);
				Assert.True(adjuster.ResetCurrentModeCustomization());
				Assert.False(adjuster.UseCustomizations || adjuster.CurrentModeCustomized);
				changes.WaitFromDriver(FeatureChanges.State | FeatureChanges.Attributes);
			}
			finally
			{
				adjuster.AdjustmentChanged -= changes.Handler;
				adjuster.Adjusting = false;
			}
			Assert.False(adjuster.Adjusting);

			// A board without monitor adjustment gives no adjuster.
			Board.WithdrawFeature((int)FeatureType.AdjustMonitor);
			Assert.Throws<InvalidOperationException>(delegate() { new MonitorAdjuster(null, AttachedOutput.FromOutput(crt)); });
			Machine.Reset();
		}

		[Fact]
		public void DesktopIsBroughtBackOnTopOfItsOutput()
		{
			ResetMachine();
			IDesktop desktop = DesktopSingleton.GetInstance(Adapter, Desktop.GetAllSupportedOutputs(Adapter)[1]);
			// The output from GetAllSupportedOutputs and Attached(1) give the same instance.
			Assert.Same(desktop, DesktopSingleton.GetInstance(Adapter, Attached(1)));
			Assert.True(desktop.OnTop);

			// A zoom shown on output 1 goes over the desktop, until the desktop is raised again.
			IZoomDualHead zoom = ZoomDualHeadSingleton.GetInstance(Adapter);
			// Building the zoom, whose destination is output 1, takes the top place from the
			// desktop.
			Assert.False(desktop.OnTop);
			desktop.OnTop = true;
			Assert.True(desktop.OnTop);
			Assert.False(zoom.DestinationAttributes.OnTop);
		}

		// -- The rules the features rest on -----------------------------------------------------

		[Fact]
		public void OnTopCanOnlyBeRaised()
		{
			ResetMachine();
			IZoomDualHead zoom = ZoomDualHeadSingleton.GetInstance(Adapter);
			ICloneDualHead clone = CloneDualHeadSingleton.GetInstance(Adapter);
			IDVDMaxDualHead dvd = DVDMaxDualHeadSingleton.GetInstance(Adapter);
			IPixelTouch touch = PixelTouchSingleton.GetInstance(Attached(1));
			IDesktop desktop = DesktopSingleton.GetInstance(Adapter, Attached(1));
			ITVAdjust tv = TVAdjustSingleton.GetInstance(Adapter, Output(2));
			IMonitorAdjust monitor = MonitorAdjustSingleton.GetInstance(Adapter, Attached(0));

			// OnTop cannot be set to false on any of the seven kinds of feature; each attempt
			// throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(delegate() { zoom.DestinationAttributes.OnTop = false; });
			Assert.Throws<InvalidOperationException>(delegate() { clone.DestinationAttributes.OnTop = false; });
			Assert.Throws<InvalidOperationException>(delegate() { dvd.DestinationAttributes.OnTop = false; });
			Assert.Throws<InvalidOperationException>(delegate() { touch.OnTop = false; });
			Assert.Throws<InvalidOperationException>(delegate() { desktop.OnTop = false; });
			Assert.Throws<InvalidOperationException>(delegate() { tv.OnTop = false; });
			Assert.Throws<InvalidOperationException>(delegate() { monitor.OnTop = false; });
			// The desktop, made last on output 1, stays on top there until another is raised.
			Assert.True(desktop.OnTop);
			Assert.False(zoom.DestinationAttributes.OnTop);
			zoom.DestinationAttributes.OnTop = true;
			Assert.True(zoom.DestinationAttributes.OnTop);
			// Raising the zoom lowers the desktop; on one output only one of them is on top at a
			// time.
			Assert.False(desktop.OnTop);
		}

		[Fact]
		public void RefusedAttributesLeaveTheFeatureAsItWas()
		{
			ResetMachine();
			IDVDMaxDualHead dvd = DVDMaxDualHeadSingleton.GetInstance(Adapter);
			IPixelTouch touch = PixelTouchSingleton.GetInstance(Attached(0));
			ITVAdjust tv = TVAdjustSingleton.GetInstance(Adapter, Output(2));
			MonitorAdjuster monitor = new MonitorAdjuster(null, Attached(0));

			// Attributes the board does not let change.
			Assert.Throws<InvalidOperationException>(delegate() { dvd.SourceAttributes.SyncMethod = DVDMaxSyncMethod.OnPageFlip; });
			Assert.Throws<InvalidOperationException>(delegate() { touch.ZoomType = PixelTouchZoomType.Hardware; });

			// Values the board refuses: the apply fails and nothing is kept.
			try
			{
				touch.Origin = new Point(-1, 5);
				Assert.False(Applier.Apply(touch));
				// The refused origin (-1, 5) is dropped, and Origin reads Point.Empty again.
				Assert.Equal(Point.Empty, touch.Origin);
				tv.DisplayRect = new Rectangle(0, 0, 800, 600);
				// 800x600 is larger than the 720x576 frame; Apply fails and the rectangle is
				// unchanged.
				Assert.False(Applier.Apply(tv));
				Assert.Equal(new Rectangle(0, 0, 720, 576), tv.DisplayRect);
				monitor.Adjusting = true;
				// Unlike the staged values above, a refused refresh rate throws as soon as it is
				// set, and 60 Hz stays.
				Assert.Throws<ApplicationException>(delegate() { monitor.RefreshRate = 100; });
				Assert.Equal(60, monitor.RefreshRate);
			}
			finally
			{
				monitor.Adjusting = false;
				DeleteChoices("PixelTouch", "CurrentZoom", "Origin", "PanningStyle", "ZoomType");
			}
		}

		[Fact]
		public void TestingChangesNothingAndItsResetDropsWhatWasStaged()
		{
			ResetMachine();
			IZoomDualHead zoom = ZoomDualHeadSingleton.GetInstance(Adapter);
			zoom.SourceAttributes.PanningStyle = ZoomPanningStyle.Edge;
			zoom.Active = true;

			// Test commits nothing: afterwards the staged Edge style reads Center and the instance
			// is inactive.
			Assert.True(Applier.Test(zoom, false));
			Assert.Equal(ZoomPanningStyle.Center, zoom.SourceAttributes.PanningStyle);
			Assert.False(zoom.Active);
			Assert.True(Applier.Test(zoom, true));
			// After Test(…, true) there is nothing left to apply, and the values stay as they
			// were.
			Assert.True(Applier.Apply(zoom));
			Assert.Equal(ZoomPanningStyle.Center, zoom.SourceAttributes.PanningStyle);
			Assert.False(zoom.Active);
		}

		// -- The feature updater ----------------------------------------------------------------

		[Fact]
		public void DisplayChangeTellsEveryFeatureToCheckItself()
		{
			ResetMachine();
			IDesktop desktop = DesktopSingleton.GetInstance(Adapter, Attached(0));
			IZoomDualHead zoom = ZoomDualHeadSingleton.GetInstance(Adapter);
			Recorder desktopChanges = new Recorder(), zoomChanges = new Recorder();
			desktop.DesktopChanged += desktopChanges.Handler;
			zoom.ZoomChanged += zoomChanges.Handler;
			try
			{
				// A display change reaches every live feature exactly once, with a null sender.
				Machine.SendToHost(Machine.WM_DISPLAYCHANGE, 0);
				// Both are still supported, available and on valid outputs: what changed is unknown.
				Assert.Equal(1, desktopChanges.Count);
				Assert.Equal(new DictionaryEntry(null, FeatureChanges.Unknown), desktopChanges.Last);
				Assert.Equal(1, zoomChanges.Count);
				Assert.Equal(new DictionaryEntry(null, FeatureChanges.Unknown), zoomChanges.Last);

				// Without an output kept for features, the zoom is no longer supported.
				IPowerDeskCompatibleAdapterSettings settings = PowerDeskCompatibleAdapterSettings.FromAdapter(Adapter);
				// MultiDisplay is a desktop mode whose setup supports no zoom, so the next display
				// change reports Support to the zoom and still Unknown to the desktop.
				settings.DesktopMode = DesktopMode.MultiDisplay;
				Assert.True(Applier.Apply(settings));
				Machine.SendToHost(Machine.WM_DISPLAYCHANGE, 0);
				Assert.Equal(new DictionaryEntry(null, FeatureChanges.Support), zoomChanges.Last);
				Assert.Equal(new DictionaryEntry(null, FeatureChanges.Unknown), desktopChanges.Last);
			}
			finally
			{
				desktop.DesktopChanged -= desktopChanges.Handler;
				zoom.ZoomChanged -= zoomChanges.Handler;
				// Resetting in finally restores the desktop mode for later tests.
				ResetMachine();
			}
		}

		// -- The notifications hub --------------------------------------------------------------

		private sealed class Listener : TraceListener
		{
			public string Text = "";
			/// <summary>
			/// Collects the text written to Trace, so the test can check what a failing handler
			/// logged.
			/// </summary>
			public override void Write(string message) { Text += message; }
			public override void WriteLine(string message) { Text += message + "\n"; }
		}

		[Fact]
		public void NotificationsReachTheHandlersOfTheirTypeAndInstanceOnly()
		{
			// A fresh type name keeps this test's handlers apart from any others kept by the
			// static Notifications.
			string type = "Tests.Notification." + Guid.NewGuid();
			Recorder a = new Recorder(), b = new Recorder(), other = new Recorder();
			Notifications.Add(type, "A", new FeatureChangeHandler(a.Handler));
			Notifications.Add(type, "B", new FeatureChangeHandler(b.Handler));
			Notifications.Add(type + ".other", "A", new FeatureChangeHandler(other.Handler));

			Notifications.Notify(type, "A", new object[] { "sender", FeatureChanges.State });
			Assert.Equal(new DictionaryEntry("sender", FeatureChanges.State), a.Last);
			// Matching is exact: neither handler B nor the handler for the type with ".other"
			// appended is reached.
			Assert.Equal(0, b.Count + other.Count);

			Recorder second = new Recorder();
			Notifications.Add(type, "A", new FeatureChangeHandler(second.Handler));
			// Removal finds handler a through a new delegate, because .NET delegates compare equal
			// by target and method.
			Notifications.Remove(type, "A", new FeatureChangeHandler(a.Handler));
			Notifications.Notify(type, "A", new object[] { "sender", FeatureChanges.Attributes });
			Assert.Equal(1, a.Count);
			Assert.Equal(1, second.Count);

			// A handler that throws is logged; the caller and the other handlers go on.
			Listener log = new Listener();
			Trace.Listeners.Add(log);
			try
			{
				Notifications.Add(type, "C", new FeatureChangeHandler(delegate(object sender, FeatureChanges changes) { throw new InvalidOperationException("handler failed"); }));
				Notifications.Notify(type, "C", new object[] { null, FeatureChanges.Unknown });
				Notifications.Notify(type, "B", new object[] { null, FeatureChanges.Unknown });
			}
			finally
			{
				Trace.Listeners.Remove(log);
			}
			// The exception message reaches the trace listener, and the later notification to B
			// still arrives.
			Assert.Contains("handler failed", log.Text);
			Assert.Equal(1, b.Count);
		}

		// -- The session manager ----------------------------------------------------------------

		[Fact]
		public void SessionLockSwitchesPixelTouchAndZoomOff()
		{
			ResetMachine();
			IPixelTouch touch = PixelTouchSingleton.GetInstance(PixelTouch.GetAllSupportedOutputs()[0]);
			IZoomDualHead zoom = ZoomDualHeadSingleton.GetInstance(Adapter);
			ICloneDualHead clone = CloneDualHeadSingleton.GetInstance(Adapter);
			touch.Active = zoom.Active = clone.Active = true;
			// Several features are committed together by passing them to Apply as an array.
			Assert.True(Applier.Apply(new object[] { touch, zoom, clone }));

			// Locking the session turns off PixelTouch and Zoom only; Clone stays active until the
			// test turns it off.
			Machine.SendToHost(Machine.WM_WTSSESSION_CHANGE, Machine.WTS_SESSION_LOCK);
			Assert.False(touch.Active);
			Assert.False(zoom.Active);
			Assert.True(clone.Active);
			clone.Active = false;
			Assert.True(Applier.Apply(clone));
		}
	}
}
