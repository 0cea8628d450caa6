namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Sub-levels for OrderAttribute by kind of plug-in; a form template takes the first place of
	/// its level.
	/// </summary>
	public static class PluginOrderType
	{
		public const int FormTemplate = 0;
	}
}
