/*
 * Combines two operand data sources, each paired with a field, into one chart data source whose
 * time series is a CompositeSeries built from both operands' series. Names join the operands with
 * "|", while the time zone and format come from the first operand only. The operand references are
 * taken in the constructor, or in OnDeserialization after deserialization, and are released in
 * dispose. ReplaceDataSource can swap one operand's source for another.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Utility;
using System.Runtime.Serialization;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts.Expressions {
	[Serializable]
	public class CompositeChartDataSource : ArithmeticResultChartDataSource, ISerializable, IDeserializationCallback {
		private ChartDataSourceAndField myOperand1;
		private ChartDataSourceAndField myOperand2;

		public CompositeChartDataSource( ChartDataSourceAndField op1, ChartDataSourceAndField op2 ) {
			myOperand1=op1;
			myOperand2=op2;
			myOperand1.IncrementRefCount();
			myOperand2.IncrementRefCount();
		}
		/// <summary>
		/// Reads the operands back without incrementing their counts; OnDeserialization takes those
		/// references once the object graph is complete.
		/// </summary>
		public CompositeChartDataSource( SerializationInfo info, StreamingContext context ) : base(0) {
			myOperand1=(ChartDataSourceAndField) info.GetValue("myOperand1",typeof(object));
			myOperand2=(ChartDataSourceAndField) info.GetValue("myOperand2",typeof(object));
		}
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("myOperand1",myOperand1);
			info.AddValue("myOperand2",myOperand2);
		}
		public override ChartDataSource[] DependingOn {
			get { return new ChartDataSource[] {myOperand1.ChartDataSource, myOperand2.ChartDataSource}; }
		}
		public override bool IsAggregationSpecific() {
			return myOperand1.ChartDataSource.IsAggregationSpecific() || myOperand2.ChartDataSource.IsAggregationSpecific();
		}
		public override bool IsWithDefaultField() {return false;}
		/// <summary>
		/// The combined series offers no extended per-time information, so both overloads return
		/// null.
		/// </summary>
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d) { return null; }
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2) { return null; }
		public override bool TimeSeriesHasFirstTime {get {return false;}}
		/// <summary>
		/// Unlike DependingOn, this uses GetDataSource, whose results GetTimeSeries releases after
		/// use, so the caller owns both returned references.
		/// </summary>
		public ChartDataSource [] GetDataSources() {
			return new ChartDataSource[] {myOperand1.GetDataSource(),myOperand2.GetDataSource()};
		}
		/// <summary>
		/// Sources are compared by reference, and only the first matching operand is replaced: if
		/// both match, operand 2 is left alone, and if neither matches, nothing changes. The
		/// replaced operand keeps its field.
		/// </summary>
		public void ReplaceDataSource(ChartDataSource src, ChartDataSource newsrc) {
			if (myOperand1.ChartDataSource==src) {
				ChartDataSourceAndField old=myOperand1;
				myOperand1=new ChartDataSourceAndField(newsrc,myOperand1.GetField());
				// The old pair is released only after its field has been copied into the new one.
				old.DecrementRefCount();
				return;
			}
			if (myOperand2.ChartDataSource==src) {
				ChartDataSourceAndField old=myOperand2;
				myOperand2=new ChartDataSourceAndField(newsrc,myOperand2.GetField());
				old.DecrementRefCount();
				return;
			}
		}
		public override string GetNameAsEntered() {
			// For operands entered as A and B, the result is "A|B".
			return myOperand1.GetNameAsEntered()+"|"+myOperand2.GetNameAsEntered();
		}
		public override string GetCommonName() {
			return "";
		}
		public override string GetIndividualName() {
			return "";
		}
		public override ErgonomicName GetErgonomicName() {
			ErgonomicName name1=myOperand1.GetErgonomicName();
			ErgonomicName name2=myOperand2.GetErgonomicName();
			ErgonomicName ret=new DalleZo.Avalanche.Utility.CompoundErgonomicName()
				.Append(name1).Append("|").Append(name2);
			DecrementRefCounts(name1,name2);
			return ret;
		}
		public override TimeZoneOffset GetTimeZoneOffset() {
			ChartDataSource op1=myOperand1.ChartDataSource;
			TimeZoneOffset ret=op1.GetTimeZoneOffset();
			return ret;
		}
		public override LiveFormatDef GetFormatDef() {
			return myOperand1.ChartDataSource.GetFormatDef();
		}

		public override TimeSeries GetTimeSeries() {
			// The operand sources and series fetched here are released once the CompositeSeries is
			// built; the returned series belongs to the caller.
			ChartDataSource op1=myOperand1.GetDataSource();
			ChartDataSource op2=myOperand2.GetDataSource();
			TimeSeries tsop1=op1.GetTimeSeries();
			TimeSeries tsop2=op2.GetTimeSeries();
			TimeSeries ret=new DalleZo.Avalanche.TimeSeriesSuite.Utilities.CompositeSeries(new TimeSeries[] {tsop1,tsop2});
			DecrementRefCounts(tsop1,tsop2,op1,op2);
			return ret;
		}
		/// <summary>
		/// The result exposes a single double field, whatever fields the operands have.
		/// </summary>
		public override TimeSeriesField[] Fields {
			get {return new TimeSeriesField[] {StandardFields.DefaultDoubleField};}
		}
		protected override void dispose() {
			// Base cleanup runs first, then the two operand references are released.
			base.dispose();
			myOperand1.DecrementRefCount();
			myOperand2.DecrementRefCount();
		}
		void IDeserializationCallback.OnDeserialization(object sender) {
			OnDeserialization();
		}
		/// <summary>
		/// Restores the operand references that the serialization constructor did not take.
		/// </summary>
		protected override void OnDeserialization() {
			base.OnDeserialization();
			myOperand1.IncrementRefCount();
			myOperand2.IncrementRefCount();
		}
	}
}
