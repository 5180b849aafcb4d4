using System;
using System.Drawing;
using System.Runtime.Remoting;
using Matrox.PowerDesk.Escapes;
using Matrox.PowerDesk.Features;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk.Features {
	/// <summary>
	/// This Class can be used as a helper to adjust a TV. It is 
	/// used eg. by the GenaralPanel in the Ovation. It allow to grow,
	/// shrink, move the image en se and to consult the capabilities of 
	/// the TV to adjust. It can be use with the other classes.
	/// </summary>
	[Serializable]
	public class TVAdjuster : IApplicable {
		/// <summary>
		/// Direction to adjust TVs.
		/// </summary>
		public enum AdjustItem { 
			/// <summary>Top Left</summary>
			UpLeft = 0, 
			/// <summary>Top</summary>
			Up = 1, 
			/// <summary>Top Right</summary>
			UpRight = 2, 
			/// <summary>Left</summary>
			Left = 3, 
			/// <summary>Middle</summary>
			Center = 4, 
			/// <summary>Right</summary>
			Right = 5, 
			/// <summary>Bottom Left</summary>
			DownLeft = 6, 
			/// <summary>Bottom</summary>
			Down = 7, 
			/// <summary>Bottom Right</summary>
			DownRight = 8 
		};
		/// <summary>
		/// Step sizes for fine and coarse adjustment, in the same units as the display rectangles.
		/// </summary>
		private const int mSmallIncrement = 2;
		/// <summary>
		/// For example, a coarse Left move shifts X by 14, while a fine one shifts it by 2.
		/// </summary>
		private const int mLargeIncrement = 14;

		/// <summary>
		/// The boundaries of the display period. Defined by the mode
		/// currently set on the TV and any other outputs on that
		/// adapter.
		/// </summary>
		public readonly Rectangle mBoundingRect;

		/// <summary>
		/// The innermost rectangle (center) of the boundaries. This is 
		/// indepent of the current mode in the TV, and is defined by how we
		/// arrange the periods for all output attached to the same
		/// adapter..
		/// </summary>
		public readonly Rectangle mInnerRect;

		/// <summary>
		/// The last committed (default) state that ResetChanges returns to; Dirty compares against
		/// it.
		/// </summary>
		private Rectangle mOldDisplayRect;
		private bool	  mOldOverScan;
		/// <summary>
		///  The display rectangle which will need to be applied
		/// </summary>
		public Rectangle mNewDisplayRect;
		private bool	 mNewOverScan;

		private ITVAdjust mTVAdjust = null;
		private object mSender = null;
		private bool mFineIncrement = false;

		/// <summary>
		/// To be be able to use fine or large increment when we adjust TV
		/// </summary>
		public bool FineTunning {
			get { 
				return mFineIncrement;                 
			}
			set {
				if (mFineIncrement != value) {
					mFineIncrement = value;
				}
			}
		}

		/// <summary>
		/// Constructor of the TVAdjust class.
		/// Use the ITVAdjust function to get adjustable and fixed point and get
		/// the relevant sizes for the adjust widget.
		/// </summary>
		/// <param name="monitor">The IPowerDeskCompatibleMonitor associated to the TV.</param>
		/// <exception cref="System.ArgumentNullException">If <i>monitor</i> is <b>null</b>.</exception>
		public TVAdjuster(object sender, IPowerDeskCompatibleMonitor monitor) {
			if (monitor == null) {
				throw new ArgumentNullException("monitor");
			}
			mSender = sender;
			// A monitor with no output leaves mTVAdjust null; TVAdjustable is then false and every
			// operation becomes a no-op.
			IPowerDeskCompatibleAdapter adapter = (monitor.Output != null) ? monitor.Output.PowerDeskCompatibleAdapter : null;
			if (adapter != null && TVAdjust.IsSupported(adapter)) {
				if (monitor.Output != null) {
					mTVAdjust = TVAdjustSingleton.GetInstance(adapter, monitor.Output);
					mBoundingRect = mTVAdjust.BoundingRect;
					// The minimum size the display rectangle may shrink to, 100 by 50;
					// IsRectangleValid compares only width and height against it, not position.
					mInnerRect = Rectangle.FromLTRB(0, 0, 100, 50);
					// Old and new start equal, so Dirty is false right after construction.
					mOldDisplayRect = mTVAdjust.DisplayRect;
					mOldOverScan = mTVAdjust.Overscan;
					mNewDisplayRect = mOldDisplayRect;
					mNewOverScan = mOldOverScan;
				}
			}
		}
		
		/// <summary>
		/// Determines if the TV can be moved in the specified direction.
		/// </summary>
		/// <param name="item">The direction to test.</param>
		/// <returns>True if it can be moved that way, false otherwise.</returns>
		public bool CanMove(AdjustItem item) {
			if (TVAdjustable) {
				Rectangle rectToMove = mNewDisplayRect;
				// Runs the adjustment on a copy so the check never changes the pending rectangle.
				Move(ref rectToMove, item);
				return IsRectangleValid(rectToMove);
			}
			return false;
		}

		/// <summary>
		/// Moves the TV in the specified direction.
		/// </summary>
		/// <param name="item">The direction to move the TV to.</param>
		public void Move(AdjustItem item) {
			if (TVAdjustable) {
				Move(ref mNewDisplayRect, item);
				// Each step is sent to the hardware at once, and then New is re-read from the
				// driver.
				ApplyChanges();
			}
		}

		private void Move(ref Rectangle rectToMove, AdjustItem item) {
			int increment = Increment;

			// Separate switches let diagonal items apply both a horizontal and a vertical step;
			// Center only recenters.
			switch(item) {
				case (AdjustItem.Left):
				case (AdjustItem.DownLeft):
				case (AdjustItem.UpLeft):
					rectToMove.X -= increment;
					break;
			}
			switch(item) {
				case (AdjustItem.Up):
				case (AdjustItem.UpLeft):
				case (AdjustItem.UpRight):
					rectToMove.Y -= increment;
					break;
			}
			switch(item) {
				case (AdjustItem.DownRight):
				case (AdjustItem.Right):
				case (AdjustItem.UpRight):
					rectToMove.X += increment;
					break;
			}
			switch(item) {
				case (AdjustItem.DownLeft):
				case (AdjustItem.Down):
				case (AdjustItem.DownRight):
					rectToMove.Y += increment;
					break;
			}
			switch(item) {
				case (AdjustItem.Center):
					// Centered relative to a bounding rectangle at origin 0,0. For example, a
					// bounding width of 720 and a display width of 640 give X = 40.
					rectToMove.X = (mBoundingRect.Width - mNewDisplayRect.Width)/2;
					rectToMove.Y = (mBoundingRect.Height - mNewDisplayRect.Height)/2;
					break;
			}
		}
		
		/// <summary>
		/// Determine if the TV can shrink in the specified direction.
		/// </summary>
		/// <param name="item">The direction to test.</param>
		/// <returns>True if the TV can shrink that way, false otherwise.</returns>
		public bool CanShrink(AdjustItem item) {
			if (TVAdjustable) {
				Rectangle rectToAdjust = mNewDisplayRect;
				Shrink(ref rectToAdjust, item);
				return IsRectangleValid(rectToAdjust);
			}
			return false;
		}

		/// <summary>
		/// Shrinks the TV in the specified direction.
		/// </summary>
		/// <param name="item">The direction to shrink the TV.</param>
		public void Shrink(AdjustItem item) {
			if (TVAdjustable) {
				Shrink(ref mNewDisplayRect, item);
				ApplyChanges();
			}
		}

		private void Shrink(ref Rectangle rectToAdjust, AdjustItem item) {
			int increment = Increment;

			// Shrinking from a left or top edge moves that edge inward, and the opposite edge
			// stays fixed.
			switch(item) {
				case (AdjustItem.Left):
				case (AdjustItem.DownLeft):
				case (AdjustItem.UpLeft):
					rectToAdjust.X += increment;
					break;
			}
			switch(item) {
				case (AdjustItem.Up):
				case (AdjustItem.UpLeft):
				case (AdjustItem.UpRight):
					rectToAdjust.Y += increment;
					break;
			}
			// Up and Down change only the height and Left and Right only the width; every other
			// item, including Center, changes both.
			switch(item) {
				case (AdjustItem.Up):
				case (AdjustItem.Down):
					break;
				default:
					rectToAdjust.Width -= increment;
					break;
			}
			switch(item) {
				case (AdjustItem.Left):
				case (AdjustItem.Right):
					break;
				default:
					rectToAdjust.Height -= increment;
					break;
			}
		}
		
		/// <summary>
		/// Determines if the TV can be enlarged in the specfied direction.
		/// </summary>
		/// <param name="item">The direction to test.</param>
		/// <returns>True if the TV can be enlarged in the specified direction, false otherwise.</returns>
		public bool CanExpand(AdjustItem item) {
			if (TVAdjustable) {
				Rectangle rectToEnlarge = mNewDisplayRect;
				Expand(ref rectToEnlarge, item);
				return IsRectangleValid(rectToEnlarge);
			}
			return false;
		}

		/// <summary>
		/// Enlarged the TV in the specified direction.
		/// </summary>
		/// <param name="item">The direction to enlarged the TV in.</param>
		public void Expand(AdjustItem item) {
			if (TVAdjustable) {
				Expand(ref mNewDisplayRect, item);
				ApplyChanges();
			}
		}

		private void Expand(ref Rectangle rectToEnlarge, AdjustItem item) {
			int increment = Increment;

			switch(item) {
				case (AdjustItem.Left):
				case (AdjustItem.DownLeft):
				case (AdjustItem.UpLeft):
					rectToEnlarge.X -= increment;
					break;
			}
			switch(item) {
				case (AdjustItem.Up):
				case (AdjustItem.UpLeft):
				case (AdjustItem.UpRight):
					rectToEnlarge.Y -= increment;
					break;
			}
			// Mirrors Shrink: the left or top edge moves outward, and the size grows by the same
			// step.
			switch(item) {
				case (AdjustItem.Up):
				case (AdjustItem.Down):
					break;
				default:
					rectToEnlarge.Width += increment;
					break;
			}
			switch(item) {
				case (AdjustItem.Left):
				case (AdjustItem.Right):
					break;
				default:
					rectToEnlarge.Height += increment;
					break;
			}
		}

		/// <summary>
		/// Default override of <see cref="ApplyChanges(Boolean)"/>.
		/// </summary>
		/// <returns>see <see cref="ApplyChanges(Boolean)"/></returns>
		public bool ApplyChanges() {
			return ApplyChanges(false);
		}
		
		/// <summary>
		/// Determine if the TV can use large or small increments to increase/decrease TV size
		/// </summary>
		private int Increment {
			get {
				if (FineTunning)
					return mSmallIncrement;

				return mLargeIncrement;
			}
		}

		/// <summary>
		/// Applies the TVAdjust changes to the display object.
		/// </summary>
		/// <param name="bOverrideDefault">True to make the applied values the new defaults.</param>
		/// <returns>True if the change were successfull, false otherwise.</returns>
		public bool ApplyChanges(bool bOverrideDefault) {
			bool success = false;
			if (TVAdjustable) {
				// With overscan on, the display rectangle is not sent; overscan takes precedence
				// over the rectangle.
				if (mNewOverScan) {
					mTVAdjust.Overscan = mNewOverScan;
				}else {
					mTVAdjust.Overscan = false;
					mTVAdjust.DisplayRect = mNewDisplayRect;
				}
				// Applied synchronously through the applier, which calls back into mTVAdjust
				// through IApplicable.
				success = Applier.Apply(mSender, this);
				// Re-reads what the driver actually accepted so New reflects the hardware, which
				// may have clamped the request.
				if (mNewOverScan) {
					mNewOverScan = mTVAdjust.Overscan;
				}else {
					mNewDisplayRect = mTVAdjust.DisplayRect;
				}
				// Only a successful apply with bOverrideDefault set commits New as the default.
				if (success && bOverrideDefault) {
					if (mNewOverScan) {
						mOldOverScan = mNewOverScan;
					}else {
						mOldOverScan = false;
						mOldDisplayRect = mNewDisplayRect;
					}
					return success;
				}
			}
			return success;
		}
		/// <summary>
		/// Resets the TV back to default (i.e. cancel changes since ApplyChanges
		/// was last called).
		/// </summary>
		/// <returns>True if the reset is successful, false otherwise.</returns>
		public bool ResetChanges() {
			bool success = false;
			if (TVAdjustable) {
				if (mOldOverScan) {
					mTVAdjust.Overscan = mOldOverScan;
				}else {
					mTVAdjust.Overscan = false;
					mTVAdjust.DisplayRect = mOldDisplayRect;
				}
				// Writes the old state to the hardware and then re-reads it, the same way
				// ApplyChanges does.
				success = Applier.Apply(mSender, this);
				if (mOldOverScan) {
					mNewOverScan = mTVAdjust.Overscan;
				}else {
					mNewDisplayRect = mTVAdjust.DisplayRect;
				}
				// After a successful reset, New is forced to equal Old so Dirty becomes false.
				if (success) {
					if (mOldOverScan) {
						mNewOverScan = mOldOverScan;
					}else {
						mNewOverScan = false;
						mNewDisplayRect = mOldDisplayRect;
					}
				}
			}
			return success;
		}

		private bool IsRectangleValid(Rectangle rectToApply) {
			// The rectangle must lie entirely inside the bounding rectangle; any part outside
			// shrinks the intersection.
			Rectangle commonRect = Rectangle.Intersect(rectToApply, mBoundingRect);
			if (commonRect.Width < rectToApply.Width ||
				commonRect.Height < rectToApply.Height) {
				// Can't move outside of the bounding rectangle.
				return false;
			}
			// Only the size counts for the inner check: the rectangle is placed at the origin and
			// must fully cover the inner rectangle.
			Rectangle adjustRect = Rectangle.FromLTRB(0, 0, rectToApply.Width, rectToApply.Height);
			commonRect = Rectangle.Intersect(adjustRect, mInnerRect);
			if (commonRect.Width < mInnerRect.Width ||
				commonRect.Height < mInnerRect.Height) {
				// Can't move outside of the inner rectangle.
				return false;
			}
			return true;
		}

		#region Accessors

		/// <summary>
		/// Determines if the output supports overscan.
		/// If yes, it is recomended to use it .
		/// </summary>
		public bool OverScan {
			set {
				if (TVAdjustable) {
					// A non-adjustable output ignores the request silently rather than throwing.
					if (mTVAdjust.IsAdjustable(TVAdjustAttribute.Overscan)) {
						mNewOverScan = value;		
						ApplyChanges();
					}
				}
			}
			get {
				return (TVAdjustable && mNewOverScan);;
			}
		}

		/// <summary>
		/// To know if it is necessary to save TV changes 
		/// </summary>
		public bool Dirty {
			get {
				// With overscan on, a difference in the rectangle does not count as dirty, since
				// the rectangle is not applied.
				if (mNewOverScan) {
					return (mOldOverScan != mNewOverScan);
				}else {
					return (mOldOverScan != mNewOverScan) || 
						   (!mOldDisplayRect.Equals(mNewDisplayRect));
				}
			}
		}
		/// <summary>
		/// To know if the TV is adjusted.
		/// </summary>
		public bool Adjust {
			get {
				return (TVAdjustable && mTVAdjust.Active);
			}
			set {
				if (TVAdjustable) {
					mTVAdjust.Active = value;
					// Turning the feature on or off goes through a prompted apply instead of the
					// direct Apply used for attribute changes.
					Applier.PromptAndApply(mSender, this);
				}
			}
		}
		
		/// <summary>
		/// To Know if a TV is associated to the Adjuster
		/// </summary>
		public bool TVAdjustable {
			get {
				return (mTVAdjust != null);
			}
		}

		#endregion

		#region Events redirection to TVAdjust

		/// <summary>
		/// <see cref="ITVAdjust.TVAdjustChanged"/>
		/// </summary>
		public event FeatureChangeHandler TVAdjustChanged {
			add {
				// Throws NullReferenceException when no TV is associated, since mTVAdjust is then
				// null.
				mTVAdjust.TVAdjustChanged += value;
			}
			remove {
				mTVAdjust.TVAdjustChanged -= value;
			}
		}

		#endregion
		
		#region IApplicable members.
		
		IStateApplier IApplicable.StateApplier {
			get {
				// The adjuster only forwards to the wrapped feature so Applier can treat it as the
				// applicable object.
				return ((IApplicable) mTVAdjust).StateApplier;
			}
		}
		
		IAttributesApplier[] IApplicable.AttributesAppliers {
			get {
				return ((IApplicable) mTVAdjust).AttributesAppliers;
			}
		}

		/// <summary>
		/// <see cref="IApplicable.OnCompletion"/>
		/// </summary>
		void IApplicable.OnCompletion(object sender, bool stateApplied, bool attributesApplied) {
			((IApplicable) mTVAdjust).OnCompletion(sender, stateApplied, attributesApplied);
		}

		#endregion
	}
}
