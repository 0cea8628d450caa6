using System;
using System.Drawing;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// The parameter order is top before left, unlike RectangleF(x, y, width, height). Callers must
	/// not swap them.
	/// </summary>
	public interface RectVisualObjectData
	{	void SetDataF(float top, float left, float width, float height);
	}

	/// <summary>
	/// Visual object data source makes decision about how a level
	/// is displayed to the user.  This data is returned by some factory
	/// (data source) for particular level line, based on attribute values
	/// among other things.
	/// </summary>
	public interface RectVisualObjectDataSource
	{
		/// <summary>
		/// Returns level line data for specific visual object, in specific context.
		/// </summary>
		/// <param name="vobj">Visual Object.</param>
		/// <param name="context">Rendering context.</param>
		/// <returns></returns>
		RectangleF GetData(VisualObject vobj, LayerRenderingContext context);
	}
}
