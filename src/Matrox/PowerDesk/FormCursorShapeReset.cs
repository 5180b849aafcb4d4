using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Matrox.PowerDesk.Devices;
using Matrox.PowerDesk.Win32Wrapper;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// This class reset the mouse cursor state by switching between arrow and cross when it's over a windows containing it.
	/// </summary>
	public class FormCursorShapeReset : System.Windows.Forms.Form
	{
		private Matrox.PowerDesk.Devices.IAttachedDisplay mDisplay;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor of the FormCursorShapeReset
		/// If the display is null, an exception will be thrown to ask
		/// you to fix the problem.
		/// </summary>
		/// <param name="display">Display on which the cursor shape will be reset</param>
		public FormCursorShapeReset(IAttachedDisplay display)
		{
			if (display == null)
				throw new ArgumentNullException("display");

			mDisplay = display;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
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
			this.Load += new System.EventHandler(FormCursorShapeReset_Load);
			this.Paint += new PaintEventHandler(FormCursorShapeReset_Paint);
		}
		#endregion

		/// <summary>Don't do anything on background paint.</summary>
		/// <param name="args">Standard PaintEventArgs.</param>
		protected override void OnPaintBackground(PaintEventArgs args)
		{
			// Don't do anything!
		}

		private void FormCursorShapeReset_Paint(object sender, PaintEventArgs e)
		{
			// Set the cursor position inside the FormCursorShapeReset window
			// Bounds is in the screen coordinates SetCursorPos takes (Mono's DesktopBounds is not work-area relative).
			Rectangle deskRect = this.Bounds;

			Matrox.PowerDesk.Win32Wrapper.Win32.POINTL oldPosition;
			Matrox.PowerDesk.Win32Wrapper.Win32Windows.GetCursorPos(out oldPosition);

			// The cursor is first moved to the centre of this 5x5 window, so the Cursor changes
			// below apply while it is over the form.
			Matrox.PowerDesk.Win32Wrapper.Win32Windows.SetCursorPos(deskRect.Left + deskRect.Width / 2, deskRect.Top + deskRect.Height / 2);

			// Changes the cursor of the window so it gets reseted (as soon as we move the mouse again)
			this.Cursor = Cursors.Cross;
			this.Cursor = Cursors.Arrow;

			// Restores the position read above. The form closes on its first paint, so this runs
			// once.
			Matrox.PowerDesk.Win32Wrapper.Win32Windows.SetCursorPos(oldPosition.x, oldPosition.y);

			// We close the window since it's now useless
			Close();
		}

		private void FormCursorShapeReset_Load(object sender, System.EventArgs e)
		{
			IAttachedDisplay primaryDisplay = AttachedDisplay.PrimaryDisplay;
			// The target display's top-left is shifted by the primary display's work-area offset.
			// For example, a primary work area starting 40 pixels right of its area moves the form
			// 40 pixels right. StartPosition is Manual, so this location is kept.
			this.Location = new Point(mDisplay.Area.Left + (primaryDisplay.WorkArea.Left - primaryDisplay.Area.Left), mDisplay.Area.Top + (primaryDisplay.WorkArea.Top - primaryDisplay.Area.Top));
		}
	}
}
