/*
 * Builds the ticker panel of the market depth display. A fixed header with five columns (Time,
 * Level, Bid/Ask, Price and Size) sits on top, and a grid that is handed that header fills the
 * rest. Each layout pass keeps the header as wide as the control and the grid below it. Only the
 * header is exposed as a DOM sub-object.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Avalanche.Header;

using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketDepth
{
	/// <summary>
	/// Shows the ticker section of the market depth display.
	/// </summary>
	public class MDTickerControl : System.Windows.Forms.UserControl, DomObjectContainer, DomObject
	{

		#region Constructor and Dispose

		public MDTickerControl()
		{	
			// Selectable is turned off so the control itself does not take input focus.
			this.SetStyle(ControlStyles.Selectable, false);

			SuspendLayout();

			myHeader=new HeaderControl();
			myHeader.Size = new System.Drawing.Size(this.Width, myHeader.RecommendedHeight);
			myHeader.MovingEnabled = false;
			this.Controls.Add(myHeader);

            myHeader.Items.Add(new HeaderItem( "Time", EHorAlign.Left, 10.0, MDTckFields.EMDTkTime ));
			myHeader.Items.Add(new HeaderItem( "Level", EHorAlign.Left, 10.0, MDTckFields.EMDTkMM ));
			myHeader.Items.Add(new HeaderItem( "Bid/Ask", EHorAlign.Center, 10.0, MDTckFields.EMDTkBorA ));
			myHeader.Items.Add(new HeaderItem( "Price", EHorAlign.Center, 20.0, MDTckFields.EMDTkPrice ));
			myHeader.Items.Add(new HeaderItem( "Size", EHorAlign.Center, 10.0, MDTckFields.EMDTkSize ));
		
			myGrid = new MDTickerGridControl(myHeader);
			this.Controls.Add(myGrid);

			ResumeLayout(false);

		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion DISPOSE
		#region DomObjectContainer Members

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("Header", myHeader);
		}

		#endregion

		#region Resizing

		protected override void OnLayout(LayoutEventArgs levent)
		{
			myHeader.Width = this.Width;
			// The header keeps its default top of 0. Example: a 300x200 control with a 20-pixel
			// header places the grid at (0,20), 300 wide and 180 high.
			myGrid.Bounds = new Rectangle(0, myHeader.Height, Width, Height-myHeader.Bottom);
		}

		#endregion

		#region Private types/Methods

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion

		#region Private member members

		private enum MDTckFields	
		{ 
			EMDFNone,
			EMDTkTime,
			EMDTkMM,
			EMDTkBorA,
			EMDTkPrice,
			EMDTkAction,
			EMDTkSize
		};
		
		private System.ComponentModel.Container components;
		private HeaderControl myHeader;
		private MDTickerGridControl myGrid;
		#endregion
	

	}
}
