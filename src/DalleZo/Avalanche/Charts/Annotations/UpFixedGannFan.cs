/*
 * Creation tool whose factory builds a FixedGannFanObject with flag false, described as "Up Gann
 * Fan"; CreatorType is one static slot shared by every instance.
 */
using System;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class UpFixedGannFan : ObjectWithOneControlPointCreationTool
	{
		private static Type myCreatorType;

		public UpFixedGannFan(Chart c)
			: base(c, CreateObject)
		{
			myActionDescription = "Up Gann Fan";
		}

		private static LayerObjectWithOneControlPoint CreateObject()
		{
			return new FixedGannFanObject(false);
		}

		public override Type CreatorType
		{
			get { return myCreatorType; }
			set { myCreatorType = value; }
		}
	}
}
