using System;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A point of an option source chart in value coordinates: x on the X axis (a price, a date or
	/// a volatility), y on the Y axis. Empty is the point with both values NaN.
	/// </summary>
	[Serializable]
	public struct PointData
	{
		public double x;
		public double y;

		public static readonly PointData Empty = new PointData(double.NaN, double.NaN);

		public PointData(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Makes the point Empty.
		/// </summary>
		public void Clear()
		{
			x = double.NaN;
			y = double.NaN;
		}

		public bool Equals(double x, double y)
		{
			return this.x == x && this.y == y;
		}

		public override bool Equals(object obj)
		{
			return obj is PointData && this == (PointData)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public static bool operator ==(PointData a, PointData b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(PointData a, PointData b)
		{
			return !(a == b);
		}

		/// <summary>
		/// True when either value is NaN, as for Empty.
		/// </summary>
		public static bool IsNaN(PointData point)
		{
			return double.IsNaN(point.x) || double.IsNaN(point.y);
		}
	}
}
