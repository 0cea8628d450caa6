/*
 * Non-selectable, double-buffered control that paints its Text vertically centred on a plain
 * background, using its own colours and font. Changes to text, colours or font invalidate it so
 * the next paint uses them, and ResizeRedraw repaints it on every resize. RecommendedHeight gives
 * a single-line height that a parent can use for layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	internal class InfoLabel : Control
	{
		public InfoLabel()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, false);
		}

		public int RecommendedHeight
		{
			get
			{
				Graphics graph = CreateGraphics();
				// One line of text in the current font, measured with a sample capital letter,
				// plus 4 pixels of padding; the Graphics is disposed right after measuring.
				int theHeight = graph.MeasureString("H", Font).ToSize().Height + 4;
				graph.Dispose();
				return theHeight;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			Invalidate();
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			Invalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Brush brushBack = new SolidBrush(BackColor);
			Brush brushFore = new SolidBrush(ForeColor);
			Pen penFore = new Pen(ForeColor);
			
			// Graphics
			Graphics graph = e.Graphics;

			// Background
			graph.FillRectangle(brushBack, ClientRectangle);

			// Caption
			int theHeight = graph.MeasureString(Text, Font, Width).ToSize().Height;
			Rectangle theCaptionRect = ClientRectangle;
			// Centres the text vertically: for a 30-pixel control and 14-pixel text, the top moves
			// down by 8 and the height shrinks by 8.
			theCaptionRect.Y += (Height - theHeight) / 2;
			theCaptionRect.Height -= (Height - theHeight) / 2;
			graph.DrawString(Text, Font, brushFore, theCaptionRect);

			// clean up...
			penFore.Dispose();
			brushBack.Dispose();
			brushFore.Dispose();
		}
	}
}
