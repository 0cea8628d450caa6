using System;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;
using System.Drawing.Drawing2D;
using System.Drawing;
using Point = System.Drawing.Point;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// GetFanLine, SetAngle and SetFanLineVisible each take an index that selects one fan line.
	/// </summary>
	public interface GannFannCommon :
		LayerObject,
		ControlPoints,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject
	{	bool[] VisibleLines { get; }
		LineItem GetFanLine(int index);
		float[] Angles { get; }
		void SetAngle(int index, float Val);
		void SetFanLineVisible(int index, bool visible);
	}

	/// <summary>
	/// The interface is a common ancestor for all types which are LayerObject
	/// (stored in zOrder-zero-layer) and have single control point. Just a template method
	/// SetPosition was added to common LayerObject interface.
	/// </summary>
	public interface LayerObjectWithOneControlPoint : 
		LayerObject,
		ControlPoints,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	// point in client coordinate to double value-coords conversion will be inside interface method
		// so that we will not need to know actual control point size
		void SetPosition(Point p);
		// called when user resize selected object - selection start is remembered
		void SetStartSelection();
	}

	/// <summary>
	/// Adds to LayerObjectWithOneControlPoint facilities to set control point position
	/// from any value/DateTime pair. Such function can be called when data source changing.
	/// DateTime value is UTC.
	/// </summary>
	public interface LayerObjectWithOneControlPoint2 : 
		LayerObjectWithOneControlPoint, 
		LayerObject,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	// in UTC
		/// <summary>
		/// dt must be UTC and Value is in value coordinates, so no client-point conversion takes
		/// place here.
		/// </summary>
		void SetPosition(System.DateTime dt, double Value);
	}

	public delegate LayerObjectWithOneControlPoint LayerObjectWithOneControlPointFactory();

	/// <summary>
	/// The interface is a common ancestor for all types which are LayerObject
	/// (stored in zOrder-zero-layer) and have two control points. Just template method
	/// SetStartPosition/SetEndPosition were added to common LayerObject interface.
	/// </summary>
	public interface LayerObjectWithTwoControlPoints : 
		LayerObject,
		ControlPoints,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	// added to set control point by mouse location
		/// <summary>
		/// Points are client coordinates. Conversion to date/value coordinates happens inside the
		/// implementation.
		/// </summary>
		void SetStartPosition(Point p);
		void SetEndPosition(Point p);
		void SetStartSelection();
	}

	/// <summary>
	/// Adds to LayerObjectWithTwoControlPoints set-end-point template
	/// method which is using both value and DateTime
	/// </summary>
	public interface LayerObjectWithTwoControlPoints2 : 
		LayerObjectWithTwoControlPoints, 
		LayerObject,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	// in UTC
		/// <summary>
		/// The date must be UTC. This lets the end point follow a data-source change without a
		/// mouse location.
		/// </summary>
		void SetEndPosition(System.DateTime dt, double Value);
	}

	/// <summary>
	/// The LayerObjectWithTwoControlPoints3 interface extends lets
	/// update both control points without moving the layer object
	/// </summary>
	public interface LayerObjectWithTwoControlPoints3 : 
		LayerObjectWithTwoControlPoints2, 
		LayerObjectWithTwoControlPoints, 
		LayerObject,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	// in UTC
		/// <summary>
		/// Together with SetEndPosition(DateTime, double), both points can be set from data alone.
		/// </summary>
		void SetStartPosition(System.DateTime dt, double Value);
	}

	public delegate LayerObjectWithTwoControlPoints LayerObjectWithTwoControlPointsFactory();
	
    /// <summary>
    /// Each AlternativeName is a second serialized name accepted for the member. "Forward" maps to
    /// IntoPast and "Backward" to IntoFuture, so keep these pairings and member names as they are
    /// or saved data will read differently.
    /// </summary>
    [Serializable]
	public enum LineExtension
	{	None,
        [DalleZo.Utility.Serialization.AlternativeName("Forward")]  
		IntoPast,
        [DalleZo.Utility.Serialization.AlternativeName("Backward")]  
		IntoFuture,
        [DalleZo.Utility.Serialization.AlternativeName("ForwardNatural")]  
		ThroughPoint2,
        [DalleZo.Utility.Serialization.AlternativeName("BackwardNatural")]  
		ThroughPoint1, 
		Both
	};

	/// <summary>
	/// Visual object data source makes decision about how a level
	/// is displayed to the user.  This data is returned by some factory
	/// (data source) for particular level line, based on attribute values
	/// among other things.
	/// </summary>
	public interface LineVisualObjectDataSource
	{
		/// <summary>
		/// Returns level line data for specific visual object, in specific context.
		/// </summary>
		/// <param name="vobj">Visual Object.</param>
		/// <param name="context">Rendering context.</param>
		/// <returns></returns>
		LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context);
	}

	// mix for objects which has layer provider
	public interface ObjectWithLayerProvider
	{	LayerProvider LayerProvider { get; set; }
	}
	// factory delegate...
	public delegate Layer LayerProvider();
}
