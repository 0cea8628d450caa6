/*
 * Holds a sentinel RectangleF that callers compare against to detect an unusable rectangle.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
	using System.Drawing;


	public struct InvalidRectangleF
	{
		public static readonly RectangleF Instance = new RectangleF(-3.4028235E+38f, -3.4028235E+38f, 0, 0);
	}
}
