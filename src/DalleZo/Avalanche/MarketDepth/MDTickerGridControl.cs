/*
 * A user control that cannot be selected. It keeps a header control and the latest array of
 * market-depth records passed to SetData. Each paint clears the control to the system control
 * colour and draws the text "Ticker Grid" centred in the client area.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.MarketDepth
{
	public class MDTickerGridControl : UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private HeaderControl myHeader;
		/// <summary>
		/// Starts as an empty array rather than null, so the field has a value before the first
		/// SetData call.
		/// </summary>
		private MarketDepthTSRecord[] myRecords = new MarketDepthTSRecord[0];

		public MDTickerGridControl(HeaderControl header)
		{
			// With the Selectable style off, the grid is not picked as a focus target when the
			// user moves through controls.
			SetStyle(ControlStyles.Selectable, false);
			
			myHeader = header;

			InitializeComponent();
		}

		public void SetData(MarketDepthTSRecord[] records) 
		{
			myRecords = records;
			// Invalidate marks the control for repainting, so new records trigger an OnPaint call.
			Invalidate();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The container is created in InitializeComponent. It is released only on an
				// explicit dispose, not during finalization.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override void OnPaint(PaintEventArgs e) 
		{
			base.OnPaint(e);

			e.Graphics.Clear(System.Drawing.SystemColors.Control);
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			e.Graphics.DrawString("Ticker Grid", Font, System.Drawing.Brushes.Black, ClientRectangle, format);
		}
	}
}
