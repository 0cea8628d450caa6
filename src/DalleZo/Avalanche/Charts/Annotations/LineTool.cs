/*
 * Provides a chart creation tool that builds line annotations, and the anchor point type that
 * holds one chart position as a date and a value. LineTool gives its base tool a factory delegate
 * that produces a new LineObject. AnchorPoint stores, copies and sets its date and value, and
 * reads or writes them as an AnchorPoint XML element.
 */
using System;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class LineTool : ObjectWithTwoControlPointsCreationTool
	{
		/// <summary>
		/// Static, so a value set through CreatorType on any LineTool is seen by every LineTool.
		/// </summary>
		private static Type myCreatorType;

		public LineTool(Chart c)
			: base(
			c,
			new LayerObjectWithTwoControlPointsFactory(CreateObject)
			)
		{
			myActionDescription = "Line";
		}

		/// <summary>
		/// Handed to the factory in the constructor; each call returns a new LineObject.
		/// </summary>
		private static LayerObjectWithTwoControlPoints CreateObject()
		{
			return new LineObject();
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

	[Serializable]
	public class AnchorPoint : ControlPoint
	{
		/// <summary>
		/// NaN and DateTime.MinValue are the defaults until SetTo, Read or a copying constructor
		/// assigns a position.
		/// </summary>
		private double myValue = double.NaN;
		private DateTime myDateTime = DateTime.MinValue;
		private bool myVisible;


		public AnchorPoint(bool visible)
		{
			myVisible = visible;
		}

		public AnchorPoint(DateTime DTValue, double Value, bool visible)
		{
			myValue = Value;
			myDateTime = DTValue;
		}

		public AnchorPoint(ControlPoint otherPoint)
		{
			myValue = otherPoint.GetValue();
			myDateTime = otherPoint.GetDateTime();
		}

		/// <summary>
		/// The position comes from the reader, but visibility comes from the argument, because the
		/// XML holds no visibility.
		/// </summary>
		public AnchorPoint(System.Xml.XmlReader reader, bool visible): this(visible)
		{
			Read(reader);
		}

		/// <summary>
		/// Reads a DateTime element followed by a Value element inside AnchorPoint, the same order
		/// in which Save writes them.
		/// </summary>
		public void Read(System.Xml.XmlReader reader)
		{
			using(DalleZo.Utility.XmlReadBlock block = new DalleZo.Utility.XmlReadBlock(reader, "AnchorPoint"))
			{
				myDateTime = DalleZo.Utility.XmlUtils.ReadDateTimeElement(reader, "DateTime");
				myValue = DalleZo.Utility.XmlUtils.ReadDoubleElement(reader, "Value");
			}
		}

		public void Save(System.Xml.XmlWriter writer, DalleZo.Avalanche.Utility.ObjectToIdMap sharedObjects)
		{
			using (DalleZo.Utility.XmlWriteBlock block = new DalleZo.Utility.XmlWriteBlock(writer, "AnchorPoint"))
			{
				DalleZo.Utility.XmlUtils.WriteDateTimeElement(writer, "DateTime", myDateTime);
				DalleZo.Utility.XmlUtils.WriteDoubleElement(writer, "Value", myValue);
			}
		}

		#region ControlPoint Members

		#region we have only two controls points for this object to control
		public DateTime GetDateTime()
		{
			return myDateTime;
		}

		public double GetValue()
		{
			return myValue;
		}

		public bool GetVisible()
		{
			return myVisible;
		}
		#endregion
		#endregion

		#region we have only two controls points in this object
		public void SetTo(DateTime dtValue, double Value)
		{
			myValue = Value;
			myDateTime = dtValue;
		}

		public bool IsValid
		{
			get
			{
				return (myValue != double.NaN && myDateTime != DateTime.MinValue); ;
			}
		}
		#endregion
	}
}
