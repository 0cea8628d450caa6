namespace DalleZo.Windows.Forms.Utility
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Notification for expression error.
	/// </summary>
	public class ExpressionExceptionNotification
	{
		readonly string myExpression;
		readonly int myErrorColumn;
		readonly string myErrorMessage;
		int myMinWidth;
		Image myImage;

		/// <summary>
		/// Create a notification.
		/// </summary>
		/// <param name="expression">Expression to display.</param>
		/// <param name="column">Error column.</param>
		/// <param name="errorMessage">Error message.</param>
		public ExpressionExceptionNotification(string expression, int column, string errorMessage)
		{
			myExpression = expression;
			myErrorMessage = errorMessage;
			myErrorColumn = column;
		}

		/// <summary>
		/// 	Create a notification.
		/// </summary>
		/// <param name = "expression">Expression to display.</param>
		/// <param name = "column">Error column.</param>
		/// <param name = "errorMessage">Error message.</param>
		/// <param name = "img">an image to be rendered with the notification.</param>
		public ExpressionExceptionNotification(string expression, int column, string errorMessage, Image img)
			: this(expression, column, errorMessage)
		{
			myImage = img;
		}

		/// <summary>
		/// Creates a context menu and shows it at the specified
		/// location on this control. Context menu displays an error
		/// message.
		/// </summary>
		/// <param name="control">Control to show the menu on.</param>
		/// <param name="x">X coordinate for menu position.</param>
		/// <param name="y">Y coordinate for menu position.</param>
		public void Show(Control control, int x, int y)
		{
			ContextMenu menu = new HintMenu();
			MenuItem menuItem = new MenuItem();
			menu.MenuItems.Add(menuItem);
			menuItem.OwnerDraw = true;
			menuItem.DrawItem += OnDrawItem;
			menuItem.MeasureItem += OnMeasureItem;
			// The popup is at least as wide as the control it is shown under.
			myMinWidth = control.Width;
			menu.Show(control, new Point(x, y));
		}

		/// <summary>
		/// 	Creates a context menu and shows it at the specified
		/// location on this control. Context menu displays an error
		/// message.
		/// </summary>
		/// <param name = "x">X coordinate for menu position.</param>
		/// <param name = "y">Y coordinate for menu position.</param>
		/// <param name = "width">Width in pixels.</param>
		/// <param name = "ctrl">Control to show the menu on.</param>
		public void Show(int x, int y, int width, Control ctrl)
		{
			ContextMenu menu = new HintMenu();
			MenuItem menuItem = new MenuItem();
			menu.MenuItems.Add(menuItem);
			menuItem.OwnerDraw = true;
			menuItem.DrawItem += OnDrawItem;
			menuItem.MeasureItem += OnMeasureItem;
			// Same as the other Show, except the minimum width is given directly rather than taken
			// from the control.
			myMinWidth = width;

			menu.Show(ctrl, new Point(x, y));
		}

		private void OnDrawItem(object sender, DrawItemEventArgs args)
		{
			Graphics graphics = args.Graphics;
			Size requiredSize = GetRequiredSize(graphics);
			// The content block is centred horizontally, with a 20 px icon column to the left of
			// the text. GetRequiredSize adds the same 20 px.
			int iconLeft = args.Bounds.Left + (args.Bounds.Width - requiredSize.Width)/2;
			int textLeft = iconLeft + 20;
			int textTop = args.Bounds.Top + (args.Bounds.Height - requiredSize.Height)/2;

			graphics.FillRectangle(SystemBrushes.Info, args.Bounds);

			// Draw image.
			if(myImage != null)
				graphics.DrawImageUnscaled(myImage, iconLeft, textTop);

			// The monospaced font is created and disposed on every draw and measure call.
			using(Font monospacedFont = GetMonospacedFont())
				using(Brush brush = new SolidBrush(SystemColors.MenuText))
				{
					int vert = (int) monospacedFont.GetHeight(graphics);
					graphics.DrawString(myExpression, monospacedFont, brush, textLeft, textTop);
					// The caret line is myErrorColumn spaces followed by '^'. Because the font is
					// monospaced, column 3 puts the caret under the fourth character of the
					// expression.
					graphics.DrawString(new string(' ', myErrorColumn) + '^', monospacedFont, brush, textLeft, textTop + vert);
					// The message starts three font heights down, leaving a blank line under the
					// caret. GetRequiredSize reserves height for three expression lines for the
					// same reason.
					graphics.DrawString(myErrorMessage, MenuFont.Instance, brush, textLeft, textTop + vert * 3);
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
			Size expressionSize;
			Size messageSize;
			using(Font monospacedFont = GetMonospacedFont())
			{
				expressionSize = g.MeasureString(myExpression, monospacedFont).ToSize();
				messageSize = g.MeasureString(myErrorMessage, MenuFont.Instance).ToSize();
				// Subtract 20 here and add it back below, so the minimum width covers the icon
				// column too. Example: min 300 and texts 150 wide give 280, then 300.
				int requiredWidth = Math.Max(Math.Max(expressionSize.Width, messageSize.Width), myMinWidth - 20);
				int requiredHeight = expressionSize.Height * 3 + messageSize.Height;
				return new Size(requiredWidth + 20, requiredHeight);
			}
		}

		private static Font GetMonospacedFont()
		{
			// One point larger than the menu font.
			return new Font("Lucida Console", MenuFont.Instance.SizeInPoints + 1);
		}

		/// <summary>
		/// The hint's menu. Return closes it, as Windows closes a menu with no item selected on
		/// Return; Mono's menu stays open then, and closes on Escape.
		/// </summary>
		class HintMenu : ContextMenu
		{
			protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
			{
				return base.ProcessCmdKey(ref msg, keyData == Keys.Return ? Keys.Escape : keyData);
			}
		}
	}
}
