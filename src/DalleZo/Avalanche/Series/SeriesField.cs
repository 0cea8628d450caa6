/*
 * Wraps a field's name and type; equality and hashing use only the name, ignoring case, so two
 * fields with different types but names like "Close" and "CLOSE" count as the same key.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Series
{
	internal class SeriesField : ISeriesField
	{
		public SeriesField(string name, Type type)
		{
			myName=name;
			myType=type;
		}
		/// <summary>
		/// Copies name and type from another field or from a time-series field.
		/// </summary>
		public SeriesField(SeriesField other) : this(other.Name, other.Type) {}
		public SeriesField(TimeSeriesField tsField) : this(tsField.Name, tsField.FieldType) {}

		#region ISeriesField Members
		public string Name
		{
			get { return myName; }
		}
		public Type Type
		{
			get { return myType; }
		}
		#endregion

		/// <summary>
		/// Only SeriesField instances can match; the comparison uses the current culture, ignoring
		/// case, which agrees with GetHashCode below.
		/// </summary>
		public override bool Equals(object obj)
		{
			SeriesField other=obj as SeriesField;
			if(other==null) return false;
			return string.Compare(myName, other.myName, true)==0;
		}
		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(myName);
		}
		private	string myName;
		private	Type myType;
	}
}
