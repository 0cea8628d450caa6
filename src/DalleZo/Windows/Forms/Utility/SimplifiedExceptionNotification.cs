/*
 * Shows an error message, with an optional image, as the single owner-drawn item of a context menu
 * opened at a point on a control. Show stores the minimum width and opens the menu, which then
 * raises OnMeasureItem and OnDrawItem. Both handlers size the item through GetRequiredSize, so the
 * measured and the drawn layouts agree.
 */
namespace DalleZo.Windows.Forms.Utility
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Notification of an input error: a message with an image, shown as a one-item menu just
	/// below the control that holds the wrong input.
	/// </summary>
	public class SimplifiedExceptionNotification
	{
		/// <summary>
		/// Space left of the text for the image; it is counted inside the item's width.
		/// </summary>
		private const int IMAGE_COLUMN_WIDTH = 20;

		readonly string myErrorMessage;
		readonly Image myImage;
		int myMinWidth;

		public SimplifiedExceptionNotification(string errorMessage, Image image)
		{
			myErrorMessage = errorMessage;
			myImage = image;
		}

		/// <summary>
		/// Shows the notification at (x, y) of the control, at least width pixels wide.
		/// </summary>
		public void Show(int x, int y, int width, Control ctrl)
		{
			ContextMenu menu = new ContextMenu();
			MenuItem menuItem = new MenuItem();
			menu.MenuItems.Add(menuItem);
			menuItem.OwnerDraw = true;
			menuItem.DrawItem += OnDrawItem;
			menuItem.MeasureItem += OnMeasureItem;
			// Must be set before menu.Show, because measuring the item reads it.
			myMinWidth = width;
			menu.Show(ctrl, new Point(x, y));
		}

		private void OnDrawItem(object sender, DrawItemEventArgs args)
		{
			Graphics graphics = args.Graphics;
			Size requiredSize = GetRequiredSize(graphics);
			// Centres the image and text horizontally; for example, bounds 200 wide and content
			// 150 wide start the image 25 pixels in.
			int imageLeft = args.Bounds.Left + (args.Bounds.Width - requiredSize.Width) / 2;
			int textLeft = imageLeft + IMAGE_COLUMN_WIDTH;
			int textTop = args.Bounds.Top + (args.Bounds.Height - requiredSize.Height) / 2;

			graphics.FillRectangle(SystemBrushes.Info, args.Bounds);
			if (myImage != null)
			{
				graphics.DrawImageUnscaled(myImage, imageLeft, textTop);
			}
			using (Brush brush = new SolidBrush(SystemColors.MenuText))
			{
				graphics.DrawString(myErrorMessage, MenuFont.Instance, brush, textLeft, textTop);
			}
		}

		private void OnMeasureItem(object sender, MeasureItemEventArgs args)
		{
			Size requiredSize = GetRequiredSize(args.Graphics);
			args.ItemWidth = requiredSize.Width;
			args.ItemHeight = requiredSize.Height;
		}

		private Size GetRequiredSize(Graphics g)
		{
			Size messageSize = g.MeasureString(myErrorMessage, MenuFont.Instance).ToSize();
			int imageHeight = (myImage != null) ? myImage.Height : 0;
			// For example, text 100 wide with a minimum width of 150 gives max(100, 130) = 130,
			// and adding the image column gives 150. The height is the taller of the text and the
			// image.
			int width = Math.Max(messageSize.Width, myMinWidth - IMAGE_COLUMN_WIDTH);
			return new Size(width + IMAGE_COLUMN_WIDTH, Math.Max(messageSize.Height, imageHeight));
		}
	}
}
