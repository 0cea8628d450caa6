// Stand-in for the footprint chart control (MarketDeltaCtrl.FootprintCtrl). The native chart
// control cannot be had; this plain control keeps its footprint and display type and draws only its
// background.
using System.Windows.Forms;

namespace MarketDeltaCtrl
{
	public class FootprintCtrl: Control
	{
		public enum DispType
		{
			BarChart,
			Delta,
			Bid_Ask,
			Volume
		}

		private DispType myDisplayType = DispType.BarChart;
		private object myFootprint;

		public DispType DisplayType
		{
			get { return myDisplayType; }
			set { myDisplayType = value; Invalidate(); }
		}

		/// <summary>
		/// The footprint data the chart shows.
		/// </summary>
		public object Footprint
		{
			get { return myFootprint; }
			set { myFootprint = value; Invalidate(); }
		}

		/// <summary>
		/// Starts the chart over after the footprint was cleared or changed.
		/// </summary>
		public void Reset()
		{
			Invalidate();
		}

		/// <summary>
		/// Takes one update of the footprint.
		/// </summary>
		public void Update(object footprintUpdate)
		{
			Invalidate();
		}
	}
}
