/*
 * Chart creation tool that uses the two-control-point factory to produce new Fibonacci arc
 * objects, each marked as still being drawn.
 */
using System;

using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class FibonacciArc : ObjectWithTwoControlPointsCreationTool
	{
		public FibonacciArc(Chart c)
			: base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
			myActionDescription = "Fibonacci Arc";
		}

		private static LayerObjectWithTwoControlPoints CreateObject() 
		{ 
			FibonacciArcObject newItem = new FibonacciArcObject();
			newItem.StillDrawing = true;
			return newItem;
		}

		/// <summary>
		/// Static field, so every FibonacciArc instance shares the same CreatorType.
		/// </summary>
		static Type myCreatorType;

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
