/// <summary>
/// Scales a size by how the current font's Windows Forms auto-scale size compares with a reference
/// font size, one axis at a time. Each axis ratio is the rounded auto-scale dimension divided by
/// the reference dimension; a ratio other than 1 is nudged by NormalizedScaleRatio. Ratios under
/// 0.92 and over 1.01 gain 0.08, ratios from 0.92 up to 1 become 1, and the rest stay as they are.
/// The scaled size is rounded up. For example, an auto-scale width of 8 against a reference of 6
/// gives 1.333 + 0.08 = 1.413, so a width of 100 becomes 142.
/// </summary>
public class AutoScaleHelper
{
	public static System.Drawing.Size ScaleSize(System.Drawing.Font currentFont, System.Drawing.Size fontSize, System.Drawing.Size orignalSize)
	{
		double horizontalRation = 1.0;
		double verticalRation = 1.0;

		if (System.Math.Round(System.Windows.Forms.Form.GetAutoScaleSize(currentFont).Width) / fontSize.Width != 1)
		{
			horizontalRation = NormalizedScaleRatio((int) System.Math.Round(System.Windows.Forms.Form.GetAutoScaleSize(currentFont).Width) / (float) fontSize.Width);
		}
		if (System.Math.Round(System.Windows.Forms.Form.GetAutoScaleSize(currentFont).Height) / fontSize.Height != 1)
		{
			verticalRation = NormalizedScaleRatio((int) System.Math.Round(System.Windows.Forms.Form.GetAutoScaleSize(currentFont).Height) / (float) fontSize.Height);
		}
		return new System.Drawing.Size((int) System.Math.Ceiling(orignalSize.Width * horizontalRation), (int) System.Math.Ceiling(orignalSize.Height * verticalRation));
	}

	private static float NormalizedScaleRatio(float scale)
	{
		if (scale < 0.92)
		{
			return scale + 0.08f;
		}
		else if (scale < 1.0)
		{
			return 1.0f;
		}
		else if (scale > 1.01)
		{
			return scale + 0.08f;
		}
		else
		{
			return scale;
		}
	}
}
