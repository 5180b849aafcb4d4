/*
 * Gives a simple property-and-method front end to monitor adjustment on one attached output. The
 * constructor obtains the shared IMonitorAdjust from MonitorAdjustSingleton, and each member
 * stages an attribute or command on that object. Setters and command methods then push the change
 * through Applier.Apply with the stored sender. The Can* properties stage an image command and ask
 * Applier.Test whether the driver would accept it.
 */
using System;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Features
{
	[Serializable]
	public class MonitorAdjuster
	{
		/// <summary>
		/// This is the shared IMonitorAdjust from MonitorAdjustSingleton. Adjusters built on the
		/// same adapter and output may get the same object, along with its staged values.
		/// </summary>
		private IMonitorAdjust	mMonitorAdjust	= null;
		/// <summary>
		/// This value is passed as the sender to every Applier.Apply call. The constructor does not
		/// check it for null.
		/// </summary>
		private object			mSender			= null;

		public MonitorAdjuster (object sender, IAttachedOutput attachedOutput)
		{
			if (attachedOutput == null)
				throw new ArgumentNullException ("attachedOutput");

			this.mSender = sender;
			IPowerDeskCompatibleAdapter adapter = attachedOutput.PowerDeskCompatibleAdapter;
			// An adapter that lacks support is refused here, so every member below has mMonitorAdjust.
			if (MonitorAdjust.IsSupported (adapter) && (attachedOutput != null)) {
				// The attached output itself is the output passed to the singleton, so the adapter
				// and output pair forms the key.
				mMonitorAdjust = MonitorAdjustSingleton.GetInstance (adapter, attachedOutput);
			} else {
				throw new InvalidOperationException ("MonitorAdjust not supported");
			}
		}

		public bool Adjusting {
			get {
				return mMonitorAdjust.Active;
			}
			set {
				mMonitorAdjust.Active = value;
				// Active is not staged but set directly on the feature. Apply is then run, and its
				// result is not checked here.
				Applier.Apply (mSender, mMonitorAdjust);
			}
		}

		public bool UseCustomizations {
			get {
				return mMonitorAdjust.CustomizationsInUse;
			}

			set {
				if (!mMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.CustomizationsInUse))
					throw new InvalidOperationException ("CustomizationsInUse not adjustable");

				mMonitorAdjust.CustomizationsInUse = value;
				// Apply sends the staged value together with anything else pending on the shared
				// object.
				Applier.Apply (mSender, mMonitorAdjust);
			}
		}

		public int RefreshRate {
			get {
				return mMonitorAdjust.RefreshRate;
			}

			set {
				if (!mMonitorAdjust.IsAdjustable (MonitorAdjustAttribute.Refresh))
					throw new InvalidOperationException ("Refresh not adjustable");

				mMonitorAdjust.RefreshRate = value;

				// A failed apply is turned into an ApplicationException, so callers see refresh
				// rate failures as exceptions rather than a return value.
				if (!Applier.Apply (mSender, mMonitorAdjust))
					throw new ApplicationException ("Refresh rate application failed");
			}
		}

		public bool CurrentModeCustomized {
			get {
				// This getter throws InvalidOperationException when the driver does not report
				// CurrentModeCustomized as supported.
				return mMonitorAdjust.CurrentModeCustomized;
			}
		}

		public bool OutsideWindowsPruning {
			get {
				return mMonitorAdjust.OutsideWindowsPruning;
			}
		}

		public bool CanMoveLeft {
			get {
				// Reading any Can* property stages the matching image command on the shared object
				// and marks it dirty before the test. It throws InvalidOperationException if
				// ImageCommand is not adjustable.
				mMonitorAdjust.ImageCommand = ImageCommand.MoveLeft;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanMoveRight {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.MoveRight;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanMoveUp {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.MoveUp;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanMoveDown {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.MoveDown;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanShrinkHorizontal {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.ShrinkHorizontal;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanExpandHorizontal {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.ExpandHorizontal;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanShrinkVertical {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.ShrinkVertical;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool CanExpandVertical {
			get {
				mMonitorAdjust.ImageCommand = ImageCommand.ExpandVertical;
				return Applier.Test (mMonitorAdjust, true);
			}
		}

		public bool SaveCurrentModeCustomization ()
		{
			// Each customization method stages one CustomizationCommand and applies it at once. It
			// returns Apply's result, or throws InvalidOperationException if CustomizationCommand
			// is not adjustable.
			mMonitorAdjust.CustomizationCommand = CustomizationCommand.Save;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool DeleteCurrentModeCustomization ()
		{
			mMonitorAdjust.CustomizationCommand = CustomizationCommand.Delete;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool RestoreCurrentModeCustomization ()
		{
			mMonitorAdjust.CustomizationCommand = CustomizationCommand.Restore;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool ResetCurrentModeCustomization ()
		{
			mMonitorAdjust.CustomizationCommand = CustomizationCommand.Reset;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool SaveCurrentAdjustmentState ()
		{
			mMonitorAdjust.CustomizationCommand = CustomizationCommand.SaveSnapshot;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool RestoreCurrentAdjustmentState ()
		{
			mMonitorAdjust.CustomizationCommand = CustomizationCommand.RestoreSnapshot;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool MoveLeft ()
		{
			// Each move, shrink or expand method stages one image command and applies it
			// immediately. It returns whether Apply succeeded.
			mMonitorAdjust.ImageCommand = ImageCommand.MoveLeft;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool MoveRight ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.MoveRight;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool MoveUp ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.MoveUp;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool MoveDown ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.MoveDown;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool ShrinkHorizontal ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.ShrinkHorizontal;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool ExpandHorizontal ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.ExpandHorizontal;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool ShrinkVertical ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.ShrinkVertical;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public bool ExpandVertical ()
		{
			mMonitorAdjust.ImageCommand = ImageCommand.ExpandVertical;
			return Applier.Apply (mSender, mMonitorAdjust);
		}

		public event FeatureChangeHandler AdjustmentChanged {
			add {
				// The handler goes straight to the shared IMonitorAdjust, so it is registered
				// against the underlying feature rather than this adjuster.
				mMonitorAdjust.MonitorAdjustChanged += value;
			}

			remove {
				mMonitorAdjust.MonitorAdjustChanged -= value;
			}
		}
	}
}
