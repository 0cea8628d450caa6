/*
 * Builds record and boolean expressions over an in-memory kit and checks that their values follow
 * quote changes. QuoteKit hands out one shared Quote per symbol. Setting a field on it raises
 * FieldsChangedEvent at once, so a data source created by RecordExpressionCreator sees the change
 * before the next assertion. It also checks where a malformed expression is reported and how a
 * symbol list for an average is validated.
 */
using System;
using System.Collections;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExtendedFunctionsCommon;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;
using Record = DalleZo.Avalanche.RecordSuite.Record;

namespace Avalanche.Tests
{
	public class RecordExpressionTests
	{
		/// <summary>
		/// A quote with an opening and a last price whose changes are announced as a feed does.
		/// </summary>
		private class Quote : RefCountedImpl, Record
		{
			/// <summary>
			/// Maps each field that was set to its Price. A field never set reads as the undefined
			/// value for its type.
			/// </summary>
			private readonly Hashtable myValues = new Hashtable();

			public void Set(RecordField field, double value)
			{
				// The change is announced at once, and only for the field that was set, so
				// listeners update before Set returns.
				myValues[field] = new Price(value);
				if (FieldsChangedEvent != null)
					FieldsChangedEvent(this, new RecordField[] { field });
			}

			public RecordField[] GetFields()
			{
				return new RecordField[] { StandardRecordFields.LAST, StandardRecordFields.OPEN };
			}

			public object ReadField(RecordField field)
			{
				return myValues.Contains(field) ? myValues[field] : Value.GetUndefinedFor(field.FieldType);
			}

			public event FieldsChangedDelegate FieldsChangedEvent;
			public event StatusChanged StatusChangedEvent;
			public bool Initialized { get { return true; } }
			public bool IsSnapshot { get { return false; } set { } }
			public void Refresh() { }
			public StatusCode StatusCode { get { return StatusCode.Ok; } }
			public StatusDescription StatusDescription { get { return new SimpleStatusDescription(StatusCode.Ok); } }
			protected override void dispose() { }
		}

		/// <summary>
		/// Serves one Quote per symbol.
		/// </summary>
		private class QuoteKit : Kit, RecordFacet, SymbolInfoFacet
		{
			/// <summary>
			/// Quotes are created on first use and kept, so kit["IBM"] and every record handed out
			/// for IBM are the same object.
			/// </summary>
			private readonly Hashtable myQuotes = new Hashtable();

			public Quote this[string symbol]
			{
				get
				{
					if (!myQuotes.Contains(symbol))
						myQuotes[symbol] = new Quote();
					return (Quote)myQuotes[symbol];
				}
			}

