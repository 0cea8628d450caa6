using System;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Draws a ray: pressing the mouse sets its start, releasing it the point it runs through.
	/// </summary>
	[Serializable]
	public class RayTool : ObjectWithTwoControlPointsCreationTool
	{
		/// <summary>
		/// Shared by every ray tool, like the other creation tools.
		/// </summary>
		private static Type myCreatorType;

		public RayTool(Chart c)
			: base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
			myActionDescription = "Ray";
		}

		private static LayerObjectWithTwoControlPoints CreateObject()
		{
			return new RayObject();
		}

		public override Type CreatorType
		{
			get { return myCreatorType; }
			set { myCreatorType = value; }
		}
	}
}
