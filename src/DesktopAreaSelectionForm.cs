public partial class DesktopAreaSelectionForm: System.Windows.Forms.Form
{
	private System.ComponentModel.Container components;
	/// <summary>
	/// Wraps bitmapDesktop and is used only to receive the screen copy when the form becomes
	/// visible.
	/// </summary>
	private System.Drawing.Graphics graphicsDesktop;
	/// <summary>
	/// Draws directly onto the form's window; every visible change is copied through it.
	/// </summary>
	private System.Drawing.Graphics graphicsScreen;
	/// <summary>
	/// Draws into bitmapScreen, the off-screen frame that gets the marquee before the frame is
	/// copied to the window.
	/// </summary>
	private System.Drawing.Graphics graphicsBuffer;
	/// <summary>
	/// Unmodified snapshot of the covered area. It erases old marquees and is the source of the
	/// cropped image.
	/// </summary>
	private System.Drawing.Bitmap bitmapDesktop;
	/// <summary>
	/// Working copy of bitmapDesktop on which the current marquee is drawn.
	/// </summary>
	private System.Drawing.Bitmap bitmapScreen;
	/// <summary>
	/// Cropped selection. It is created only on mouse-up when captureFinished is true and stays
	/// null otherwise.
	/// </summary>
	private System.Drawing.Bitmap bitmapCapture;
	private System.Drawing.Brush brushForegrand;
	private System.Drawing.Pen penMarquee;
	private System.Windows.Forms.ToolTip toolTipModifiedCursor;
	/// <summary>
	/// Client coordinates where the left button went down; one corner of every selection.
	/// </summary>
	private System.Drawing.Point pointStart;
	/// <summary>
	/// When true, releasing the button also copies the selected pixels into bitmapCapture.
	/// </summary>
	private bool captureFinished;
	private bool mouseDowned;
	/// <summary>
	/// While true, the selection keeps lockAspectRatio. Releasing Control clears it.
	/// </summary>
	private bool lockAspect;
	private bool manualLockAspect;
	/// <summary>
	/// Area covered by the last marquee, including the pen width. DrawMarquee repaints the union of
	/// this and the new area.
	/// </summary>
	private System.Drawing.Rectangle lastMarqueeBounds;
	private System.Drawing.Rectangle captureRectangle;
	/// <summary>
	/// Screen rectangle the form covers. Client coordinates become screen coordinates by adding its
	/// origin.
	/// </summary>
	private System.Drawing.Rectangle originalBounds;
	/// <summary>
	/// Cursor clip in force before the form was shown, restored when it hides; it stays empty if
	/// the form was never shown.
	/// </summary>
	private System.Drawing.Rectangle mouseClip;
	/// <summary>
	/// Locked width divided by height; 2.0 means twice as wide as tall.
	/// </summary>
	private float lockAspectRatio;
	private System.Windows.Forms.Cursor selectCursor;

	/// <summary>
	/// bitmapCapture is not disposed here, so the image handed out by SelectedImage stays usable
	/// after the form is gone.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (bitmapDesktop != null)
			{
				bitmapDesktop.Dispose();
				bitmapDesktop = null;
			}
			if (bitmapScreen != null)
			{
				bitmapScreen.Dispose();
				bitmapScreen = null;
			}
			if (brushForegrand != null)
			{
				brushForegrand.Dispose();
				brushForegrand = null;
			}
			if (penMarquee != null)
			{
				penMarquee.Dispose();
				penMarquee = null;
			}
			if (selectCursor != null)
			{
				selectCursor.Dispose();
				selectCursor = null;
			}
			if (components != null)
			{
				components.Dispose();
			}
			// These three Graphics objects exist only after the form has been shown.
			if (graphicsScreen != null)
			{
				graphicsScreen.Dispose();
			}
			if (graphicsDesktop != null)
			{
				graphicsDesktop.Dispose();
			}
			if (graphicsBuffer != null)
			{
				graphicsBuffer.Dispose();
			}
		}
		base.Dispose(disposing);
	}
	private void InitializeComponent()
	{
		this.AutoScale = false;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(292, 266);
		this.ControlBox = false;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "DesktopAreaSelection";
		this.ShowInTaskbar = false;
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.Text = "DesktopAreaSelection";
		this.TopMost = true;
		this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
		this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
		this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
		this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
		this.VisibleChanged += new System.EventHandler(this.OnSelectionFormVisibleChanged);
		this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
	}
	/// <summary>
	/// Left empty so the default background fill never paints over the snapshot drawn on the
	/// window.
	/// </summary>
	protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
	{
	}

	/// <summary>
	/// The start point is read from the live pointer position, not from e.Location, and turned into
	/// client coordinates.
	/// </summary>
	private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		System.Windows.Forms.MouseButtons mouseButton = e.Button;

		if (mouseButton != System.Windows.Forms.MouseButtons.Left)
		{
			return;
		}
		mouseDowned = true;
		pointStart = PointToClient(System.Windows.Forms.Control.MousePosition);
		toolTipModifiedCursor.Active = false;
	}

	/// <summary>
	/// The marquee follows the pointer only while the left button is held after a left press inside
	/// this form.
	/// </summary>
	private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		System.Windows.Forms.MouseButtons mouseButton = e.Button;

		if (mouseButton != System.Windows.Forms.MouseButtons.Left)
		{
			return;
		}
		if (mouseDowned)
		{
			DrawMarquee();
			return;
		}
	}

	/// <summary>
	/// The final rectangle is computed exactly as DrawMarquee computes it, so the saved selection
	/// matches the last marquee shown.
	/// </summary>
	private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		System.Windows.Forms.MouseButtons mouseButton = e.Button;

		if (mouseButton != System.Windows.Forms.MouseButtons.Left)
		{
			return;
		}
		mouseDowned = false;
		System.Drawing.Point pointEnd = PointToClient(System.Windows.Forms.Control.MousePosition);

		if (lockAspect)
		{
			captureRectangle = LockRectangle(pointStart, pointEnd);
		}
		else
		{
			captureRectangle = NormalizedRectangle(pointStart, pointEnd);
		}
		if (captureFinished)
		{
			// The new bitmap has the selection's size. DrawImage then copies the selected source
			// rectangle into it pixel for pixel.
			bitmapCapture = new System.Drawing.Bitmap(bitmapDesktop, captureRectangle.Width, captureRectangle.Height);
			System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmapCapture);

			graphics.DrawImage(bitmapDesktop, 0, 0, captureRectangle, System.Drawing.GraphicsUnit.Pixel);
			graphics.Dispose();
		}
		// Paints the clean snapshot back over the window so no marquee remains visible while the
		// form closes.
		graphicsScreen.DrawImage(bitmapDesktop, 0, 0);
		Close();
	}

	private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// e.Control reflects the modifier state after the release. Dropping Control unlocks the
		// aspect and redraws the marquee freely at once.
		if (!e.Control)
		{
			lockAspect = false;
			manualLockAspect = false;
			if (mouseDowned)
			{
				DrawMarquee();
			}
		}
	}

	/// <summary>
	/// The buffer is first reset to the clean snapshot, so the previous marquee vanishes from it.
	/// The new rectangle is then drawn as an outline plus a translucent fill. Only the union of the
	/// old and new marquee areas is copied to the window, which erases the old marquee there
	/// without repainting the whole form. With a 3-pixel pen, a selection at (10,10) sized 20x20
	/// gives marquee bounds at (7,7) sized 25x25.
	/// </summary>
	private void DrawMarquee()
	{
		graphicsBuffer.DrawImage(bitmapDesktop, 0, 0);

		System.Drawing.Point pointEnd = PointToClient(System.Windows.Forms.Control.MousePosition);
		System.Drawing.Rectangle lastDrawRectangle = new System.Drawing.Rectangle(lastMarqueeBounds.Location, lastMarqueeBounds.Size);

		if (lockAspect)
		{
			captureRectangle = LockRectangle(pointStart, pointEnd);
		}
		else
		{
			captureRectangle = NormalizedRectangle(pointStart, pointEnd);
		}
		lastMarqueeBounds.X = captureRectangle.X - (int) penMarquee.Width;
		lastMarqueeBounds.Y = captureRectangle.Y - (int) penMarquee.Width;
		lastMarqueeBounds.Width = captureRectangle.Width - 1 + (int) penMarquee.Width * 2;
		lastMarqueeBounds.Height = captureRectangle.Height - 1 + (int) penMarquee.Width * 2;
		graphicsBuffer.DrawRectangle(penMarquee, captureRectangle.X - 1, captureRectangle.Y - 1, captureRectangle.Width + 1, captureRectangle.Height + 1);
		graphicsBuffer.FillRectangle(brushForegrand, captureRectangle.X, captureRectangle.Y, captureRectangle.Width, captureRectangle.Height);
		System.Drawing.Rectangle union;

		if (lastDrawRectangle.IsEmpty)
		{
			union = lastMarqueeBounds;
		}
		else
		{
			union = System.Drawing.Rectangle.Union(lastMarqueeBounds, lastDrawRectangle);
		}
		// One extra pixel on each axis takes in the outline's far right and bottom edge.
		union.Height += 1;
		union.Width += 1;
		graphicsScreen.DrawImage(bitmapScreen, union.X, union.Y, union, System.Drawing.GraphicsUnit.Pixel);
		// When locking has cut the rectangle short, the pointer has left it; moving the pointer to
		// the nearest point on the rectangle keeps it on the locked corner.
		if (lockAspect)
		{
			System.Drawing.Point pointOnRectangle = GetPointOnRectangle(pointEnd, captureRectangle);
			if (pointOnRectangle.X != pointEnd.X || pointOnRectangle.Y != pointEnd.Y)
			{
				pointOnRectangle = PointToScreen(pointOnRectangle);
				System.Windows.Forms.Cursor.Position = pointOnRectangle;
			}
		}
	}
	/// <summary>
	/// Orders the two points into left/top and right/bottom and adds 1 to the far edges, so both
	/// points lie inside. For example, (5,8) and (2,3) give left 2, top 3, right 6, bottom 9, which
	/// is 4x6. Equal points give 1x1, so the result is never empty and LockRectangle never divides
	/// by a zero height.
	/// </summary>
	private System.Drawing.Rectangle NormalizedRectangle(System.Drawing.Point first, System.Drawing.Point second)
	{
		System.Drawing.Rectangle result;
		int startX = 0, endX = 0, startY = 0, endY = 0;

		if (second.X > first.X)
		{
			startX = first.X;
			endX = second.X;
		}
		else
		{
			startX = second.X;
			endX = first.X;
		}
		if (second.Y > first.Y)
		{
			startY = first.Y;
			endY = second.Y;
		}
		else
		{
			startY = second.Y;
			endY = first.Y;
		}
		endY ++;
		endX ++;
		result = System.Drawing.Rectangle.FromLTRB(startX, startY, endX, endY);
		return result;
	}
	/// <summary>
	/// If the dragged box is at least as wide as the ratio, its width is kept and the height
	/// becomes width / ratio. Otherwise its height is kept and the width becomes height * ratio.
	/// The derived side grows from the start point in the drag direction. If it crosses the client
	/// area, it is clamped, and the other side is recomputed from the clamped length, again
	/// anchored at the start side. For example, with ratio 2, a 100x30 drag down and right becomes
	/// 100x50 from the same top-left.
	/// </summary>
	private System.Drawing.Rectangle LockRectangle(System.Drawing.Point first, System.Drawing.Point second)
	{
		System.Drawing.Rectangle rect = NormalizedRectangle(first, second);
		System.Drawing.Rectangle result;
		bool isOnBorder = false;
		int left = 0, right = 0, bottom = 0, top = 0;

		if (lockAspectRatio <= (float) rect.Width / rect.Height)
		{
			left = rect.Left;
			right = rect.Right;
			if (second.Y > first.Y)
			{
				top = rect.Top;
				bottom = rect.Top + (int) (rect.Width * (float) (1.0f / lockAspectRatio));
			}
			else
			{
				bottom = rect.Bottom;
				top = rect.Bottom - (int) (rect.Width * (float) (1.0f / lockAspectRatio));
			}
			if (bottom > ClientRectangle.Bottom)
			{
				bottom = ClientRectangle.Bottom;
				isOnBorder = true;
			}
			if (top < ClientRectangle.Top)
			{
				top = ClientRectangle.Top;
				isOnBorder = true;
			}
			if (isOnBorder)
			{
				if (second.X > first.X)
				{
					right = rect.Left + (int) ((bottom - top) * lockAspectRatio);
				}
				else
				{
					left = rect.Right - (int) ((bottom - top) * lockAspectRatio);
				}
			}
		}
		else
		{
			top = rect.Top;
			bottom = rect.Bottom;
			if (second.X > first.X)
			{
				left = rect.Left;
				right = rect.Left + (int) (rect.Height * lockAspectRatio);
			}
			else
			{
				right = rect.Right;
				left = rect.Right - (int) (rect.Height * lockAspectRatio);
			}
			if (left < ClientRectangle.Left)
			{
				left = ClientRectangle.Left;
				isOnBorder = true;
			}
			if (right > ClientRectangle.Right)
			{
				right = ClientRectangle.Right;
				isOnBorder = true;
			}
			if (isOnBorder)
			{
				if (second.Y > first.Y)
				{
					bottom = rect.Top + (int) ((right - left) * (float) (1.0f / lockAspectRatio));
				}
				else
				{
					top = rect.Bottom - (int) ((right - left) * (float) (1.0f / lockAspectRatio));
				}
			}
		}
		result = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
		return result;
	}
	/// <summary>
	/// Clamps the point into the rectangle, with Right and Bottom counted as inside; a point
	/// already inside comes back unchanged.
	/// </summary>
	private System.Drawing.Point GetPointOnRectangle(System.Drawing.Point pt, System.Drawing.Rectangle rectangle)
	{
		System.Drawing.Point pointOnRectangle = new System.Drawing.Point(0, 0);

		pointOnRectangle.X = pt.X;
		pointOnRectangle.Y = pt.Y;
		if (pt.X < rectangle.Left)
		{
			pointOnRectangle.X = rectangle.Left;
		}
		if (pt.X > rectangle.Right)
		{
			pointOnRectangle.X = rectangle.Right;
		}
		if (pt.Y < rectangle.Top)
		{
			pointOnRectangle.Y = rectangle.Top;
		}
		if (pointOnRectangle.Y > rectangle.Bottom)
		{
			pointOnRectangle.Y = rectangle.Bottom;
		}
		return pointOnRectangle;
	}
	/// <summary>
	/// Adds the form's screen origin to the client-relative selection. For example, a selection at
	/// (10,20) sized 50x40 with originalBounds at (1920,0) gives (1930,20) sized 50x40.
	/// </summary>
	public System.Drawing.Rectangle ScreenSelection
	{
		get
		{
			System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(captureRectangle.X + originalBounds.X, captureRectangle.Y + originalBounds.Y, captureRectangle.Width, captureRectangle.Height);
			return rectangle;
		}
	}
	/// <summary>
	/// Null until a mouse-up with captureFinished set; see bitmapCapture.
	/// </summary>
	public System.Drawing.Image SelectedImage
	{
		get
		{
			return bitmapCapture;
		}
	}

	/// <summary>
	/// On showing, the form is sized and placed over originalBounds. The pixels shown in its area
	/// are then copied with BitBlt into bitmapDesktop, while the wait cursor is up. The graphics
	/// objects used for drawing are created, and the cursor is confined to originalBounds. On
	/// hiding, the saved clip is restored.
	/// </summary>
	private unsafe void OnSelectionFormVisibleChanged(object sender, System.EventArgs e)
	{
		if (Visible)
		{
			Cursor = System.Windows.Forms.Cursors.WaitCursor;
			Size = originalBounds.Size;
			Location = originalBounds.Location;
			graphicsScreen = System.Drawing.Graphics.FromHwnd(Handle);
			bitmapDesktop = new System.Drawing.Bitmap(originalBounds.Width, originalBounds.Height, graphicsScreen);
			graphicsDesktop = System.Drawing.Graphics.FromImage(bitmapDesktop);
			System.IntPtr hdcScreen = graphicsScreen.GetHdc();
			System.IntPtr hdcDesktop = graphicsDesktop.GetHdc();
			GdiNative.BitBlt(hdcDesktop, 0, 0, bitmapDesktop.Width, bitmapDesktop.Height, hdcScreen, 0, 0, Matrox.PowerDesk.Win32Wrapper.Win32Gdi.ROP_FLAGS.SRCCOPY);
			graphicsScreen.ReleaseHdc(hdcScreen);
			graphicsDesktop.ReleaseHdc(hdcDesktop);
			// For 32-bit ARGB snapshots, every alpha byte is set to 255 so that drawing the
			// snapshot later is fully opaque.
			if (bitmapDesktop.PixelFormat.Equals(System.Drawing.Imaging.PixelFormat.Format32bppArgb) || bitmapDesktop.PixelFormat.Equals(System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
			{
				System.Drawing.Imaging.BitmapData data = bitmapDesktop.LockBits(new System.Drawing.Rectangle(0, 0, bitmapDesktop.Width, bitmapDesktop.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

				// Bytes are stored as blue, green, red, alpha, so offset 3 is the first alpha. The
				// loop steps 4 bytes per pixel and skips any row padding given by Stride.
				byte* pixel = (byte*) data.Scan0.ToPointer() + 3;    // alpha 
				int width = data.Width;
				int height = data.Height;
				int rgbWidth = width * 4; 
				int strideDifference = data.Stride - rgbWidth;

				for (int y = 0; y < height; y++) 
				{ 
					for (int x= 0; x < width; x++) 
					{ 
						*pixel = 0xff;
						pixel += 4;
					} 
					pixel += strideDifference;
				} 
				bitmapDesktop.UnlockBits(data); 
			}
			bitmapScreen = (System.Drawing.Bitmap) bitmapDesktop.Clone();
			graphicsBuffer = System.Drawing.Graphics.FromImage(bitmapScreen);
			brushForegrand = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightBlue));
			penMarquee = new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, System.Drawing.Color.DarkBlue), 3.0f);
			// With Outset alignment the outline falls outside the rectangle, which is why
			// lastMarqueeBounds is grown by the pen width.
			penMarquee.Alignment = System.Drawing.Drawing2D.PenAlignment.Outset;
			Cursor = selectCursor;
			// The previous clip is saved before the cursor is confined to the covered area, so it
			// can be restored when the form hides.
			mouseClip = System.Windows.Forms.Cursor.Clip;
			System.Windows.Forms.Cursor.Clip = originalBounds;
			toolTipModifiedCursor.Active = true;
		}
		else
		{
			if (!mouseClip.IsEmpty)
			{
				System.Windows.Forms.Cursor.Clip = mouseClip;
			}
			toolTipModifiedCursor.Active = false;
		}
	}
}
