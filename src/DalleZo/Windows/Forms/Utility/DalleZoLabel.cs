using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A label with an empty border of a given width around its text.
	/// </summary>
	public class DalleZoLabel : Label
	{
		private int myBorderWidth;

		/// <summary>
		/// The empty space, in pixels, between the label's edges and its text.
		/// </summary>
		public int BorderWidth
		{
			get { return myBorderWidth; }
			set
			{
				myBorderWidth = value;
				Padding = new Padding(value);
				Invalidate();
			}
		}
	}
}
