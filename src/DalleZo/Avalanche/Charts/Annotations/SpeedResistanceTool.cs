/*
 * A creation tool for speed resistance objects: the base two-point creation tool drives the
 * interaction, and the factory creates each new SpeedResistanceObject.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[System.Serializable]
	public class SpeedResistanceTool : ObjectWithTwoControlPointsCreationTool
	{
		/// <summary>
		/// Static, so all instances of this tool share one creator type.
		/// </summary>
		static Type myCreatorType;
		public SpeedResistanceTool(Chart c)
			: base(c, new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
			myActionDescription = "Speed Resistance";
		}

		static LayerObjectWithTwoControlPoints CreateObject()
		{
			return new SpeedResistanceObject();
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
