// Stand-in for UtilityLibrary.General.ColorUtil: the flat "VS.NET" colours, blended from the
// current system colours.
using System.Drawing;

namespace UtilityLibrary.General
{
	public static class ColorUtil
	{
		/// <summary>
		/// The background of controls: the control colour lightened towards the window colour.
		/// </summary>
		public static Color VSNetControlColor
		{
			get { return Blend(SystemColors.Control, SystemColors.Window, 195); }
		}

		/// <summary>
		/// The background of a hot or selected item: a light tint of the highlight colour.
		/// </summary>
		public static Color VSNetSelectionColor
		{
			get { return Blend(SystemColors.Highlight, SystemColors.Window, 70); }
		}

		/// <summary>
		/// The background of a pressed item: a stronger tint of the highlight colour.
		/// </summary>
		public static Color VSNetPressedColor
		{
			get { return Blend(SystemColors.Highlight, VSNetSelectionColor, 70); }
		}

		/// <summary>
		/// front over back, front weighing alpha out of 255.
		/// </summary>
		private static Color Blend(Color front, Color back, int alpha)
		{
			int r = (front.R * alpha + back.R * (255 - alpha)) / 255;
			int g = (front.G * alpha + back.G * (255 - alpha)) / 255;
			int b = (front.B * alpha + back.B * (255 - alpha)) / 255;
			return Color.FromArgb(255, r, g, b);
		}
	}
}
