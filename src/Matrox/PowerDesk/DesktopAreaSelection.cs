using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Win32 = Matrox.PowerDesk.Win32Wrapper.Win32;
using System.Windows.Forms;
namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for DesktopAreaSelection.
	/// </summary>
	public partial class DesktopAreaSelection : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		
		// Graphics contexts
		private Graphics	mScreen				= null;
		private Graphics	mBackGround			= null;
		private Graphics	mForeGround			= null;

		// Images
		private Bitmap		mBackGroundImage	= null;
		private Bitmap		mForeGroundImage	= null;
		private Bitmap		mResultImage		= null;

		// UI resources
		private Brush		mZoneFillBrush		= null;
		private Pen			mZoneBorderPen		= null;
		private ToolTip		mToolTip			= null;

		// GUI feedback stuff
		private Point		mMouseDownPoint		= new Point();
		private bool		mIsButtonDown		= false;
		private bool		mIsFullScreenMode	= false;
		private bool		mIsMouseDown		= false;
		private bool		mFirstPaint			= false;
		private Rectangle	mPreviousZone		= new Rectangle();
		private Rectangle	mCurrentZone		= new Rectangle();
		private Rectangle	mOldClip			= Rectangle.Empty;
		private Rectangle	mDisplayArea		= Rectangle.Empty;

		// Aspect ratio of display area being captured.
		// This is used when the user holds Ctrl to keep the aspect ratio of the capture area.
		private float		mScreenAspectRatio	= 4.0f / 3.0f;
		
		// Cursor
		private Cursor		mCapturingCursor	= null;

		public DesktopAreaSelection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( mBackGroundImage != null )
				{
					mBackGroundImage.Dispose();
					mBackGroundImage = null;
				}
				if( mForeGroundImage != null )
				{
					mForeGroundImage.Dispose();
					mForeGroundImage = null;
				}
				if( mZoneFillBrush != null )
				{
					mZoneFillBrush.Dispose();
					mZoneFillBrush = null;
				}
				if( mZoneBorderPen != null )
				{
					mZoneBorderPen.Dispose();
					mZoneBorderPen = null;
				}

				if( mCapturingCursor != null )
				{
					mCapturingCursor.Dispose();
					mCapturingCursor = null;
				}

				if( components != null )
				{
					components.Dispose();
				}
				if( mScreen != null )
				{
					mScreen.Dispose();
				}
				if( mBackGround != null )
				{
					mBackGround.Dispose();
				}
				if( mForeGround != null )
				{
					mForeGround.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Matrox.PowerDesk.DesktopAreaSelection));
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScale = false;
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.ControlBox = false;
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "DesktopAreaSelection";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.TopMost = true;
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DesktopAreaSelection_KeyDown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DesktopAreaSelection_MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DesktopAreaSelection_MouseUp);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DesktopAreaSelection_KeyUp);
			this.VisibleChanged += new System.EventHandler(this.DesktopAreaSelection_VisibleChanged);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DesktopAreaSelection_MouseMove);
		}
		#endregion
		/// <summary>
		/// The form paints only from its captured bitmaps, so background erasing is suppressed to
		/// avoid flashing a solid colour over the frozen desktop copy.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//we don't want the form to paint any background
		}
		/// <summary>
		/// The drag anchor comes from the live cursor position converted to client coordinates, the
		/// same conversion used for the other corner, so both corners share one coordinate space.
		/// </summary>
		private void DesktopAreaSelection_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Left)
			{
				mIsMouseDown = true;
				mMouseDownPoint = this.PointToClient( System.Windows.Forms.Control.MousePosition );
				// Tooltip is switched off for the rest of the drag so it cannot cover the zone
				// being drawn.
				mToolTip.Active = false;
			}
		}

		private void DesktopAreaSelection_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (mIsMouseDown)
				{
					UpdateDisplay();
				}
			}
		}

		private void DesktopAreaSelection_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				//desactivate the resize flag
				mIsMouseDown = false;

				// Get the current mouse position
				Point currentPoint = this.PointToClient( System.Windows.Forms.Control.MousePosition );

				// Keep aspect ratio of area, if requested
				if ( mIsFullScreenMode )
				{
					// The zone is recomputed from the release point, so SelectedArea matches it
					// even if no MouseMove arrived after the last drag step.
					mCurrentZone = MakeFixedRatioZone( mMouseDownPoint, currentPoint );
				}
				else
				{
					mCurrentZone = MakeZone( mMouseDownPoint, currentPoint );
				}

				// Create result image
				if ( mFirstPaint )
				{
					// This constructor only provides a bitmap of the zone's size; DrawImage then
					// covers it with the zone's unscaled pixels from the background. Without
					// mFirstPaint no image is made and SelectedImage returns null.
					mResultImage = new Bitmap( mBackGroundImage, mCurrentZone.Width, mCurrentZone.Height );
					Graphics mResultImageGraphics = Graphics.FromImage( mResultImage );
					mResultImageGraphics.DrawImage( 
						mBackGroundImage, 
						0, 
						0, 
						mCurrentZone, 
						GraphicsUnit.Pixel 
						);
					mResultImageGraphics.Dispose();
				}

				// Copy original captured picture to result area
				mScreen.DrawImage( mBackGroundImage, 0, 0 );

				// Close window
				this.Close();
			}
		}

		/// <summary>
		/// Releasing Ctrl drops fixed-ratio mode, and an active drag is redrawn at once so the zone
		/// returns to a free shape without waiting for a mouse move.
		/// </summary>
		private void DesktopAreaSelection_KeyUp(object p, System.Windows.Forms.KeyEventArgs e)
		{
			if ( ! e.Control )
			{
				mIsFullScreenMode = false;
				mIsButtonDown = false;

				if (mIsMouseDown)
				{
					UpdateDisplay();
				}
			}
		}

		/// <summary>
		/// Draws the overlay into the off-screen foreground, then copies only the changed region to
		/// the screen. The foreground is reset from the background first, so the translucent fill
		/// never blends with the previous frame's fill.
		/// </summary>
		private void UpdateDisplay()
		{
			// redraw original captured picture
			mForeGround.DrawImage( mBackGroundImage, 0, 0 );
				
			Point currentPoint = this.PointToClient( System.Windows.Forms.Control.MousePosition );
				
			// Make sure from now on that when we fill the rectangles
			// they cannot overlap. otherwise when it is filled with
			// alpha blending it won't be the right color.
			Rectangle oldCurrentZone = new Rectangle( mPreviousZone.Location, mPreviousZone.Size );

			// Keep aspect ratio of area, if requested
			if ( mIsFullScreenMode )
			{
				mCurrentZone = MakeFixedRatioZone( mMouseDownPoint, currentPoint );
			}
			else
			{
				mCurrentZone = MakeZone( mMouseDownPoint, currentPoint );
			}

			// Zone grown by the pen width on each side. Example: pen 3 and a zone at (10,10) of
			// 20x20 give (7,7) of 25x25. The next call repaints this area to erase the old
			// outline.
			mPreviousZone.X = mCurrentZone.X - (int)mZoneBorderPen.Width;
			mPreviousZone.Y = mCurrentZone.Y - (int)mZoneBorderPen.Width;
			mPreviousZone.Width = mCurrentZone.Width - 1 + (int)mZoneBorderPen.Width * 2;
			mPreviousZone.Height = mCurrentZone.Height - 1 + (int)mZoneBorderPen.Width * 2;
				
			// The outline starts one pixel outside the zone and the pen is outset, so the border
			// surrounds the fill instead of covering captured pixels.
			mForeGround.DrawRectangle( 
				mZoneBorderPen, 
				mCurrentZone.X - 1,
				mCurrentZone.Y - 1,
				mCurrentZone.Width + 1, 
				mCurrentZone.Height + 1
				);
			mForeGround.FillRectangle(
				mZoneFillBrush, 
				mCurrentZone.X, 
				mCurrentZone.Y, 
				mCurrentZone.Width,
				mCurrentZone.Height
				);

			// Compute area that needs to be updated
			Rectangle updatedArea;
			// First update
			if (oldCurrentZone.IsEmpty) 
			{
				updatedArea=mPreviousZone;
			}
			else
			{
				updatedArea=Rectangle.Union(mPreviousZone,oldCurrentZone);
			}
			// One extra row and column so the last pixels of the outline are repainted too.
			updatedArea.Height+=1;
			updatedArea.Width+=1; 
			// Source and destination use the same rectangle because the foreground bitmap is the
			// size of the form, both in client coordinates.
			mScreen.DrawImage(
				mForeGroundImage,
				updatedArea.X,
				updatedArea.Y,
				updatedArea,
				GraphicsUnit.Pixel
				);

			if ( mIsFullScreenMode )
			{
				// In fixed-ratio mode the cursor is pulled onto the zone, so the pointer stays on
				// the corner being dragged.
				Point actualMousePosition=ConstrainPointOnZone(currentPoint, mCurrentZone);
				if (actualMousePosition.X!=currentPoint.X||actualMousePosition.Y!=currentPoint.Y)
				{
					actualMousePosition=PointToScreen(actualMousePosition);
					System.Windows.Forms.Cursor.Position=actualMousePosition;
				}
			}
		}

		/// <summary>
		/// Orders the corners whatever the drag direction; the +1 makes both end pixels inclusive,
		/// so a click without movement gives a 1x1 zone and never an empty one. Example: start
		/// (5,5), stop (2,8) give left 2, top 5, right 6, bottom 9, a 4x4 zone.
		/// </summary>
		private Rectangle MakeZone( Point start, Point stop)
		{
			Rectangle newZone = new Rectangle();

			int left=0,right=0,top=0,bottom=0;

			if (stop.X > start.X)
			{
				left = start.X;
				right = stop.X;
			} 
			else
			{
				left = stop.X;
				right = start.X;
			}
			if (stop.Y > start.Y)
			{
				top = start.Y;
				bottom = stop.Y;
			}
			else
			{
				top = stop.Y;
				bottom = start.Y;
			}

			bottom += 1;
			right += 1;

			newZone = Rectangle.FromLTRB(left,top,right,bottom);

			return newZone;
		}
		/// <summary>
		/// Keeps width/height at mScreenAspectRatio, anchored at the start corner. A wide drag
		/// derives height from width, otherwise width from height. If the result leaves the client
		/// area, the clipped side is fixed and the other side recomputed from it. Example: ratio
		/// 4/3 and a 400x100 drag give 400x300.
		/// </summary>
		private Rectangle MakeFixedRatioZone( Point userStart, Point userStop)
		{
			Rectangle initialZone = MakeZone(userStart,userStop);
			Rectangle newRatioZone;
			bool fixedRatioZoneOut=false;
			int left=0,right=0,top=0,bottom=0;
			// MakeZone gives a height of at least 1, so this division never divides by zero.
			if (mScreenAspectRatio<=((float)initialZone.Width/(float)initialZone.Height))
			{
				left=initialZone.Left;
				right=initialZone.Right;
				if (userStop.Y>userStart.Y)
				{
					top=initialZone.Top;
					// The int cast truncates, so the ratio can be off by less than one pixel.
					bottom=initialZone.Top+(int)(initialZone.Width*(float)(1/mScreenAspectRatio));
				}
				else
				{
					bottom=initialZone.Bottom;
					top=initialZone.Bottom-(int)(initialZone.Width*(float)(1/mScreenAspectRatio));
				}
				// We need to check if the fixed ratio zone is out of the form
				if (bottom>ClientRectangle.Bottom)
				{
					bottom=ClientRectangle.Bottom;
					fixedRatioZoneOut=true;
				}
				if (top<ClientRectangle.Top)
				{
					top=ClientRectangle.Top;
					fixedRatioZoneOut=true;
				}
				if (fixedRatioZoneOut)
				{
					if (userStop.X>userStart.X)
					{
						right=initialZone.Left+(int)((bottom-top)*mScreenAspectRatio);
					}
					else
					{
						left=initialZone.Right-(int)((bottom-top)*mScreenAspectRatio);
					}
				}
			}
			else
			{
				top=initialZone.Top;
				bottom=initialZone.Bottom;
				if (userStop.X>userStart.X)
				{
					left=initialZone.Left;
					right=initialZone.Left+(int)(initialZone.Height*mScreenAspectRatio);
				}
				else
				{
					right=initialZone.Right;
					left=initialZone.Right-(int)(initialZone.Height*mScreenAspectRatio);
				}
				if (left<ClientRectangle.Left)
				{
					left=ClientRectangle.Left;
					fixedRatioZoneOut=true;
				}

				if (right>ClientRectangle.Right)
				{
					right=ClientRectangle.Right;
					fixedRatioZoneOut=true;
				}
				if (fixedRatioZoneOut)
				{
					if (userStop.Y>userStart.Y)
					{
						bottom=initialZone.Top+(int)((right-left)*(float)(1/mScreenAspectRatio));
					}
					else
					{
						top=initialZone.Bottom-(int)((right-left)*(float)(1/mScreenAspectRatio));
					}
				}
			}
			newRatioZone=Rectangle.FromLTRB(left,top,right,bottom);
			return newRatioZone;
		}

		private Point ConstrainPointOnZone(Point point,Rectangle zone)
			// We need to compute where would be the mouse if it was constrained on the current frame
		{
			Point newPoint=new Point(0,0);
			newPoint.X=point.X;
			newPoint.Y=point.Y;
			if(point.X<zone.Left)
			{
				newPoint.X=zone.Left;
			}
			if(point.X>zone.Right)
			{
				newPoint.X=zone.Right;
			}
			if(point.Y<zone.Top)
			{
				newPoint.Y=zone.Top;
			}
			if(newPoint.Y>zone.Bottom)
			{
				newPoint.Y=zone.Bottom;
			}
			return newPoint;
		}

		/// <summary>
		/// On show, the form covers mDisplayArea, snapshots it, prepares the overlay and confines
		/// the cursor to it; on hide, the saved clip is restored.
		/// </summary>
		private void DesktopAreaSelection_VisibleChanged(object sender, System.EventArgs e)
		{
			if (this.Visible)
			{
				//change the cursor to sand clock
				this.Cursor=Cursors.WaitCursor;

				//have to change the size of the window
				this.Size=mDisplayArea.Size;

				//have to change its location
				this.Location=mDisplayArea.Location;

				//get screen graphic
				mScreen = Graphics.FromHwnd( this.Handle );

				//create the background image
				mBackGroundImage = new Bitmap(mDisplayArea.Width,mDisplayArea.Height,mScreen);
				
				//transfer image
				mBackGround = Graphics.FromImage( mBackGroundImage );
				
				//get desktop
				IntPtr mScreenDC = mScreen.GetHdc();
				IntPtr mBackGroundDC = mBackGround.GetHdc();
				Win32.BitBlt(mBackGroundDC,
					0,
					0,
					mBackGroundImage.Width,
					mBackGroundImage.Height,
					mScreenDC,
					0,
					0,
					(int)Win32.TernaryRasterOp.SRCCOPY);
				// Both HDCs must be released before these Graphics objects are used again; GDI+
				// calls on a Graphics fail while its HDC is held.
				mScreen.ReleaseHdc(mScreenDC);
				mBackGround.ReleaseHdc(mBackGroundDC);
		
				//we have to correct for an opengl mode where the screenshot shows desktop transparency
				if (mBackGroundImage.PixelFormat.Equals( System.Drawing.Imaging.PixelFormat.Format32bppPArgb) ||
					mBackGroundImage.PixelFormat.Equals(System.Drawing.Imaging.PixelFormat.Format32bppArgb ))
				{
					//we need to correct the alpha channel 
					//lockbits
					BitmapData mBitmapData = mBackGroundImage.LockBits( 
						new Rectangle( 0, 0, mBackGroundImage.Width, mBackGroundImage.Height ), 
						ImageLockMode.ReadWrite,
						System.Drawing.Imaging.PixelFormat.Format32bppArgb);			

					// Forces every alpha byte to 0xFF so captured pixels draw opaque. The pointer
					// starts at byte 3, the alpha of the first BGRA pixel, steps 4 bytes per pixel
					// and skips any stride padding after each row.
					unsafe
					{
						// Get a pointer to the bitmap data
						byte* p = (byte*)mBitmapData.Scan0.ToPointer() + 3;
						// Get the width and height in pixels
						int width = mBitmapData.Width;
						int height = mBitmapData.Height;
						// Compute the size in bytes of the pixels of each line in the buffer
						int byteWidth = width * 4;
						// Compute the remaining number of bytes in the line after the last pixel 
						int strideOffset = mBitmapData.Stride - byteWidth;
						//change the alpha channel
						for ( int i = 0 ; i < height ; ++i )
						{
							for ( int j = 0 ; j < width ; ++j )
							{
								*p = 0xFF;
								p += 4;
							}
							p += strideOffset;
						}
					}

					mBackGroundImage.UnlockBits( mBitmapData );
				}

				// The overlay is drawn on a copy, so the background always keeps the untouched
				// capture that UpdateDisplay restores from.
				mForeGroundImage = (Bitmap)mBackGroundImage.Clone();
				mForeGround = Graphics.FromImage( mForeGroundImage );

				mZoneFillBrush = new SolidBrush( Color.FromArgb( 100, Color.LightBlue ) );
				// UpdateDisplay's margin arithmetic uses this pen width of 3.
				mZoneBorderPen = new Pen( Color.FromArgb( 200, Color.DarkBlue ), 3.0f );
				mZoneBorderPen.Alignment = PenAlignment.Outset;

				// Use custom cursor
				this.Cursor = mCapturingCursor;

				//save old clip and set new one
				mOldClip=System.Windows.Forms.Cursor.Clip;
				// The previous clip is saved so hiding the form can restore it; an empty saved
				// clip is not restored.
				System.Windows.Forms.Cursor.Clip=mDisplayArea;

				//can now show tool tips
				mToolTip.Active=true;
			}
			else
			{
				//restore old clip
				if(!mOldClip.IsEmpty)
				{
					System.Windows.Forms.Cursor.Clip=mOldClip;
				}

				//we can no longer show tool tips
				mToolTip.Active = false;
			}
		}
		#region Accessors


		/// <summary>
		/// mResultImage is not disposed with the form; whoever reads it owns it. It is null until a
		/// selection completes.
		/// </summary>
		public Image SelectedImage
		{
			get
			{
				return mResultImage;
			}
		}
		/// <summary>
		/// In client coordinates of this form, with both end pixels included.
		/// </summary>
		public Rectangle SelectedArea
		{
			get
			{
				return mCurrentZone;
			}
		}
		#endregion
	}
}
