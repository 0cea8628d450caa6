/*
 * Builds a toolbar group holding one common plug-in toolbar and one drawing-tools toolbar, both
 * created in the constructor and kept in read-only fields.
 */
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSToolbarGroup : EasyToolbarGroup
	{
		#region Public Members
		
		public readonly OSToolbar_CommonPlugIn   CommonPlugIn;
		public readonly OSToolbar_DrawingTools   DrawingTools;
		
		public OSToolbarGroup()
		{
			this.CommonPlugIn  = new OSToolbar_CommonPlugIn();
			this.DrawingTools = new OSToolbar_DrawingTools();
			
			this.Add(CommonPlugIn, DrawingTools);
		}
		
		#endregion
	}
}
