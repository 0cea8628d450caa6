/*
 * Sets up a two-control-point creation tool whose factory makes a new EllipseObject for each shape
 * drawn, labelled "Ellipse".
 */
using System;

using DalleZo.Avalanche;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class EllipseTool : ObjectWithTwoControlPointsCreationTool		   
	{
		/// <summary>
		/// Static, so a CreatorType set through one EllipseTool is seen by every instance.
		/// </summary>
		private static Type	myCreatorType;

		public	EllipseTool(Chart chart) : base(chart,new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
			myActionDescription = "Ellipse";
		}
		private static LayerObjectWithTwoControlPoints CreateObject()
		{
			return new EllipseObject();
		}
		public override Type CreatorType
		{
			get
			{
				return myCreatorType;
			}
			set
			{
				myCreatorType = value;
			}
		}
	}
}