			public string KitPrefix { get { return "T"; } }
			public void Dispose() { }
			public Record GetRecordFor(SymbolName symbol) { return GetRecordFor(symbol, false); }
			public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
			{
				// The parser hands quoted names on as they are written; kits decode them.
				Quote q = this[symbol.Decoded];
				// Each record handed out adds a reference, which the caller gives back with
				// DecrementRefCount, as Last does.
				q.IncrementRefCount();
				return q;
			}
			public bool ThrottleRecordUpdates { get { return false; } set { } }
			public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, DalleZo.Avalanche.TimeSeriesSuite.Aggregation ag, bool exactTime) { return GetRecordFor(symbol); }
			public RecordField[] GetFields() { return new RecordField[] { StandardRecordFields.LAST, StandardRecordFields.OPEN }; }
			public bool IsQuotesOnlySymbol(SymbolName s) { return false; }
			public LiveFormatDef GetFormatDefFor(SymbolName s) { return GetFormatDefFor(s, false); }
			public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot) { return new SimpleLiveFormatDef(FormatDefinition.Create(2, 1, 1), StatusCode.Ok); }
			public ErgonomicName GetErgonomicNameFor(SymbolName s) { return GetErgonomicNameFor(s, false); }
			public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot) { return new SimpleErgonomicName(s.ToString(), s.ToString(), StatusCode.Ok); }
			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s) { return GetTimeZoneOffsetFor(s, false); }
			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot) { return new SimpleTimeZoneOffset(TimeSpan.Zero); }
		}

		private static double Last(RecordDataSource source)
		{
			// Reads LAST from a fresh record and then gives its reference back.
			Record record = source.GetRecord();
			double value = (double)(Price)record.ReadField(StandardRecordFields.LAST);
			record.DecrementRefCount();
			return value;
		}

		[Fact]
		public void ArithmeticWithFunctionOverRecordFieldsIsEvaluatedAndMalformedOneIsReported()
		{
			MessageQueuePoster.Init();
			QuoteKit kit = new QuoteKit();
			kit["IBM"].Set(StandardRecordFields.OPEN, 100);
			kit["IBM"].Set(StandardRecordFields.LAST, 104);
			kit["MSFT"].Set(StandardRecordFields.LAST, 30);

			RecordDataSource source = RecordExpressionCreator.Create("=SPREAD(IBM, MSFT) * 2 + IBM.OPEN / 4", kit, true);
			// 173 = 2 × 74 + 100 / 4, with 74 = 104 - 30, so SPREAD is the first last price minus
			// the second. After MSFT moves to 34: 2 × 70 + 25 = 165.
			Assert.Equal(173.0, Last(source), 6);
			kit["MSFT"].Set(StandardRecordFields.LAST, 34);
			Assert.Equal(165.0, Last(source), 6);
			source.DecrementRefCount();

			ExpressionException e = Assert.Throws<ExpressionException>(() => RecordExpressionCreator.Create("=IBM.LAST * (2 + 3", kit, true));
			// The input is 18 characters long, so the missing ')' is reported at its last
			// character.
			Assert.Equal(18, e.InputPosition.Column);
		}

		[Fact]
		public void BooleanExpressionFollowsTheQuotes()
		{
			MessageQueuePoster.Init();
			QuoteKit kit = new QuoteKit();
			// The condition is created before any quote has a value. It is true once IBM is 104
			// and MSFT is 30, since 104 > 100 and 30 is not above 104.
			BooleanDataSource condition = RecordExpressionCreator.CreateBooleanDataSource("=IBM.LAST > 100 AND NOT MSFT.LAST > IBM.LAST", kit, true);
			kit["MSFT"].Set(StandardRecordFields.LAST, 30);
			kit["IBM"].Set(StandardRecordFields.LAST, 104);
			Assert.True(condition.IsValid());
			Assert.True(condition.ReadCurrentValue());

			// MSFT at 120 is above IBM's 104, so the NOT fails; IBM at 99 fails the first test.
			kit["MSFT"].Set(StandardRecordFields.LAST, 120);
			Assert.False(condition.ReadCurrentValue());
			kit["MSFT"].Set(StandardRecordFields.LAST, 30);
			kit["IBM"].Set(StandardRecordFields.LAST, 99);
			Assert.False(condition.ReadCurrentValue());
			condition.DecrementRefCount();
		}

		[Fact]
		public void ConditionOnAFieldOtherThanLastFollowsThatField()
		{
			MessageQueuePoster.Init();
			QuoteKit kit = new QuoteKit();
			BooleanDataSource condition = RecordExpressionCreator.CreateBooleanDataSource("=IBM.OPEN > 100", kit, true);
			kit["IBM"].Set(StandardRecordFields.OPEN, 104);
			Assert.True(condition.ReadCurrentValue());
			kit["IBM"].Set(StandardRecordFields.OPEN, 99);
			Assert.False(condition.ReadCurrentValue());
			condition.DecrementRefCount();
		}

		[Fact]
		public void EverySymbolOfAnAverageIsChecked()
		{
			SymbolValidityChecker checker = new TestSymbolWithAnalyticsValidityChecker();
			// The names are raised to upper case and split at commas. "1X" is refused, and the
			// message carries "#1", the place of the bad symbol in the list.
			Assert.Equal(new string[] { "IBM", "MSFT" }, EFCommon.ParseRawString("ibm, msft", new InputPosition(1, 1), checker, EFCommon.EERFParamTypes.EERFPTSYMList));
			ExpressionException e = Assert.Throws<ExpressionException>(() => EFCommon.ParseRawString("1X, IBM", new InputPosition(1, 1), checker, EFCommon.EERFParamTypes.EERFPTSYMList));
			Assert.Contains("#1", e.Message);
		}
	}
}
