using Matrox.PowerDesk.Win32Wrapper;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for FormDesktopAreaSelection.
	/// </summary>
	public partial class FormDesktopAreaSelection : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components=null;

		// graphics objects
		private Graphics         mBackupRegionGraphic  = null;
		private Graphics         mRealRegionGraphic    = null;
		private Graphics         mWorkingRegionGraphic = null;
		private Bitmap           mBackupBitmap         = null;
		private Bitmap           mWorkingBitmap        = null;
		private Bitmap           mSelectedBitmap       = null;
		
		// ressources
		private Brush            mBrush  = null;
		private Pen              mPen    = null;

		// misc
		private ToolTip          mToolTip              = null;
		private Point            mMouseOrigin          = new Point();
		private bool             mPreserveSelectionImage = false;
		private bool             mIsDragging           = false;
		private bool             mControlIsPressed     = false;
		private bool             mControlIsAlreadyPressed = false;
		private Rectangle        mSelectionRectangle   = new Rectangle();	// Used to refresh only the selected region
		private Rectangle        mSource               = new Rectangle();
		private Rectangle        mOriginClipCursor     = new Rectangle();
		private Rectangle        mSelectableArea       = new Rectangle();
		private float            mAspectRatio          = 0;				//width/height. For aspect ratio when using ctrl key
		private Cursor mSelCursor = null;

		/// <summary>
		/// mSelectedBitmap is not released here, so SelectedImage stays usable after the form is
		/// closed and disposed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// clean up allocated stuff
				if( mBackupBitmap != null ) { mBackupBitmap.Dispose(); mBackupBitmap = null; }
				if( mWorkingBitmap != null ) { mWorkingBitmap.Dispose(); mWorkingBitmap = null; }
				if( mBrush != null ) { mBrush.Dispose(); mBrush = null; }
				if( mPen != null ) { mPen.Dispose(); mPen = null; }
				if( mSelCursor != null ) { this.mSelCursor.Dispose(); mSelCursor = null; }

				if(components != null)
				{
					components.Dispose();
				}

				// dispose used graphics
				if( mRealRegionGraphic != null ) { mRealRegionGraphic.Dispose(); }
				if( mBackupRegionGraphic != null ) { mBackupRegionGraphic.Dispose(); }
				if( mWorkingRegionGraphic != null ) { mWorkingRegionGraphic.Dispose(); }
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// Form
			// 
			this.AutoScale			= false;
			this.AutoScaleBaseSize	= new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DesktopAreaSelection";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			
			this.Text = "DesktopAreaSelection";
			this.TopMost = true;
			

			// events callback
			this.KeyDown += new KeyEventHandler(this.FormDesktopAreaSelection_KeyDown);
			this.MouseDown += new MouseEventHandler(this.FormDesktopAreaSelection_MouseDown);
			this.MouseUp += new MouseEventHandler(this.FormDesktopAreaSelection_MouseUp);
			this.KeyUp += new KeyEventHandler(this.FormDesktopAreaSelection_KeyUp);
			this.VisibleChanged += new EventHandler(this.FormDesktopAreaSelection_VisibleChanged);
			this.MouseMove += new MouseEventHandler(this.FormDesktopAreaSelection_MouseMove);
		}
		#endregion

		/// <summary>
		/// Left empty so the form never paints its back color. Every visible pixel comes from the
		/// snapshot drawn through mRealRegionGraphic.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// override functionnality
		}

		private void FormDesktopAreaSelection_MouseDown(object sender, MouseEventArgs e)
		{
			if( e.Button == MouseButtons.Left )
			{
				mIsDragging = true;
				// mMouseOrigin and every rectangle built from it are in client coordinates.
				// SelectedArea turns them into screen coordinates.
				mMouseOrigin = PointToClient( Control.MousePosition );
				// no tooltip when selecting an area
				mToolTip.Active = false;
			}
		}

		private void FormDesktopAreaSelection_MouseMove(object sender, MouseEventArgs e)
		{
			if( e.Button == MouseButtons.Left )
			{
				if( mIsDragging )
				{
					// the the end point of the selection rectangle
					DisplaySelectionRectangle();
				}
			}
		}

		private void FormDesktopAreaSelection_MouseUp(object sender, MouseEventArgs e)
		{
			if( e.Button == MouseButtons.Left )
			{
				mIsDragging = false;

				// finish the drag and drop operation and fetch the selected image
				Point mouseup = PointToClient( Control.MousePosition );
				// This is the same choice DisplaySelectionRectangle makes, so the area captured
				// matches the last rectangle drawn.
				if( mControlIsPressed )
				{
					mSource = CalculateFixedAspectSourceRect( mMouseOrigin, mouseup );
				}
				else
				{
					mSource = CalculateSourceRect( mMouseOrigin, mouseup );
				}

				// The image is copied only when asked for. Otherwise mSelectedBitmap keeps
				// whatever value it had before.
				if( mPreserveSelectionImage )
				{
					mSelectedBitmap = new Bitmap( mBackupBitmap, mSource.Width, mSource.Height );
					Graphics selectionGraphics = Graphics.FromImage( mSelectedBitmap );
					selectionGraphics.DrawImage( mBackupBitmap, 0, 0, mSource, GraphicsUnit.Pixel );
					selectionGraphics.Dispose();
				}
				
				// we need to refresh one more time the desktop
				mRealRegionGraphic.DrawImage( mBackupBitmap, 0, 0 );
				Close();
			}
		}

		private void FormDesktopAreaSelection_KeyUp(object sender, KeyEventArgs e)
		{
			// When Control is released, aspect mode ends and the rectangle is redrawn at once,
			// without waiting for the next mouse move.
			if( !e.Control )
			{
				mControlIsPressed = false;
				mControlIsAlreadyPressed = false;
				if( mIsDragging ){DisplaySelectionRectangle();}
			}
		}

		/// <summary>
		/// The overlay is drawn off-screen into mWorkingBitmap, starting from the clean backup each
		/// time. Only the union of the old and new rectangles is copied to the form, which erases
		/// the previous outline without redrawing the whole area.
		/// </summary>
		private void DisplaySelectionRectangle()
		{
			// erase previous selection rectangle and start from the original image backup
			mWorkingRegionGraphic.DrawImage( mBackupBitmap, 0, 0 );

			Point mouseup = PointToClient( Control.MousePosition );

			// create region where to invalidate the visible region
			Rectangle invalidRegion = new Rectangle( mSelectionRectangle.Location, mSelectionRectangle.Size );

			if( mControlIsPressed )
			{
				mSource = CalculateFixedAspectSourceRect( mMouseOrigin, mouseup );
			}
			else
			{
				mSource = CalculateSourceRect( mMouseOrigin, mouseup );
			}

			// make the new rectangle size include the border which are outside
			// of the selectable area
			mSelectionRectangle.X	  = mSource.X - (int)mPen.Width;
			mSelectionRectangle.Y	  = mSource.Y - (int)mPen.Width;
			mSelectionRectangle.Width = mSource.Width-1 + (int)mPen.Width*2;
			mSelectionRectangle.Height= mSource.Height-1 + (int)mPen.Width*2;
			
			mWorkingRegionGraphic.DrawRectangle( mPen, mSource.X-1, mSource.Y-1, mSource.Width+1, mSource.Height+1 );
			mWorkingRegionGraphic.FillRectangle( mBrush, mSource.X, mSource.Y, mSource.Width, mSource.Height );
			
			Rectangle visibleRegion;

			// On the first move mSelectionRectangle is still empty, so only the new rectangle is
			// copied.
			if( invalidRegion.IsEmpty )
			{
				visibleRegion = mSelectionRectangle;
			}
			else
			{
				visibleRegion = Rectangle.Union( mSelectionRectangle, invalidRegion );
				
			}
			// increment the visible rectangle to account for the not selectable areas
			// of the form
			visibleRegion.Height += 1;
			visibleRegion.Width  += 1;

			mRealRegionGraphic.DrawImage( mWorkingBitmap, visibleRegion.X, visibleRegion.Y, 
											visibleRegion, GraphicsUnit.Pixel );

			// In aspect mode the pointer is pulled onto the constrained rectangle so it stays on
			// the drawn corner. The inequality check skips the move when the pointer is already
			// there.
			if( mControlIsPressed )
			{
				Point newCursorLocation = CalculateNewCursorPosition( mouseup, mSource );

				if( (newCursorLocation.X != mouseup.X) || (newCursorLocation.Y != mouseup.Y) )
				{
					// has to be put in the screen space
					newCursorLocation = PointToScreen( newCursorLocation );
					Cursor.Position = newCursorLocation;
				}
			}
		}

		/// <summary>
		/// Builds the rectangle from two corners in any drag direction. Right and bottom are bumped
		/// by one so both points lie inside it. For example, origin (10,10) and end (4,7) give LTRB
		/// (4,7,11,11), a 7x4 rectangle. A click without any move gives 1x1.
		/// </summary>
		private Rectangle CalculateSourceRect( Point origin, Point ending )
		{
			Rectangle rect;

			int left = 0;
			int right = 0;
			int bottom = 0;
			int top = 0;

			if( ending.X > origin.X )
			{
				left = origin.X;
				right = ending.X;
			}
			else
			{
				left = ending.X;
				right = origin.X;
			}

			if( ending.Y > origin.Y )
			{
				top = origin.Y;
				bottom = ending.Y;
			}
			else
			{
				top = ending.Y;
				bottom = origin.Y;
			}

			// extend the bottom right corner to make the selection be visible everywhere
			++bottom;
			++right;

			rect = Rectangle.FromLTRB( left, top, right, bottom );

			return rect;
		}

		/// <summary>
		/// Keeps mAspectRatio as width/height. When the drag is relatively wider, the height is
		/// derived from the width; otherwise the width comes from the height. The derived side
		/// grows away from the origin. If it passes ClientRectangle, it is clipped and the other
		/// side is recomputed from the clipped length. Example: ratio 2, drag from top 400, width
		/// 200, client bottom 450. Bottom 500 is clipped to 450, so right becomes left + 50*2 =
		/// left + 100.
		/// </summary>
		private Rectangle CalculateFixedAspectSourceRect( Point origin, Point ending )
		{
			Rectangle selTmp = CalculateSourceRect( origin, ending );
			Rectangle newRect;

			bool rectangleIsResized = false;
			int left = 0;
			int right = 0;
			int bottom = 0;
			int top = 0;

			if( mAspectRatio <= (float)selTmp.Width / selTmp.Height )
			{
				//adjust height
				left = selTmp.Left;
				right = selTmp.Right;

				if( ending.Y > origin.Y )
				{
					top = selTmp.Top;
					bottom = selTmp.Top+(int)(selTmp.Width * (1f/mAspectRatio));
				}
				else
				{
					bottom = selTmp.Bottom;
					top = selTmp.Bottom-(int)(selTmp.Width * (1f/mAspectRatio));
				}

				if( bottom > ClientRectangle.Bottom )
				{
					bottom = ClientRectangle.Bottom;
					rectangleIsResized = true;
				}
				if( top < ClientRectangle.Top )
				{
					top = ClientRectangle.Top;
					rectangleIsResized = true;
				}

				if( rectangleIsResized )
				{
					if( ending.X > origin.X )
					{
						right = selTmp.Left + (int)((bottom-top) * mAspectRatio);
					}
					else
					{
						left = selTmp.Right - (int)((bottom-top) * mAspectRatio);
					}
				}
			}
			else
			{
				// adjust width
				top    = selTmp.Top;
				bottom = selTmp.Bottom;

				if( ending.X > origin.X )
				{
					left = selTmp.Left;
					right = selTmp.Left+(int)(selTmp.Height * mAspectRatio);
				}
				else
				{
					right = selTmp.Right;
					left = selTmp.Right-(int)(selTmp.Height * mAspectRatio);
				}
				
				if( left < ClientRectangle.Left )
				{
					left = ClientRectangle.Left;
					rectangleIsResized = true;
				}
				if( right > ClientRectangle.Right )
				{
					right = ClientRectangle.Right;
					rectangleIsResized = true;
				}

				if( rectangleIsResized )
				{
					if( ending.Y > origin.Y )
					{
						bottom = selTmp.Top + (int)((right-left) * (1f/mAspectRatio));
					}
					else
					{
						top = selTmp.Bottom - (int)((right-left) * (1f/mAspectRatio));
					}
				}
			}
			newRect = Rectangle.FromLTRB( left, top, right, bottom );
			return newRect;
		}

		/// <summary>
		/// Clamps the point onto fixedAspectRect, so the pointer cannot sit beyond the constrained
		/// corner.
		/// </summary>
		private Point CalculateNewCursorPosition( Point ending, Rectangle fixedAspectRect )
		{
			Point newEnding = new Point( 0, 0 );
			newEnding.X = ending.X;
			newEnding.Y = ending.Y;
			if( ending.X < fixedAspectRect.Left )
			{
				newEnding.X = fixedAspectRect.Left;
			}
			if( ending.X > fixedAspectRect.Right )
			{
				newEnding.X = fixedAspectRect.Right;
			}
			if( ending.Y < fixedAspectRect.Top )
			{
				newEnding.Y = fixedAspectRect.Top;
			}
			if( newEnding.Y > fixedAspectRect.Bottom )
			{
				newEnding.Y = fixedAspectRect.Bottom;
			}
			return newEnding;
		}

		/// <summary>
		/// On show, the form is first sized and placed on mSelectableArea, so the snapshot bitmap
		/// and the blit cover exactly the form area.
		/// </summary>
		private void FormDesktopAreaSelection_VisibleChanged(object sender, EventArgs e)
		{
			if( Visible ) // form is about to be shown
			{
				// change cursor to the hourglass while visible=false
				// because as we can see, it's transparent anyway...
				// and the user will be shown that something is happening
				// in the mean time that the backup image is created
				Cursor = System.Windows.Forms.Cursors.WaitCursor;
				
				Size = mSelectableArea.Size;
				Location = mSelectableArea.Location;

				// take the active window snapshot
				mRealRegionGraphic = Graphics.FromHwnd( Handle );
				mBackupBitmap = new Bitmap( mSelectableArea.Width, mSelectableArea.Height, mRealRegionGraphic );
				mBackupRegionGraphic = Graphics.FromImage( mBackupBitmap );

				// here everything becomes a little bit obscur because the goal is to have access to the
				// hwnd handles of the Bitmap & Control objects in creating them by ourselves
				// mRealRegionGraphic.GetHdc() = hdcScreen
				// mBackupRegionGraphic.GetHdc() = hdcBackup
				IntPtr hdcScreen = mRealRegionGraphic.GetHdc();
				IntPtr hdcBackup = mBackupRegionGraphic.GetHdc();

				// get the snapshot
				Win32Gdi.BitBlt( hdcBackup,
					0, 0, 
					mBackupBitmap.Width,
					mBackupBitmap.Height,
					hdcScreen,
					0,0,
					Win32Gdi.ROP_FLAGS.SRCCOPY );
				
				mRealRegionGraphic.ReleaseHdc( hdcScreen );
				mBackupRegionGraphic.ReleaseHdc( hdcBackup );

				// Fix the alpha channel of the bitmap if PixelFormat32bppRGB
				// if the alpha is null, the all bitmap is invisible meaning...
				if( mBackupBitmap.PixelFormat.Equals(PixelFormat.Format32bppRgb) ||
					mBackupBitmap.PixelFormat.Equals(PixelFormat.Format32bppPArgb) )
				{
					BitmapData data;
					
					data = mBackupBitmap.LockBits( new Rectangle( 0, 0, mBackupBitmap.Width, mBackupBitmap.Height ),
												   ImageLockMode.ReadWrite,
												   PixelFormat.Format32bppPArgb );

					unsafe
					{
						byte *pixels = (byte*)data.Scan0.ToPointer();
						// skip the blue value
						++pixels;
						// skip the green value
                        ++pixels;
						//skip the red value
						++pixels;

						int width = data.Width;
						int height = data.Height;
						// byte pixels of a row
						int colBytes = width*4 /*RGBa*/; 
						// number of skipped bytes in one row to go to the next one
						int diffBytes = data.Stride - colBytes;

						for( int row=0; row<height; ++row )
						{
							for( int col=0; col<width; ++col )
							{
								// the alpha value is supposed to be in reference to 255
								*pixels = 255;
								// move the pointer
								pixels += 4;// +BGR
							}
							// skip bytes to the next row
							pixels += diffBytes;
						}
					}
					mBackupBitmap.UnlockBits( data );
				}

				// optimization in flickering when selecting the rect
				// store the desktop screenshot in a secondary bitmap
				// don't forget to clone it, it is important...
				mWorkingBitmap = (Bitmap)mBackupBitmap.Clone();
				mWorkingRegionGraphic = Graphics.FromImage( mWorkingBitmap );

				mBrush = new SolidBrush( Color.FromArgb( 100, Color.LightBlue ) );
				mPen = new Pen( Color.FromArgb( 200, Color.DarkBlue ), 3 );
				// Inset keeps the 3-pixel stroke inside the outline rectangle instead of centered
				// on its edge.
				mPen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
				
				// update the cursor
				Cursor = mSelCursor;
				// and clip it to the widget area
				mOriginClipCursor = Cursor.Clip;
				Cursor.Clip = mSelectableArea;

				// let a tooltip inform the user what to do
				mToolTip.Active = true;
			}
			else
			{
				// restore the cursor
				if( !mOriginClipCursor.IsEmpty )
				{
					Cursor.Clip = mOriginClipCursor;
				}

				mToolTip.Active = false;
			}
		}

		/// <summary>
		/// Offsets the client-space mSource by the form location. With mSelectableArea at (1920,0),
		/// mSource (10,20,50,30) becomes (1930,20,50,30).
		/// </summary>
		public Rectangle SelectedArea
		{
			get
			{
				Rectangle selArea = new Rectangle( mSource.X+mSelectableArea.X,
				                                  mSource.Y+mSelectableArea.Y,
												  mSource.Width, mSource.Height );

				return selArea;
			}
		}

		/// <summary>
		/// Null until a selection finishes with mPreserveSelectionImage set.
		/// </summary>
		public Image SelectedImage
		{
			get { return mSelectedBitmap; }
		}
	}
}
