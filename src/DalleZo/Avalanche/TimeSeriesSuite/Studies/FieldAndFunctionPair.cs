using System;

using DalleZo.Utility.Marshaling;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// Encapsulate pair of TimeSeriesField and ObjectHandle2 of VectorFunction instance 
	/// </summary>
	[Serializable]
	public class FieldAndFunctionPair
	{
		/// <summary>
		/// Field such as TimeSeriesField.Open
		/// </summary>
		public readonly TimeSeriesField Field;
		/// <summary>
		/// Object handle containing VectorFunction instance
		/// </summary>
		public readonly ObjectHandle2 Function;
		
		public FieldAndFunctionPair(TimeSeriesField field, ObjectHandle2 function)
		{
			this.Field= field;
			this.Function= function;
		}

		/// <summary>
		/// Wraps this pair in a one-element array.
		/// </summary>
		public FieldAndFunctionPair[] AsArray()
		{
			return new FieldAndFunctionPair[] {this};
		}
		
	}
}
