/*
 * Holds plain drawing data for chart annotations. A line has two endpoints, three texts,
 * control-point flags and optional time/value extended data; an arc has two points, two values and
 * a direction; a rectangle has top, left, width and height. Coordinates are stored as floats and
 * exposed both as floats and as int properties that truncate toward zero. No setter or constructor
 * validates its input.
 */
using System;


using DalleZo.Avalanche;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	///  Represents line extended data.
	/// </summary>
	public class LineVisualObjectExtendedData
	{
		public readonly DateTime T1;
		public readonly DateTime T2;
		public readonly double Val1;
		public readonly double Val2;

		public LineVisualObjectExtendedData(DateTime t1,DateTime t2,double val1,double val2)
		{
			T1 = t1;
			T2 = t2;
			Val1 = val1;
			Val2 = val2;
		}

		/// <summary>
		/// Copies all four fields. A null argument throws NullReferenceException here, and
		/// SetExtendedData passes that on when it is given null.
		/// </summary>
		public LineVisualObjectExtendedData(LineVisualObjectExtendedData other)
		{
			T1 = other.T1;
			T2 = other.T2;
			Val1 = other.Val1;
			Val2 = other.Val2;
		}
	}


	/// <summary>
	/// Represents class for storing Line drawing data.
	/// This is a convenience implementation of LineVisualObjectDataSource interface.
	/// You can use it as an alternative for more complex data source.
	/// </summary>
	public struct LineVisualObjectData
	{
		private float myX1;
		private float myY1;
		private float myX2;
		private float myY2;
		private bool myDrawControlPoint1;
		private bool myDrawControlPoint2;
		private string myText1;
		private string myText2;
		private string myLineText;
		/// <summary>
		/// Stored inverted so that a default-initialized struct, whose fields are all false, reads
		/// as visible through IsVisible.
		/// </summary>
		private bool myIsInvisible; // negativity is required by struct rules.

		/// <summary>
		/// Null means no extended data. SetData resets it to null, so SetExtendedData must be
		/// called after SetData, not before.
		/// </summary>
		private LineVisualObjectExtendedData myExtendedData; 

		public LineVisualObjectData(float x1, float y1,float x2,float y2, bool drawControlPoint1, bool drawControlPoint2)
		{
			myX1 = x1;
			myY1 = y1;
			myX2 = x2;
			myY2 = y2;
			myDrawControlPoint1 = drawControlPoint1;
			myDrawControlPoint2 = drawControlPoint2;
			myIsInvisible = false;
			myLineText = null;
			myText1 = null;
			myText2 = null;
			myExtendedData = null;
		}

		/// <summary>
		/// Unlike the constructor, this leaves the three texts and the visibility flag unchanged.
		/// </summary>
		public void SetData(float x1, float y1,float x2,float y2, bool drawControlPoint1, bool drawControlPoint2)
		{
			myX1 = x1;
			myY1 = y1;
			myX2 = x2;
			myY2 = y2;
			myDrawControlPoint1 = drawControlPoint1;
			myDrawControlPoint2 = drawControlPoint2;
			myExtendedData = null;
		}
		public void SetExtendedData(LineVisualObjectExtendedData extendedData)
		{
			// Stores a copy, so the struct never shares the caller's instance.
			myExtendedData = new LineVisualObjectExtendedData(extendedData);
		}

		public LineVisualObjectExtendedData ExtendedData
		{
			get
			{
				return myExtendedData;
			}

		}		
		public bool HasExtendedData
		{
			get
			{
				return !(myExtendedData==null);
			}

		}
		/// <summary>
		/// The cast truncates toward zero: 3.7 gives 3, and -1.5 gives -1. Use X1F where the
		/// fraction matters.
		/// </summary>
		public int X1
		{
			get
			{
				return (int)myX1;
			}

		}		
		public int Y1
		{
			get
			{
				return (int)myY1;
			}
		}
		public int X2
		{
			get
			{
				return (int)myX2;
			}

		}		
		public int Y2
		{
			get
			{
				return (int)myY2;
			}

		}		
		public float X1F
		{
			get
			{
				return myX1;
			}

		}		
		public float Y1F
		{
			get
			{
				return myY1;
			}
		}

		public float X2F
		{
			get
			{
				return myX2;
			}

		}		
		public float Y2F
		{
			get
			{
				return myY2;
			}
		}

		public string PointText1
		{
			get
			{
				// A null text reads as an empty string, so this getter never returns null.
				if(myText1==null)
				{
					return "";
				}
				return myText1;
			}
			set
			{
				myText1 = value;
			}
		}
		public string PointText2
		{
			get
			{
				if(myText2==null)
				{
					return "";
				}
				return myText2;
			}
			set
			{
				myText2 = value;
			}
		}
		public string LineText
		{
			get
			{
				if(myLineText==null)
				{
					return "";
				}
				return myLineText;
			}
			set
			{
				myLineText = value;
			}
		}
		public bool DrawControlPoint1
		{
			get
			{
				return myDrawControlPoint1;
			}
		}		
		public bool DrawControlPoint2
		{
			get
			{
				return myDrawControlPoint2;
			}
		}
		public bool IsVisible
		{
			get
			{
				return !myIsInvisible;
			}
			set
			{
				myIsInvisible = !value;
			}
		}
	}


	/// <summary>
	/// Represents the Arc that has moveable control points.
	/// This is a convenience implementation of ArcVisualObjectDataSource interface.
	/// You can use it as an alternative for more complex data source.
	/// </summary>
	public struct ArcVisualObjectData
	{
		private float myX1;
		private float myY1;
		private float myX2;
		private float myY2;
		private double myValue1;
		private double myValue2;
		private bool myDownwardArc;

		/// <summary>
		/// Value1 and Value2 are not touched here; they are set through their own properties. The
		/// struct has no constructor, so a new instance starts with every coordinate and value at
		/// zero and DownwardArc false.
		/// </summary>
		public void SetData(float x1, float y1,float x2,float y2, bool downward)
		{
			myX1 = x1;
			myY1 = y1;
			myX2 = x2;
			myY2 = y2;
			myDownwardArc = downward;
		}

		public float X1
		{
			get
			{
				return myX1;
			}
		}		
		public float Y1
		{
			get
			{
				return myY1;
			}
		}
		public float X2
		{
			get
			{
				return myX2;
			}

		}		
		public float Y2
		{
			get
			{
				return myY2;
			}

		}		
		public double Value1
		{
			get
			{
				return myValue1;
			}
			set
			{
				myValue1 = value;
			}
		}
		public double Value2
		{
			get
			{
				return myValue2;
			}
			set
			{
				myValue2 = value;
			}
		}
		public bool DownwardArc
		{
			get
			{
				return myDownwardArc;
			}
		}
	}

	/// <summary>
	/// Represents the rectangle area which has moveable borders.
	/// This is a convenience implementation of RectVisualObjectDataSource interface.
	/// You can use it as an alternative for more complex data source.
	/// </summary>
	public class RectVisualObjectDataImpl : RectVisualObjectData
	{
		private float myTop;
		private float myLeft;
		private float myWidth;
		private float myHeight;
		/// <summary>
		/// The parameters come top first, then left, which is the reverse of the usual x, y order.
		/// </summary>
		public void SetDataF(float top, float left, float width, float height)
		{
			myTop		=	top;
			myLeft		=	left;
			myWidth = width;
			myHeight = height; 
		}

		/// <summary>
		/// Truncates in the same way as the line struct's int properties; TopF and the other F
		/// properties give the exact values.
		/// </summary>
		public int Top
		{
			get
			{
				return (int)myTop;
			}
		}
		public int Left
		{
			get
			{
				return (int)myLeft;
			}
		}
		public int Width
		{
			get
			{
				return (int)myWidth;
			}
		}
		public int Height
		{
			get
			{
				return (int)myHeight;
			}
		}		
		public float TopF
		{
			get
			{
				return myTop;
			}
		}
		public float LeftF
		{
			get
			{
				return myLeft;
			}
		}
		public float WidthF
		{
			get
			{
				return myWidth;
			}
		}
		public float HeightF
		{
			get
			{
				return myHeight;
			}
		}
	}

}
