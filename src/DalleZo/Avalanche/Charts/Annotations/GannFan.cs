using System;

using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// A Gann Fan Tool. Act no different from Creation Tool except 
	/// when creating the Gann Fan object must be explicitly declared the tool
	/// that creates it.
	/// </summary>
	[Serializable]
	public class GannFan : ObjectWithTwoControlPointsCreationTool
	{
		/// <summary>
		/// Static field, so setting CreatorType on one GannFan tool changes it for every instance.
		/// </summary>
		private static Type		myCreatorType;

		/// <summary>
		/// Initializes a new instance of the <see cref="GannFan"/> class.
		/// </summary>
		/// <param name="chart">The chart.</param>
		public GannFan(Chart chart) : base(chart,
			new LayerObjectWithTwoControlPointsFactory(CreateObject))
		{
			myActionDescription = "Gann Fan";
		}// ---	end of Constructor	---

		/// <summary>
		/// Factory for the creation tool. Each call returns a fresh fan that has default settings
		/// applied.
		/// </summary>
		private static LayerObjectWithTwoControlPoints	CreateObject()
		{
			return new GannFanObject();
		}// ---	end of CreateObject	---

		/// <summary>
		/// Type of the creator.
		/// </summary>
		/// <value></value>
		public override Type  CreatorType
		{
			get
			{
				return myCreatorType;
			}
			set
			{
				myCreatorType = value;
			}
		}// ---	end of CreatorType	---
	}// ---	end of GannFan	---
}
