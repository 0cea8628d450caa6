namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Raised by a chart when its contents (panes, layers, objects or colours) changed.
	/// </summary>
	public delegate void ChartChanged(Chart chart);
}
