/// <summary>
/// Shows a borderless, top-most 5x5 window that is hidden from the taskbar and does nothing except
/// move the pointer once. On load the form is placed at the top-left of the given display, shifted
/// by the current display's work-area offset. On its first paint it saves the pointer position and
/// moves the pointer to the form's centre, using the same offset. It then sets the form's cursor to
/// Cross and then to Arrow while the pointer is over it, moves the pointer back, and closes itself.
/// Background painting is suppressed, so the tiny window never fills itself.
/// </summary>
public class CursorResetForm : System.Windows.Forms.Form
{
	private IDesktopDisplay m_display;
	private System.ComponentModel.Container components = null;
	public CursorResetForm(IDesktopDisplay display)
	{
		if (display == null)
		{
			throw new System.ArgumentNullException("display");
		}
		m_display = display;
		InitializeComponent();
	}
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	private void InitializeComponent()
	{
		this.AutoScale = false;
		this.AutoScaleBaseSize = new System.Drawing.Size(0, 0);
		this.CausesValidation = false;
		this.ClientSize = new System.Drawing.Size(5, 5);
		this.ControlBox = false;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.MaximizeBox = false;
		this.MaximumSize = new System.Drawing.Size(5, 5);
		this.MinimumSize = new System.Drawing.Size(5, 5);
		this.MinimizeBox = false;
		this.Name = "FormCursorShapeReset";
		this.ShowInTaskbar = false;
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		this.TopMost = true;
		this.Load += new System.EventHandler(this.OnFormLoad);
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnFormPaint);
	}
	protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs args)
	{
	}
	private void OnFormPaint(object sender, System.Windows.Forms.PaintEventArgs args)
	{
		System.Drawing.Rectangle formBounds = this.DesktopBounds;
		IDesktopDisplay current = DisplayProvider.CurrentDisplay;
		formBounds.Offset(current.WorkArea.Left - current.Area.Left, current.WorkArea.Top - current.Area.Top);
		CursorPoint mouseInfo;

		CursorNative.GetMouseInfo(out mouseInfo);
		CursorNative.MouseTo(formBounds.Left + formBounds.Width / 2, formBounds.Top + formBounds.Height / 2);
		this.Cursor = System.Windows.Forms.Cursors.Cross;
		this.Cursor = System.Windows.Forms.Cursors.Arrow;
		CursorNative.MouseTo(mouseInfo.X, mouseInfo.Y);
		this.Close();
	}
	private void OnFormLoad(object sender, System.EventArgs e)
	{
		// place the form at the top-left corner of the display, offset like the current display's work area
		IDesktopDisplay current = DisplayProvider.CurrentDisplay;

		this.Location = new System.Drawing.Point(m_display.Area.Left + (current.WorkArea.Left - current.Area.Left), m_display.Area.Top + (current.WorkArea.Top - current.Area.Top));
	}
}
