/*
 * Shows a floating, draggable panel for the x value under a chart data tool's cursor. A caption
 * holds the formatted x, and below it each entry gets a row with its name and value in its own
 * color. Change notifications from the tool, the chart context, the series manager and the
 * settings are coalesced on the UI thread through a counter of queued messages.
 * CollectDataAndRepaintIfNecessary then compares the fresh rows with the shown ones, and
 * ForceRepaint resizes the panel only when needed. After each resize or data check the panel is
 * pushed back inside its parent's client area.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;  

using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/**
	 * Implements the data window control.
	 */
	public class SimpleDataWindow : Control
	{
	    /// <summary>
	    /// During a burst of notifications, a callback collects data anyway once this many
	    /// milliseconds have passed since the last collection.
	    /// </summary>
	    private const int myTimeInterval = 500;

        /// <summary>
        /// The panel shrinks in width only when the needed width is more than this many pixels
        /// below its current width; see ForceRepaint.
        /// </summary>
        private const int ResizeToleranceX = 10;
        private const int ResizeToleranceY = 10;
            
        /// <summary>
        /// Posting a non-client left-button-down with a caption hit makes Windows start a window
        /// drag; OnMouseDown uses this.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 2;  
            
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam); 

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();  
            

		// chart context, with which this tool operates
		private IChartContext myChartContext;
		// data provider tool
		private IChartDataTool myChartTool;
        // current data
        private PointData myCurrentData = PointData.Empty;
        private string myCaption = "";
		private DataWindowData[] myData = new DataWindowData[0];
        /// <summary>
        /// Number of InvalidateContentOnUIThread calls posted but not yet run.
        /// </summary>
        private int myQueuedInvalidateMessages = 0;

        private DateTime myTimeChecker = DateTime.Now;

        /**
		 * Default constructor.
		 */
		public SimpleDataWindow(IChartContext chartContext, IChartDataTool chartTool)
		{
            if(chartContext == null)
            {
                throw new ChartException("Valid ChartContext expected");
            }

            myChartContext = chartContext;
			myChartTool = chartTool;
			
			myChartTool.OnDataChangedEvent += this.OnDataChanged;
			// Every data source goes through the same throttled OnDataChanged, while settings
			// changes call ForceRepaint directly without collecting new data.
			myChartContext.OnDataChangedEvent += this.OnDataChanged; 
			myChartContext.OnLayoutChangedEvent += this.OnDataChanged; 
			myChartContext.SeriesManager.OnDataChangedEvent += this.OnDataChanged;
			myChartContext.Settings.OnPropertyChangedEvent += this.ForceRepaint;

            // Starts with zero size far below the parent; MakeSureWeFitInParent later moves it up
            // to the parent's bottom edge.
            this.SetBounds(0, 10000, 0, 0);
            this.SetStyle(
				  ControlStyles.ResizeRedraw 
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true
				);

            InvalidateContent();
		}

        private void InvalidateContent()
        {
            myQueuedInvalidateMessages ++;
            // Reading Handle creates the handle if needed, so each request is posted with
            // BeginInvoke and runs on the UI thread.
            if (this.Handle != IntPtr.Zero)
            {
                BeginInvoke(new VoidFunction(this.InvalidateContentOnUIThread));
            }
            
        }

        private void InvalidateContentOnUIThread()
        {
            if (myQueuedInvalidateMessages > 0)
            {
                myQueuedInvalidateMessages--;
            }

            // Without a handle or a parent there is nothing to draw in.
            if (!IsHandleCreated || Parent == null)
            {
                return;
            }

            TimeSpan span=DateTime.Now.Subtract(myTimeChecker);

            
            // Collects only on the last callback of a burst, or once the interval has passed. For
            // example, five quick requests set the counter to 5; the first four callbacks bring it
            // down through 4 to 1 and skip unless 500 ms have passed, and the fifth reaches 0 and
            // collects.
            if (myQueuedInvalidateMessages  == 0 ||
                span.TotalMilliseconds > myTimeInterval)
            {
                myQueuedInvalidateMessages = 0;
                CollectDataAndRepaintIfNecessary();
                myTimeChecker = DateTime.Now;
            }       
        }

		/**
		 * OnDatChangedEvent handler.
		 */
		public void OnDataChanged()
		{
            InvalidateContent();            
        }

        private void CollectDataAndRepaintIfNecessary()
        {
            // The caption is the tool's x formatted with the X-axis formatter; the rows come from
            // the visual object manager for that x.
            PointData pd = myChartTool.Data;
            double valueX = pd.x;

            
            myCaption = myChartContext.XAxis.AxisSettings.ValueFormatter.Format(valueX);

            DataWindowData[] dd = myChartContext.VisualObjectManager.GetDataWindowData(valueX);

            // The data counts as changed when x differs, the row count differs, or any row at the
            // same index compares unequal.
            bool myDataChanged =  myCurrentData.x != pd.x;
            if (!myDataChanged)
            {
                if (dd.Length != myData.Length)
                {
                    myDataChanged = true;
                }
                else
                {
                    for (int i = 0; i < myData.Length; i++)
                    {
                        if (dd[i] != myData[i])
                        {
                            myDataChanged = true;
                            break;
                        }
                    }
                }
            }

            if (myDataChanged)
            {
                myData = dd;
                myCurrentData = pd;
                this.ForceRepaint();
            }
            else
            {
                // Even without new data the parent may have shrunk, so the position is checked
                // again.
                MakeSureWeFitInParent();
            }

        }


        /**
		 * Full repaint
		 */
		public void ForceRepaint()
		{

            Size r = CalculateMinimalRequiredSize();

            // Width grows whenever it is too small but shrinks only past the tolerance, and height
            // always matches exactly. At a width of 100, a needed 95 keeps 100, while 89 or 101
            // causes a resize.
            bool resize = r.Width < this.Width - ResizeToleranceX || r.Width > this.Width  ||  r.Height != Height;
            
            if (resize)
            {
                // When there is less room below the panel than above it, the bottom edge stays
                // fixed and the panel resizes upward. With a parent height of 400, top 300 and
                // bottom 350, 50 < 300, so the bottom stays at 350.
                if (Parent != null && Parent.ClientSize.Height - this.Bottom < Top)
                {
                    Bounds = new Rectangle(this.Left, this.Bottom - r.Height, r.Width, r.Height);
                }
                else
                {
                    Size= r;
                }
            }

            MakeSureWeFitInParent();

            Invalidate();
		}

		private int CalculateLeftColumnWidth(Graphics g)
		{
			int r = 0;
			foreach (DataWindowData d in myData)
			{
                // Finds the widest name; the value column starts after it plus the column spacing.
                r = Math.Max(r, (int) Math.Ceiling(g.MeasureString(d.Name, myChartContext.Settings.DataViewFont).Width));
			}
			return r;
		}
	     
		protected override void OnPaint(PaintEventArgs args)
		{
			base.OnPaint (args);
			// Nothing is drawn until the tool has provided a value.
			if (PointData.IsNaN(myCurrentData))
			{
				return;
			}
            Graphics g = args.Graphics;

            int height = (int) Math.Ceiling(myChartContext.Settings.DataViewFont.GetHeight(g));
			int secondColumn = GetColumnSpacing(g) + CalculateLeftColumnWidth(g);

            Color dataViewBackColor = myChartContext.Settings.BackgroundColor;
			int margin = 3;

            using (Brush myTextGroundBrush = new SolidBrush(dataViewBackColor))
			{
				using (Brush myPaper = new SolidBrush(myChartContext.Settings.ForegroundColor))
				{
					// The caption row is a foreground-colored band with background-colored text;
					// each data row below it is filled in its own color.
					g.FillRectangle(myPaper, margin, margin, Width - 2 * margin, height);
				}

				g.DrawString(myCaption, myChartContext.Settings.DataViewFont, myTextGroundBrush, margin, margin);

				for (int i = 0; i < myData.Length; i++)
				{
					DataWindowData d = myData[i];

					// Row 0 is the caption, so data row i sits (i + 1) line heights down.
					int y = (i + 1) * height;

					using (Brush rec = new SolidBrush(d.Color))
					{
						g.FillRectangle(rec, margin, y + margin, Width - 2 * margin, height);
					}
					g.DrawString(d.Name, myChartContext.Settings.DataViewFont, myTextGroundBrush, margin, y + margin);
					g.DrawString(d.Value, myChartContext.Settings.DataViewFont, myTextGroundBrush, secondColumn + margin, y + margin);
				}
			}

            using (Pen myBorder = new Pen(myChartContext.Settings.ForegroundColor, margin))
            {
                // Inset alignment keeps the 3-pixel border inside the bounds, over the margin
                // area.
                myBorder.Alignment = PenAlignment.Inset;
                g.DrawRectangle(myBorder, 0, 0, Width, Height);
            }
		}


        /// <summary>
        /// Height is (rows + 1) lines plus margins; for example, 2 rows at 13 px give 39 + 6 = 45.
        /// Width is the wider of the caption and the two columns with spacing, plus margins.
        /// </summary>
        private Size CalculateMinimalRequiredSize()
        {
            if (PointData.IsNaN(myCurrentData))
            {
                return new Size(0,0);
            }

            int margin = 3;
            using (Graphics g = CreateGraphics())
            {
                int leftcol = 0;
                int rightcol = 0;

                SizeF s = g.MeasureString(myCaption, myChartContext.Settings.DataViewFont);
                int maxX = (int) Math.Ceiling(s.Width);
                int maxY = (int) Math.Ceiling(myChartContext.Settings.DataViewFont.GetHeight()) * (this.myData.Length + 1);

                // Formatting a fixed sample date as a date gives the value column a minimum width
                // when the Y scale unit is Date.
                SizeF w = g.MeasureString(ValueFormatter.Format(new DateTime(2222, 12, 22, 22, 22, 22).ToOADate(), EUpDownType.Date, 0), myChartContext.Settings.DataViewFont);
                int maxDateW = (int) Math.Ceiling(w.Width);
                

                foreach (DataWindowData d in myData)
                {
                    leftcol = Math.Max(leftcol, (int) Math.Ceiling(g.MeasureString(d.Name, myChartContext.Settings.DataViewFont).Width));
                    rightcol = Math.Max(rightcol, (int)Math.Ceiling(g.MeasureString(d.Value, myChartContext.Settings.DataViewFont).Width));
                }

                int colSpacing = GetColumnSpacing(g);

                if (myChartContext.YAxis.AxisSettings.ValueScaleUnit == EUpDownType.Date)
                {
                    rightcol = Math.Max(rightcol, maxDateW);
                }

                return new Size(Math.Max(maxX + 2 * margin, leftcol + colSpacing + rightcol + 2 * margin),  maxY + 2 * margin);
            }
        }

		/// <summary>
		/// Right and bottom overflow are corrected first, then top and left, so a panel larger than
		/// its parent ends up aligned to the parent's top-left corner.
		/// </summary>
		private void MakeSureWeFitInParent()
		{
			if (Parent == null || (Parent.Width <= 0 && Parent.Height <= 0))
			{
				return;
			}
		
			if (!(Parent.ClientRectangle.Contains(this.Bounds)))
			{
				Rectangle par = Parent.ClientRectangle; 
				Rectangle pos = this.Bounds;
				if (pos.Right > par.Right)
				{
					pos.Offset(par.Right - pos.Right, 0);
				}
				if (pos.Bottom > par.Bottom)
				{
					pos.Offset(0, par.Bottom - pos.Bottom);
				}
				if (pos.Top < par.Top)
				{
					pos.Offset(0, par.Top - pos.Top);
				}
				if (pos.Left < par.Left)
				{
					pos.Offset(par.Left - pos.Left, 0);
				}
				this.Bounds = pos;
			}		
		}

		private static int GetColumnSpacing(Graphics g)
		{
			// Spacing scales with resolution: at 96 dpi it is 8 pixels.
			return (int) (g.DpiX / 12);
		}

        
        protected override void OnMouseDown(MouseEventArgs e)
        {
			base.OnMouseDown(e);
            // Releasing mouse capture before sending the caption hit lets Windows drag the panel
            // as if by its title bar.
            ReleaseCapture();
            SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
        }   
        
		/**
		 * @see System.IDisposable.Dispose()
		 */
		protected override void Dispose(bool disposing)
		{
            if (disposing) GC.SuppressFinalize(this);
            if (disposing)
			{
				// Detaches from all five sources subscribed in the constructor.
				myChartTool.OnDataChangedEvent -= this.OnDataChanged;
				myChartContext.OnDataChangedEvent -= this.OnDataChanged; 
				myChartContext.OnLayoutChangedEvent -= this.OnDataChanged; 
				myChartContext.SeriesManager.OnDataChangedEvent -= this.OnDataChanged; 
				this.myChartContext.Settings.OnPropertyChangedEvent -= this.ForceRepaint;
			}
			base.Dispose(disposing);
		}
    }
    
}
