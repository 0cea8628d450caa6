using System;
using DalleZo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Visual object data source makes decision about how a level
	/// is displayed to the user.  This data is returned by some factory
	/// (data source) for particular level line, based on attribute values
	/// among other things.
	/// </summary>
	public interface CycleVisualObjectDataSource
	{
		/// <summary>
		/// Returns level line data for specific visual object, in specific context.
		/// </summary>
		/// <param name="vobj">Visual Object.</param>
		/// <param name="context">Rendering context.</param>
		/// <returns></returns>
		LineVisualObjectData GetData(CycleItem vobj, LayerRenderingContext context);
	}
}
