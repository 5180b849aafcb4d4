using System;
using System.Drawing;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Utility class used to find the closest object in other objects.
	/// </summary>
	public class DistanceAlgos
	{
		/// <summary>
		/// Calculates the distance between an arbitrary rectangle and an arbitrary point in an XY space.
		/// </summary>
		/// <param name="rect">An arbitrary rectangle.</param>
		/// <param name="point">An arbitrary point.</param>
		/// <returns>An number that represents the total distance in pixels squared between point and the rectangle.</returns>
		public static int RectToPointDistance(Rectangle rect, Point point)
		{
			// Distances stay squared and are never square-rooted, which keeps them integral and
			// keeps their ordering. For example, rectangle (0, 0, 10, 10) and point (13, 14) give
			// 3² + 4² = 25.
			int distanceOnX = 0, distanceOnY = 0;

			if (rect.Contains(point))
				return 0;

			// A point whose X equals rect.Right adds nothing on X, and likewise Y against Bottom.
			if (point.X < rect.Left)
				distanceOnX = (rect.Left - point.X) * (rect.Left - point.X);
			else if (point.X > rect.Right)
				distanceOnX = (point.X - rect.Right) * (point.X - rect.Right);

			if (point.Y < rect.Top)
				distanceOnY = (rect.Top - point.Y) * (rect.Top - point.Y);
			else if (point.Y > rect.Bottom)
				distanceOnY = (point.Y - rect.Bottom) * (point.Y - rect.Bottom);

			// A gap above 46340 pixels on one axis overflows its int square.
			return (distanceOnX + distanceOnY);
		}

		/// <summary>
		/// Calculates the distance between 2 arbitrary rectangles in an XY space.
		/// </summary>
		/// <param name="rectA">An arbitrary rectangle.</param>
		/// <param name="rectB">An arbitrary rectangle.</param>
		/// <returns>An number that represents the total distance in pixels squared between the two rectangles.</returns>
		public static int RectToRectDistance(Rectangle rectA, Rectangle rectB)
		{
			// Overlapping or touching rectangles return 0. Rectangles apart on one axis only give
			// that gap squared: (0, 0, 10, 10) and (13, 0, 10, 10) give 9.
			int distanceOnX = 0, distanceOnY = 0;

			if (rectA.Left > rectB.Right)
				distanceOnX = (rectA.Left - rectB.Right) * (rectA.Left - rectB.Right);
			else if (rectA.Right < rectB.Left)
				distanceOnX = (rectB.Left - rectA.Right) * (rectB.Left - rectA.Right);

			if (rectA.Top > rectB.Bottom)
				distanceOnY = (rectA.Top - rectB.Bottom) * (rectA.Top - rectB.Bottom);
			else if (rectA.Bottom < rectB.Top)
				distanceOnY = (rectB.Top - rectA.Bottom) * (rectB.Top - rectA.Bottom);

			return (distanceOnX + distanceOnY);
		}
	}
}
