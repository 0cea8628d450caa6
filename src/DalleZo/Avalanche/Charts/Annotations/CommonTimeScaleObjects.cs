using System;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// The interface extending CommonTimeScale object to use by all TS objects
	/// which have only one control point.
	/// </summary>
	public interface TimeScaleObjectWithOneControlPoint :
		TimeScaleObject,
		ControlPoints,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	// point in client coordinate to double value-coords conversion will be inside interface method
		// so that we will not need to know actual control point size
		void SetPosition(System.Drawing.Point p);
		// called when user resize selected object - selection start is remembered
		void SetStartSelection();
	}

	/// <summary>
	/// The interface extending CommonTimeScale object to use by all TS objects
	/// which have only one control point. This interface adds method which
	/// set control point position from date&amp;value.
	/// </summary>
	public interface TimeScaleObjectWithOneControlPoint2 :
		TimeScaleObjectWithOneControlPoint,
		TimeScaleObject,
		System.IDisposable,
		DomObject,
		Saveable,
		ManipulableObject,
		Annotation
	{	void SetPosition(System.DateTime dt, double Value);
	}

	/// <summary>
	/// The factory returns a one-point time scale object. It is positioned from a client Point, or
	/// from a UTC date and value when it also implements the "2" interface.
	/// </summary>
	public delegate TimeScaleObjectWithOneControlPoint TimeScaleObjectWithOneControlPointFactory();
}
