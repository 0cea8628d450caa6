/*
 * Creation tool whose factory builds a FixedGannFanObject with flag true, described as "Down Gann
 * Fan"; CreatorType is one static slot shared by every instance.
 */
using System;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class DownFixedGannFan : ObjectWithOneControlPointCreationTool
	{
		private static Type myCreatorType;

		public DownFixedGannFan(Chart c)
			: base(c, CreateObject)
		{
			myActionDescription = "Down Gann Fan";
		}

		private static LayerObjectWithOneControlPoint CreateObject()
		{
			return new FixedGannFanObject(true);
		}


		public override Type CreatorType
		{
			get { return myCreatorType; }
			set { myCreatorType = value; }
		}
	}
}
