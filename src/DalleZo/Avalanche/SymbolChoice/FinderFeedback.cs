/*
 * Draws a small status badge for a search. Downloading shows a blue, centred "Searching" inside a
 * rounded outline, and Error shows a red "Error" in the same outline. Ok shows only the plain
 * background, and any other value shows a bare "?". SetStatus stores the code and invalidates the
 * control, so the change appears on the next paint rather than at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SymbolChoice
{
	internal class FinderFeedback : System.Windows.Forms.UserControl, IDisposable
	{
		private StatusCode myCode;


		public
		FinderFeedback( )
		{
			// With user painting, double buffering and all painting done in WM_PAINT, OnPaint
			// redraws the whole badge without flicker; being not selectable, the control never
			// takes focus.
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( ControlStyles.UserPaint, true );
			SetStyle( ControlStyles.Selectable, false );
			SetStyle( ControlStyles.DoubleBuffer, true );
		}


		public void
		SetStatus(
			StatusCode code
			)
		{
			myCode= code;
			Invalidate( );
		}


		protected override void
		OnPaint(
			PaintEventArgs e
			)
		{
			Graphics	graphics= e.Graphics;
			// Filling the whole client area first is what erases an earlier badge when the status
			// turns Ok.
			graphics.FillRectangle( SystemBrushes.Control, ClientRectangle );
			switch( myCode )
			{
				case StatusCode.Downloading:
					PaintBackground( graphics );
					PaintText( graphics, Brushes.Blue, "Searching" );
					break;

				case StatusCode.Error:
					PaintBackground( graphics );
					PaintText( graphics, Brushes.Red, "Error" );
					break;

				case StatusCode.Ok:
					break;

				default:
					PaintText( graphics, SystemBrushes.WindowText, "?" );
					break;
			}
		}


		private void
		PaintBackground(
			Graphics	g
			)
		{
			// Traces a rounded outline from four 11 by 11 pixel corner arcs joined by CloseFigure,
			// and strokes it without filling.
			System.Drawing.Drawing2D.GraphicsPath	path= new System.Drawing.Drawing2D.GraphicsPath( );
			path.AddArc( 0, 0, 11, 11, 180, 90 );
			path.AddArc( Width - 12, 0, 11, 11, 280, 90 );
			path.AddArc( Width - 12, Height - 12, 11, 11, 0, 90 );
			path.AddArc( 0, Height - 12, 11, 11, 90, 90 );
			path.CloseFigure( );

			g.DrawPath( SystemPens.ControlDark, path );
		}


		private void
		PaintText(
			Graphics	g,
			Brush		brush,
			string		text
			)
		{
			StringFormat	sf= new StringFormat( );
			sf.Alignment= StringAlignment.Center;
			sf.LineAlignment= StringAlignment.Center;
			g.DrawString( text, Font, brush, ClientRectangle, sf );
		}
	}
}
