using System;
using System.Resources;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Unlike the other data sources, this receives a layer group rendering context rather than a
	/// single layer context.
	/// </summary>
	public interface TimeScaleLineVisualObjectDataSource
	{
		/// <summary>
		/// Returns level line data for specific visual object, in specific context.
		/// </summary>
		/// <param name="lineItem">Visual Object.</param>
		/// <param name="context">Rendering context.</param>
		/// <returns></returns>
		LineVisualObjectData GetData(TimeScaleLineItem lineItem, LayerGroupRenderingContext context);
	}
}
