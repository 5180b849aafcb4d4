/*
 * Scales a design-time size to the current font: each axis uses the ratio of the font's rounded
 * auto-scale size to the design-time base size, adjusted by AdjustScale, and the result is rounded
 * up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Matrox.PowerDesk
{
	public class FormResizeUtil
	{
		public static Size Resize(Font currentFont, Size designTimeAutoScaleBaseSize, Size size)
		{
			double scaleX = 1;
			double scaleY = 1;

			if (Math.Round(Form.GetAutoScaleSize(currentFont).Width) / designTimeAutoScaleBaseSize.Width != 1)
			{
				scaleX = AdjustScale((int)Math.Round(Form.GetAutoScaleSize(currentFont).Width) / 
					(float)designTimeAutoScaleBaseSize.Width);
			}

			if (Math.Round(Form.GetAutoScaleSize(currentFont).Height) / designTimeAutoScaleBaseSize.Height != 1)
			{
				scaleY = AdjustScale((int)Math.Round(Form.GetAutoScaleSize(currentFont).Height) / 
					(float)designTimeAutoScaleBaseSize.Height);
			}

			// Example: base width 5, font width 6 gives 1.2, adjusted to 1.28, so width 100
			// becomes 128.
			return new Size((int)Math.Ceiling(size.Width * scaleX), (int)Math.Ceiling(size.Height * scaleY));
		}

		/// <summary>
		/// Adjust the scale.
		/// </summary>
		private static float AdjustScale(float scale)
		{
			// Ratios below 0.92 gain 0.08, ratios from 0.92 up to 1 snap to 1, ratios above 1.01
			// gain 0.08, and 1 to 1.01 pass unchanged.
			if (scale < .92)
			{
				return scale + .08f;
			}
			else if (scale < 1)
			{
				return 1;
			}
			else if (scale > 1.01)
			{
				return scale + .08f;
			}
			else
			{
				return scale;
			}
		}
	}
}
