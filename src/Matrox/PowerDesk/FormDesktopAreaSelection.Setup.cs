using System;
using System.Drawing;
using System.Windows.Forms;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Lets the user drag a rectangle over a frozen image of part of the desktop.
	/// </summary>
	public partial class FormDesktopAreaSelection
	{
		/// <param name="selectableArea">The desktop area, in screen coordinates, to select from.</param>
		/// <param name="aspectRatio">Width/height kept while Ctrl is held.</param>
		/// <param name="preserveSelectionImage">True to keep a copy of the selected image in SelectedImage.</param>
		public FormDesktopAreaSelection(Rectangle selectableArea, float aspectRatio, bool preserveSelectionImage)
		{
			mSelectableArea = selectableArea;
			mAspectRatio = aspectRatio;
			mPreserveSelectionImage = preserveSelectionImage;
			mSelCursor = new Cursor(Cursors.Cross.Handle);
			mToolTip = new ToolTip();
			mToolTip.SetToolTip(this, "Drag with the left button to select an area. Hold Ctrl to keep the aspect ratio.");
			InitializeComponent();
		}

		private void FormDesktopAreaSelection_KeyDown(object sender, KeyEventArgs e)
		{
			// While Control is held the selection keeps mAspectRatio; the rectangle is redrawn
			// at once on the first press, without waiting for the next mouse move.
			if( e.Control )
			{
				mControlIsPressed = true;
				if( !mControlIsAlreadyPressed )
				{
					mControlIsAlreadyPressed = true;
					if( mIsDragging ){DisplaySelectionRectangle();}
				}
			}
		}
	}
}
