using System.Drawing;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Paints the background of the chart's components (layer groups, scales, header cells). A
	/// painter is saved with the chart colours and read back through a constructor taking an
	/// XmlReader and an IdToObjectMap.
	/// </summary>
	public interface BackgroundPainter : Saveable
	{
		/// <summary>
		/// Fills the whole client area of the component.
		/// </summary>
		void PaintBackground(Graphics g, HostedComponent component, RenderingContext context);
	}
}
