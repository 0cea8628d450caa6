using System;
using DalleZo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// One(!) control point in UTC coords 
	/// </summary>
	public struct PointData
	{	public DateTime DateValue;
		/// <summary>
		/// Value-axis coordinate paired with DateValue, which is in UTC.
		/// </summary>
		public double DblValue;
	}
}
