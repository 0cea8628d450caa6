using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Asked by the screen host on a mouse drag whether, and how, the hosted component can be
	/// dragged. The shims set it to ask the chart's active tool.
	/// </summary>
	public delegate ECanDrag CanDragDelegate(HostedComponent component, MouseEventArgs args);
}
