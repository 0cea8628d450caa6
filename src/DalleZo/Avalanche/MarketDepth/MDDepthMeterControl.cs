/*
 * Paints a market-depth meter as stacked coloured bars growing out from a centre line. The data
 * source raises its MDRowsUpdated event, OnMDRowsUpdated stores the rows and invalidates, and
 * OnPaint groups the rows into per-price buckets and draws one segment per bucket. Bids extend
 * left and asks right, or, in dome view, asks go up and bids down. The MMColors setter builds one
 * brush per colour, and all price levels beyond the colour count share the last brush.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.MarketDepth {
	/// <summary>
	/// Summary description for MDDepthMeterControl.
	/// </summary>
	public class MDDepthMeterControl : System.Windows.Forms.UserControl {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set only through DataSource, which also moves the MDRowsUpdated subscription from the
		/// old source to the new one.
		/// </summary>
		private MDLevel2DataSource myDataSource;
		private bool myDomeView;
		/// <summary>
		/// OnPaint indexes myMMBrushes by positions in this array, so the two must have equal
		/// length. Only the MMColors setter keeps them in step.
		/// </summary>
		public Color[] myMMColors = new Color[] { Color.White };
		private Brush[] myMMBrushes = new Brush[] { new SolidBrush(Color.White) };
		/// <summary>
		/// OnPaint only tests this for zero; bar scaling uses the larger of the bid and ask totals
		/// instead.
		/// </summary>
		private long myMaxSize;
		private MDRow[] myBids = new MDRow[0];
		private MDRow[] myAsks = new MDRow[0];

		public MDDepthMeterControl(MDDisplayControl parent) {
			// Bar geometry depends on Width and Height, so a resize must repaint everything.
			// Double buffering hides the clear-then-fill sequence in OnPaint.
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, false);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (myDataSource != null) {
					// Unsubscribing stops the source from calling Invalidate on a disposed
					// control.
					myDataSource.MDRowsUpdated -= new MDRowsUpdatedType(OnMDRowsUpdated);
					myDataSource = null;
				}
				if(components != null) {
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
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public MDLevel2DataSource DataSource {
			set {
				if (myDataSource != null) {
					myDataSource.MDRowsUpdated -= new MDRowsUpdatedType(OnMDRowsUpdated);
				}
				myDataSource = value;
				if (myDataSource != null) {
					myDataSource.MDRowsUpdated += new MDRowsUpdatedType(OnMDRowsUpdated);
				}
				// Resets to empty rows with zero size, so OnPaint draws only the centre line until
				// the new source's first update arrives.
				OnMDRowsUpdated(new MDRow[0], new MDRow[0], 0);
				Invalidate();
			}
		}

		public Color[] MMColors {
			get {return myMMColors;}
			set {
				// Brushes hold GDI resources, so the old set is released before the new set
				// replaces it.
				foreach (Brush brush in myMMBrushes) {
					brush.Dispose();
				}
				myMMColors = value;
				myMMBrushes = new Brush[myMMColors.Length];
				for (int i = 0; i < myMMColors.Length; i++) {
					myMMBrushes[i] = new SolidBrush(myMMColors[i]);
				}
				Invalidate();
			}
		}

		public bool DomeView {
			get {return myDomeView;}
			set {
				myDomeView = value;
				Invalidate();
			}
		}

		private void OnMDRowsUpdated(MDRow[] bids, MDRow[] asks, long maxSize) {
			// The arrays are kept by reference and read at the next paint. The data source sorts
			// bids highest price first and asks lowest first, and the bucketing in OnPaint relies
			// on equal prices being adjacent.
			myBids = bids;
			myAsks = asks;
			myMaxSize = maxSize;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);
			e.Graphics.Clear(SystemColors.Control);
			// A disabled control shows only the cleared background.
			if (!Enabled) return;
			if (myMaxSize == 0) {
				if (myDomeView) {
					e.Graphics.DrawLine(Pens.Black, 0, Height/2 - 1, Width, Height/2 - 1);
				} else {
					e.Graphics.DrawLine(Pens.Black, Width/2 - 1, 0, Width/2 - 1, Height);
				}
				return;
			}
			// One bucket per colour, plus a final overflow bucket at index myMMColors.Length.
			long[] askCounts = new long[myMMColors.Length + 1];
			long[] bidCounts = new long[myMMColors.Length + 1];
			long totalAsks = 0;
			long totalBids = 0;
			Price currPrice = Value.UndefinedPrice;
			int posAsk = -1;
			for (int i = 0; i < myAsks.Length; i++){
				// A new bucket starts each time the price changes, until posAsk reaches
				// myMMColors.Length; from then on every deeper level adds into the overflow
				// bucket. With two colours and asks at 10, 10, 11, 12, 13 sized 5 each, the
				// buckets are 10, 5, 10.
				if (currPrice != myAsks[i].Price && posAsk < myMMColors.Length) {
					posAsk++;
					currPrice = myAsks[i].Price;
				}
				askCounts[posAsk] += myAsks[i].Size;
				totalAsks += myAsks[i].Size;
			}
			currPrice = Value.UndefinedPrice;
			int posBid = -1;
			for (int i = 0; i < myBids.Length; i++){
				if (currPrice != myBids[i].Price && posBid < myMMColors.Length) {
					posBid++;
					currPrice = myBids[i].Price;
				}
				bidCounts[posBid] += myBids[i].Size;
				totalBids += myBids[i].Size;
			}

			// Both sides share this scale, so the larger side fills its half exactly.
			long maxSize = (totalBids > totalAsks) ? totalBids : totalAsks;
			Graphics g = e.Graphics;
			if (DomeView) {
				int totalHeight = Height/2-1;
				int i = 0;
				long startCount = 0;
				// Stops at the first empty bucket. The extra overflow slot keeps askCounts[i] in
				// range when i reaches myMMColors.Length.
				while (askCounts[i] > 0 && i < myMMColors.Length) {
					// Example: Height 202 gives totalHeight 100. With maxSize 300 and a first ask
					// bucket of 150, the segment is 51 pixels tall and ends at the centre line, y
					// 100.
					int y = Height/2 - 1 - (int)(startCount*totalHeight/maxSize);
					int height = 1 + (int)(askCounts[i]*totalHeight/maxSize);
					g.FillRectangle(myMMBrushes[i], 1, y - height, Width - 2, height);
					startCount += askCounts[i];
					i++;
				}
				// Overflow levels are drawn in the last colour.
				if (i == myMMColors.Length && askCounts[i] > 0) {
					int y = Height/2 - 1 - (int)(startCount*totalHeight/maxSize);
					int height = 1 + (int)(askCounts[i]*totalHeight/maxSize);
					g.FillRectangle(myMMBrushes[myMMBrushes.Length - 1], 1, y - height, Width - 2, height);
				}
				i = 0;
				startCount = 0;
				while (bidCounts[i] > 0 && i < myMMColors.Length) {
					int y = Height/2 + (int)(startCount*totalHeight/maxSize);
					int height = 1 + (int)(bidCounts[i]*totalHeight/maxSize);
					g.FillRectangle(myMMBrushes[i], 1, y, Width - 2, height);
					startCount += bidCounts[i];
					i++;
				}
				if (i == myMMColors.Length && bidCounts[i] > 0) {
					int y = Height/2 + (int)(startCount*totalHeight/maxSize);
					int height = 1 + (int)(bidCounts[i]*totalHeight/maxSize);
					g.FillRectangle(myMMBrushes[myMMBrushes.Length - 1], 1, y, Width - 2, height);
				}
				// Outlines the combined extent of both sides around the centre line.
				g.DrawRectangle(Pens.Black, 0, Height/2 - 1 - (int)(totalAsks*totalHeight/maxSize), Width - 1, (int)((totalBids + totalAsks)*totalHeight/maxSize));
				g.DrawLine(Pens.Black, 0, Height/2 - 1, Width, Height/2 - 1);
			} else {
				int totalWidth = Width/2-1;
				int i = 0;
				long startCount = 0;
				while (bidCounts[i] > 0 && i < myMMColors.Length) {
					// Mirrors the dome logic sideways: bids grow leftwards from the centre column,
					// and asks grow rightwards.
					int x = Width/2 - 1 - (int)(startCount*totalWidth/maxSize);
					int width = 1 + (int)(bidCounts[i]*totalWidth/maxSize);
					g.FillRectangle(myMMBrushes[i], x - width, 1, width, Height - 2);
					startCount += bidCounts[i];
					i++;
				}
				if (i == myMMColors.Length && bidCounts[i] > 0) {
					int x = Width/2 - 1 - (int)(startCount*totalWidth/maxSize);
					int width = 1 + (int)(bidCounts[i]*totalWidth/maxSize);
					g.FillRectangle(myMMBrushes[myMMBrushes.Length - 1], x - width, 1, width, Height - 2);
				}
				i = 0;
				startCount = 0;
				while (askCounts[i] > 0 && i < myMMColors.Length) {
					int x = Width/2 + (int)(startCount*totalWidth/maxSize);
					int width = 1 + (int)(askCounts[i]*totalWidth/maxSize);
					g.FillRectangle(myMMBrushes[i], x + 0, 1, width, Height - 2);
					startCount += askCounts[i];
					i++;
				}
				if (i == myMMColors.Length && askCounts[i] > 0) {
					int x = Width/2 + (int)(startCount*totalWidth/maxSize);
					int width = 1 + (int)(askCounts[i]*totalWidth/maxSize);
					g.FillRectangle(myMMBrushes[myMMBrushes.Length - 1], x + 0, 1, width, Height - 2);
				}
				g.DrawRectangle(Pens.Black, Width/2 - 1 - (int)(totalBids*totalWidth/maxSize), 0, (int)((totalBids + totalAsks)*totalWidth/maxSize), Height - 1);
				g.DrawLine(Pens.Black, Width/2 - 1, 0, Width/2 - 1, Height);
			}
			g.ResetClip();
		}
	}
}
