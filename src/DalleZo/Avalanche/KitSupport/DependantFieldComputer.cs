/*
 * Derives computed record fields from the raw fields a record already holds, and keeps track of
 * which raw fields each computed one is built from. ComputeDependantField reads the source fields
 * from a Record and returns a boxed value whose type depends on the field: Price, string, bool,
 * double, int or DateOrDateTime. ExpandListOfChangedFieldsWithDependantFields uses the
 * OurFieldDependencies table so that a change to a source field also marks its computed fields as
 * changed. The table, IsDependantField and the branches of ComputeDependantField must list the
 * same fields. The type holds no instance state: every member is static, and the constructor is
 * protected.
 */
using System;
using System.Collections;

#region Using directives
using QUAREVIA;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
#endregion

namespace DalleZo.Avalanche.KitSupport
{
	///<summary>
	/// An abstract class with methods to support dependant fields computation.
	///</summary>
	/// <remarks>
	/// This class contains functionality that could be potentially
	/// reused by different live visuals support.
	///</remarks>
	public abstract class DependantFieldComputer
	{
		#region Public methods
		///<summary>
		/// Checks whether the field is computed from other fields
		///</summary>
		///<param name="f">field</param>
		/// <returns>
		/// True if field is dependant
		///</returns>
		public static bool IsDependantField( RecordField f )
		{
			// This method must reflect the list of dependant fields we have defined in OurFieldDependencies.
			return  f == StandardRecordFields.STRIKE
					|| f == StandardRecordFields.RAW_STRIKE
					|| f == StandardRecordFields.BID_ASK
					|| f == StandardRecordFields.NET_CHANGE
					|| f == StandardRecordFields.CONDITION_FLAG_DEBUG
					|| f == StandardRecordFields.NEW_SETTLE
					|| f == StandardRecordFields.IS_FAST_MARKET
					|| f == StandardRecordFields.IS_SETTLE
					|| f == StandardRecordFields.SETTLE_CHANGE
					|| f == StandardRecordFields.IS_PUT
					|| f == StandardRecordFields.IS_YIELD_BASED
					|| f == StandardRecordFields.IS_DTE_USES_TRDAYS
					|| f == StandardRecordFields.IS_TRUNCATED_QUARTERS_STRIKE
					|| f == StandardRecordFields.OPT_FLAGS_DEBUG
					|| f == StandardRecordFields.PERCENT_CHANGE
					|| f == StandardRecordFields.MIDPOINT
					|| f == StandardRecordFields.PREV_MIDPOINT
					|| f == StandardRecordFields.MIDPOINT_CHANGE
					|| f == StandardRecordFields.PLATTS_INDEX_CHANGE
					|| f == StandardRecordFields.DATE
					|| f == StandardRecordFields.RECENT
					|| f == StandardRecordFields.RANGE
					|| f == StandardRecordFields.IS_ESTIMATED_VOLUME
					|| f == StandardRecordFields.IS_ESTIMATED_OPEN_INTEREST
					|| f == StandardRecordFields.OPTION_MONTH
					|| f == StandardRecordFields.OPTION_MONTH_LETTER
					|| f == StandardRecordFields.OPTION_YEAR
					|| f == StandardRecordFields.VOLUME_0
					|| f == StandardRecordFields.OPEN_INT_0
					;
		}

		/// <summary>
		/// Appends to the list, in place, every dependant field whose source fields appear in it.
		/// Each row of OurFieldDependencies names the dependant field at index 0 and its sources
		/// after it. The table is walked only once, in row order, so a field added by an earlier
		/// row can trigger a later row. For example, if CONDITION_FLAG is in the list, the
		/// NEW_SETTLE row adds NEW_SETTLE, and then the later SETTLE_CHANGE row sees it and adds
		/// SETTLE_CHANGE. A row that depends on another dependant field must therefore come after
		/// that field's row.
		/// </summary>
		public static void ExpandListOfChangedFieldsWithDependantFields( ArrayList list )
		{
			for ( int i = 0; i < OurFieldDependencies.Length; i++ ) {
				bool listContainsAnyDependees = false;
				// The scan starts at 1 to skip the dependant field itself and stops at the first
				// source found in the list.
				for (int j = 1, count = OurFieldDependencies[i].Length; j < count; j++) {
				  if ( list.IndexOf( OurFieldDependencies[i][j] ) != -1 ) {
						listContainsAnyDependees = true;
					  break;
				  }
				}

				// The IndexOf check keeps the list free of duplicates when a dependant field is
				// already present, or was added by an earlier row.
				if ( listContainsAnyDependees && list.IndexOf( OurFieldDependencies[i][0] ) == -1 ) {
				  list.Add( OurFieldDependencies[i][0] );
				}

			}
		}
		#endregion

		#region Private and protected methods
		/// <summary>
		/// Shortens the ask string to the part that differs from the bid, but keeps at least two
		/// digits of the ask whenever the string has that many. For example, bid "1.2345" and ask
		/// "1.2350" give "50", while bid "1.2345" and ask "1.2346" give "46".
		/// </summary>
		private static string BidAskDiffString(string bidString, string askString)
		{
			int len = bidString.Length;
			// Strings of different lengths cannot be lined up character by character, so the whole
			// ask string is returned.
			if (askString.Length != len) return askString;
			int firstAfterSamePrefix = 0;
			while (firstAfterSamePrefix < len && bidString[firstAfterSamePrefix] == askString[firstAfterSamePrefix])
				firstAfterSamePrefix++;
			// Counts the digits in the differing tail. In the "1.2346" case this tail is just "6",
			// so the count is 1.
			int digitsToStart = 0;
			for (int i = firstAfterSamePrefix; i < len; i++) {
				if (Char.IsDigit(askString, i))
					digitsToStart++;
			}
			// Steps back into the shared prefix until two digits are included. In the same case it
			// moves back to "4" and yields "46". Non-digit characters such as the decimal point
			// are taken along without adding to the count.
			while (firstAfterSamePrefix > 0 && digitsToStart < 2) {
				firstAfterSamePrefix--;
				if (Char.IsDigit(askString, firstAfterSamePrefix))
					digitsToStart++;
			}
			return askString.Substring(firstAfterSamePrefix);
		}

		/// <summary>
		/// Format Bid/Ask prices
		/// </summary>
		/// <remarks>
		/// This method is the only interface allowed to format
		/// Avalanche derived bid/ask.
		/// </remarks>
		public static string FormatBidAsk( Price bid, Price ask, LiveFormatDef formatter )
		{
			if ( !bid.IsDefined() && !ask.IsDefined() ) {
				return "";
			}
			if ( !bid.IsDefined() ) {
				return "**/" + formatter.FormatDef.Format( ask );
			}
			if ( !ask.IsDefined() ) {
				return formatter.FormatDef.Format( bid ) + "/**";
			}

			// Both prices go through the same FormatDef, so that the character-by-character
			// comparison in BidAskDiffString lines up.
			string bidStr = formatter.FormatDef.Format(bid);
			string askStr = formatter.FormatDef.Format(ask);
			// Equal formatted prices print as "1.25/=". Otherwise the ask is shortened, for
			// example to "1.2345/50".
			if (bidStr == askStr)
				return bidStr + "/=";
			else
				return bidStr + "/" + BidAskDiffString(bidStr, askStr);
		}

		/// <summary>
		/// Computes one dependant field from record r, finding it by comparing f against each known
		/// field in turn. The formatter is used only for BID_ASK. Callers must cast the result to
		/// the type each branch returns. Most branches read only raw fields, but STRIKE, NEW_SETTLE
		/// and SETTLE_CHANGE read other dependant fields through r.ReadField.
		/// </summary>
		public static object ComputeDependantField( RecordField f, Record r, LiveFormatDef formatter )
		{
			// Param.check is handed the result of IsDependantField, so f is expected to be one of
			// the fields that method lists.
			Param.check( IsDependantField( f ) );

			// Without both STRIKE_INT and STRIKE_X, the strike becomes a NaN price.
			if ( f == StandardRecordFields.STRIKE ) {
				int strikeInt = ( int )r.ReadField( MdsRecordFields.STRIKE_INT );
				int strikeX = ( int )r.ReadField( MdsRecordFields.STRIKE_X );
				if ( Value.IsUndefined( strikeInt ) || Value.IsUndefined( strikeX ) ) {
					return new Price( double.NaN );
				}
				else {
					bool truncatedQuarters = ( bool )r.ReadField( StandardRecordFields.IS_TRUNCATED_QUARTERS_STRIKE );
					if ( truncatedQuarters ) {
						// For truncated-quarter strikes, a last digit of 2 or 7 gets a 5 appended
						// and the exponent lowered by one. For example, strikeInt 12 with strikeX
						// -1 becomes 125 with -2, so Price receives 125 and Math.Pow(10, -2) =
						// 0.01. A negative strikeInt gives a negative remainder in C#, so it never
						// matches here.
						int remainder = strikeInt % 10;
						if ( remainder == 2 || remainder == 7 ) {
							strikeInt = strikeInt * 10 + 5;
							strikeX--;
						}
					}
					return new Price( strikeInt, Math.Pow( 10, strikeX ) );
				}
			}

			// RAW_STRIKE is STRIKE_INT, returned as read, with no exponent applied.
			if ( f == StandardRecordFields.RAW_STRIKE ) {
				return	r.ReadField( MdsRecordFields.STRIKE_INT );
			}

			if ( f == StandardRecordFields.BID_ASK ) {
				Price bid = ( Price )r.ReadField( StandardRecordFields.BID );
				Price ask = ( Price )r.ReadField( StandardRecordFields.ASK );
				return FormatBidAsk( bid, ask, formatter );
			}

			// Symbols starting with "FX" measure against OPEN, and all others against PREV_SETTLE.
			// For example, last 105 and prev 100 give 5. No defined-value check is made before
			// subtracting.
			if ( f == StandardRecordFields.NET_CHANGE ) {
				string s = ( ( SymbolName )r.ReadField( StandardRecordFields.SYMBOL ) ).ToString();
				bool isFx = s != null && s.StartsWith( "FX" );
				Price last = ( Price )r.ReadField( StandardRecordFields.LAST );
				Price prev = ( Price )r.ReadField( isFx ? StandardRecordFields.OPEN : StandardRecordFields.PREV_SETTLE );
				return new Price(last.AsDouble - prev.AsDouble);
			}

			// Renders the low ten bits of CONDITION_FLAG as a binary string, most significant bit
			// first. For example, flags 5 give "0000000101". An undefined value gives "".
			if ( f == StandardRecordFields.CONDITION_FLAG_DEBUG ) {
				int flags = ( int )r.ReadField( StandardRecordFields.CONDITION_FLAG );
				if ( !Value.IsDefined( flags ) ) return "";
				string res = "";
				for ( int i = 0, n = 10; i < n; i++ ) {
					bool bit = ( flags & 1 ) != 0;
					res = ( bit ? "1" : "0" ) + res;
					flags >>= 1;
				}
				return res;
			}

			// Bit 1 of CONDITION_FLAG marks a fast market and bit 2 a settle. An undefined flag
			// value yields false.
			if ( f == StandardRecordFields.IS_FAST_MARKET ) {
				int flags = ( int )r.ReadField( StandardRecordFields.CONDITION_FLAG );
				return Value.IsDefined( flags ) && (flags & 1) != 0;
			}
			if ( f == StandardRecordFields.IS_SETTLE ) {
				int flags = ( int )r.ReadField( StandardRecordFields.CONDITION_FLAG );
				return Value.IsDefined( flags ) && (flags & 2) != 0;
			}

			// LAST counts as the new settle only while IS_SETTLE is true and LAST is defined.
			// Otherwise the result is Price.UNDEFINED.
			if ( f == StandardRecordFields.NEW_SETTLE ) {
				bool isSettle = ( bool )r.ReadField( StandardRecordFields.IS_SETTLE );
				Price last = ( Price )r.ReadField( StandardRecordFields.LAST );
				if ( Value.IsDefined( last ) ) {
					if ( isSettle ) return last;
				}
				return Price.UNDEFINED;
			}

			// Both settles must be defined. For example, prev 100 and new 102 give 2.
			if ( f == StandardRecordFields.SETTLE_CHANGE ) {
				Price prevSettle = ( Price )r.ReadField( StandardRecordFields.PREV_SETTLE );
				Price newSettle = ( Price )r.ReadField( StandardRecordFields.NEW_SETTLE );
				if ( Value.IsDefined( prevSettle ) && Value.IsDefined( newSettle ) ) {
					return new Price(newSettle.AsDouble - prevSettle.AsDouble);
				}
				return Price.UNDEFINED;
			}


			// The same rendering as CONDITION_FLAG_DEBUG, but over the low four bits of OPT_FLAGS.
			// For example, 9 gives "1001".
			if ( f == StandardRecordFields.OPT_FLAGS_DEBUG ) {
				int flags = ( int )r.ReadField( StandardRecordFields.OPT_FLAGS );
				if ( !Value.IsDefined( flags ) ) return "";
				string res = "";
				for ( int i = 0, n = 4; i < n; i++ ) {
					bool bit = ( flags & 1 ) != 0;
					res = ( bit ? "1" : "0" ) + res;
					flags >>= 1;
				}
				return res;
			}

			// The OPT_FLAGS bits 1, 2, 4 and 8 give IS_PUT, IS_YIELD_BASED, IS_DTE_USES_TRDAYS and
			// IS_TRUNCATED_QUARTERS_STRIKE, each false when the flags are undefined.
			if ( f == StandardRecordFields.IS_PUT ) {
				int flags = ( int )r.ReadField( StandardRecordFields.OPT_FLAGS );
				return Value.IsDefined( flags ) && (flags & 1) != 0;
			}
			if ( f == StandardRecordFields.IS_YIELD_BASED ) {
				int flags = ( int )r.ReadField( StandardRecordFields.OPT_FLAGS );
				return Value.IsDefined( flags ) && (flags & 2) != 0;
			}
			if ( f == StandardRecordFields.IS_DTE_USES_TRDAYS ) {
				int flags = ( int )r.ReadField( StandardRecordFields.OPT_FLAGS );
				return Value.IsDefined( flags ) && (flags & 4) != 0;
			}
			if ( f == StandardRecordFields.IS_TRUNCATED_QUARTERS_STRIKE ) {
				int flags = ( int )r.ReadField( StandardRecordFields.OPT_FLAGS );
				return Value.IsDefined( flags ) && (flags & 8) != 0;
			}

			// Uses the same choice of reference price as NET_CHANGE, but returns a double
			// percentage rather than a Price.
			if ( f == StandardRecordFields.PERCENT_CHANGE ) {
				string s = ( ( SymbolName )r.ReadField( StandardRecordFields.SYMBOL ) ).ToString();
				bool isFx = s != null && s.StartsWith( "FX" );
				Price last = ( Price )r.ReadField( StandardRecordFields.LAST );
				Price prev = ( Price )r.ReadField( isFx ? StandardRecordFields.OPEN : StandardRecordFields.PREV_SETTLE );

				// For example, last 105 and prev 100 give 5.0, rounded to four decimals. A zero
				// prev gives infinity or NaN in double arithmetic, not an exception.
				double equation = (last.AsDouble - prev.AsDouble) * 100.0 / prev.AsDouble;
				return Math.Round(equation, 4);
			}

			// The average of high and low, for example high 10 and low 8 give 9. Undefined inputs
			// are not checked here.
			if ( f == StandardRecordFields.MIDPOINT ) {
				Price high = ( Price )r.ReadField( StandardRecordFields.HIGH );
				Price low = ( Price )r.ReadField( StandardRecordFields.LOW );
				return new Price( (high.AsDouble + low.AsDouble) / 2.0 );
			}

			if ( f == StandardRecordFields.PREV_MIDPOINT ) {
				Price prevHigh = ( Price )r.ReadField( StandardRecordFields.PREV_HIGH );
				Price prevLow = ( Price )r.ReadField( StandardRecordFields.PREV_LOW );
				return new Price( (prevHigh.AsDouble + prevLow.AsDouble) / 2.0 );
			}

			// Equals MIDPOINT minus PREV_MIDPOINT. For example, (10 + 8 - 9 - 7) / 2 = 1.
			if ( f == StandardRecordFields.MIDPOINT_CHANGE ) {
				Price high = ( Price )r.ReadField( StandardRecordFields.HIGH );
				Price low = ( Price )r.ReadField( StandardRecordFields.LOW );
				Price prevHigh = ( Price )r.ReadField( StandardRecordFields.PREV_HIGH );
				Price prevLow = ( Price )r.ReadField( StandardRecordFields.PREV_LOW );
				return new Price( (high.AsDouble + low.AsDouble - prevHigh.AsDouble - prevLow.AsDouble) / 2.0 );
			}

			// Works in ints, for example 120 - 115 = 5. If either index is undefined, the result
			// is int.MinValue.
			if ( f == StandardRecordFields.PLATTS_INDEX_CHANGE ) {
				int today = ( int )r.ReadField( StandardRecordFields.PLATTS_INDEX );
				int yesterday = ( int )r.ReadField( StandardRecordFields.PLATTS_YINDEX );
				if ( Value.IsUndefined( today ) || Value.IsUndefined( yesterday ) ) return int.MinValue;
				return today - yesterday;
			}

			// PLATTS instruments take their date from EXPIRATION, and all other types from
			// LAST_TIME.
			if ( f == StandardRecordFields.DATE ) {
				InstrumentType type = ( InstrumentType )r.ReadField( StandardRecordFields.TYPE );
				if ( type.Equals( InstrumentType.PLATTS ) ) {
					Date expirationDate = ( Date )r.ReadField( StandardRecordFields.EXPIRATION );
					return new DateOrDateTime( expirationDate );
				}
				else {
					DateTime lastUpdateTime = ( DateTime )r.ReadField( StandardRecordFields.LAST_TIME );
					return new DateOrDateTime( lastUpdateTime );
				}
			}

			// Unlike MIDPOINT, this branch returns Price.UNDEFINED when either bound is missing.
			if ( f == StandardRecordFields.RANGE ) {
				Price high = ( Price )r.ReadField( StandardRecordFields.HIGH );
				Price low = ( Price )r.ReadField( StandardRecordFields.LOW );
				if ( Value.IsUndefined( high ) || Value.IsUndefined( low ) )
					return Price.UNDEFINED;
				return new Price( high.AsDouble - low.AsDouble );
			}

			// Falls back to PREV_SETTLE, which may itself be undefined, when LAST is not defined.
			if ( f == StandardRecordFields.RECENT ) {
				Price last = ( Price )r.ReadField( StandardRecordFields.LAST );
				if ( Value.IsDefined( last ) ) return last;
				return ( Price )r.ReadField( StandardRecordFields.PREV_SETTLE );
			}

			// The value read is cast through int to uint. The result is true when bit 0x100 is
			// clear, and the next branch does the same with bit 0x200.
			if ( f == StandardRecordFields.IS_ESTIMATED_VOLUME ) {
				uint flags = ( uint ) ( int ) r.ReadField( StandardRecordFields.CONDITION_FLAG );
				bool isEstimatedVol = (flags & 0x00000100u) == 0;
				return isEstimatedVol;
			}

			if ( f == StandardRecordFields.IS_ESTIMATED_OPEN_INTEREST ) {
				uint flags = ( uint ) ( int ) r.ReadField( StandardRecordFields.CONDITION_FLAG );
				bool isEstimatedOpenInt = (flags & 0x00000200u) == 0;
				return isEstimatedOpenInt;
			}

			// All three option fields come from one parse of QUALIFIED_NAME. Non-options and short
			// names leave the defaults: int.MinValue for month and year, and null for the letter.
			if ( f == StandardRecordFields.OPTION_MONTH || f == StandardRecordFields.OPTION_MONTH_LETTER || f == StandardRecordFields.OPTION_YEAR ) {
				// Option month/month letter/year
				InstrumentType type = ( InstrumentType ) r.ReadField( StandardRecordFields.TYPE );
				string symbol = ( string ) r.ReadField( MdsRecordFields.QUALIFIED_NAME );
				string monthLetter = null;
				int month = int.MinValue;
				int year = int.MinValue;

				if ( type.IsDefined() && type.IsOption && symbol != null ) {
					Parser parser = new Parser( symbol );
					// The name is split on apostrophes, and at least six parts are needed before
					// parts 3 and 4 are read.
					string[] fields = parser.Tokenize( '\'' );
					if ( fields.Length >= 6 ) {
						string dateYyyyyMmDd = fields[3];
						// Part 3 must parse as an integer, or int.Parse throws FormatException.
						// Dividing an eight-digit value by 10000 keeps its first four digits as
						// the year.
						year = int.Parse( dateYyyyyMmDd ) / 10000;

						monthLetter = fields[4];
						// Only the first character of part 4 is used, and an empty part would
						// throw IndexOutOfRangeException.
						month = MonthFromLetter( monthLetter[0] );
					}
				}
				if ( f == StandardRecordFields.OPTION_MONTH ) {
					return month;
				}
				if ( f == StandardRecordFields.OPTION_MONTH_LETTER ) {
					return monthLetter;
				}
				return year;
			}

			// Replaces an undefined VOLUME or OPEN_INT with 0, so these fields are always a plain
			// count.
			if ( f == StandardRecordFields.VOLUME_0 ) {
				int val = ( int )r.ReadField( StandardRecordFields.VOLUME );
				return Value.IsUndefined( val ) ? 0 : val;
			}
			if ( f == StandardRecordFields.OPEN_INT_0 ) {
				int val = ( int )r.ReadField( StandardRecordFields.OPEN_INT );
				return Value.IsUndefined( val ) ? 0 : val;
			}

			// The result is null for any field that none of the branches above matches.
			return null;
		}

		/// <summary>
		/// Maps a letter to its 1-based position in MONTH_LETTERS. For example, 'F' gives 1 and 'Z'
		/// gives 12, and any other character gives int.MinValue.
		/// </summary>
		private static int MonthFromLetter( char letter ) {
			int val = MONTH_LETTERS.IndexOf( letter );
			if ( val >= 0 ) return val + 1;
			return int.MinValue;
		}

		/// <summary>
		/// True only for the characters listed in MONTH_LETTERS. The test is case-sensitive, so
		/// lower-case letters are rejected.
		/// </summary>
		private static bool IsMonthLetter( char letter ) {
			return MONTH_LETTERS.IndexOf( letter ) >= 0;
		}
		#endregion

		#region constructors
		/// <summary>
		/// This constructor is being intentionally declared in abstract class to make it unacceptable for its usage.
		/// </summary>
		protected DependantFieldComputer()
		{
		}
		#endregion

		/// <summary>
		/// Holds one row per dependant field: the field first, then the fields it is computed from.
		/// Each field listed in IsDependantField has a row here. Row order matters to
		/// ExpandListOfChangedFieldsWithDependantFields, so NEW_SETTLE must stay above
		/// SETTLE_CHANGE.
		/// </summary>
		private static RecordField[][] OurFieldDependencies = new RecordField[][] {
			new RecordField[] { StandardRecordFields.STRIKE, MdsRecordFields.STRIKE_INT, MdsRecordFields.STRIKE_X },
			new RecordField[] { StandardRecordFields.RAW_STRIKE, MdsRecordFields.STRIKE_INT },
			new RecordField[] { StandardRecordFields.BID_ASK, StandardRecordFields.BID, StandardRecordFields.ASK },
			new RecordField[] { StandardRecordFields.NET_CHANGE, StandardRecordFields.LAST, StandardRecordFields.OPEN, StandardRecordFields.PREV_SETTLE },

			new RecordField[] { StandardRecordFields.CONDITION_FLAG_DEBUG, StandardRecordFields.CONDITION_FLAG },
			new RecordField[] { StandardRecordFields.NEW_SETTLE, StandardRecordFields.CONDITION_FLAG, StandardRecordFields.LAST },
			new RecordField[] { StandardRecordFields.SETTLE_CHANGE, StandardRecordFields.PREV_SETTLE, StandardRecordFields.NEW_SETTLE },
			new RecordField[] { StandardRecordFields.IS_FAST_MARKET, StandardRecordFields.CONDITION_FLAG },
			new RecordField[] { StandardRecordFields.IS_SETTLE, StandardRecordFields.CONDITION_FLAG },
			new RecordField[] { StandardRecordFields.IS_PUT, StandardRecordFields.OPT_FLAGS },
			new RecordField[] { StandardRecordFields.IS_YIELD_BASED, StandardRecordFields.OPT_FLAGS },
			new RecordField[] { StandardRecordFields.IS_DTE_USES_TRDAYS, StandardRecordFields.OPT_FLAGS },
			new RecordField[] { StandardRecordFields.IS_TRUNCATED_QUARTERS_STRIKE, StandardRecordFields.OPT_FLAGS },
			new RecordField[] { StandardRecordFields.OPT_FLAGS_DEBUG, StandardRecordFields.OPT_FLAGS },
			new RecordField[] { StandardRecordFields.PERCENT_CHANGE, StandardRecordFields.LAST, StandardRecordFields.OPEN, StandardRecordFields.PREV_SETTLE },
			new RecordField[] { StandardRecordFields.MIDPOINT, StandardRecordFields.HIGH, StandardRecordFields.LOW },
			new RecordField[] { StandardRecordFields.PREV_MIDPOINT, StandardRecordFields.PREV_HIGH, StandardRecordFields.PREV_LOW },
			new RecordField[] { StandardRecordFields.MIDPOINT_CHANGE, StandardRecordFields.HIGH, StandardRecordFields.LOW, StandardRecordFields.PREV_HIGH, StandardRecordFields.PREV_LOW },
			new RecordField[] { StandardRecordFields.PLATTS_INDEX_CHANGE, StandardRecordFields.PLATTS_INDEX, StandardRecordFields.PLATTS_YINDEX },
			new RecordField[] { StandardRecordFields.DATE, StandardRecordFields.LAST_TIME, StandardRecordFields.EXPIRATION, StandardRecordFields.TYPE },
			new RecordField[] { StandardRecordFields.RECENT, StandardRecordFields.LAST, StandardRecordFields.PREV_SETTLE },
			new RecordField[] { StandardRecordFields.RANGE, StandardRecordFields.HIGH, StandardRecordFields.LOW },

			new RecordField[] { StandardRecordFields.IS_ESTIMATED_VOLUME, StandardRecordFields.CONDITION_FLAG },
			new RecordField[] { StandardRecordFields.IS_ESTIMATED_OPEN_INTEREST, StandardRecordFields.CONDITION_FLAG },

			new RecordField[] { StandardRecordFields.OPTION_MONTH, MdsRecordFields.QUALIFIED_NAME },
			new RecordField[] { StandardRecordFields.OPTION_MONTH_LETTER, MdsRecordFields.QUALIFIED_NAME },
			new RecordField[] { StandardRecordFields.OPTION_YEAR, MdsRecordFields.QUALIFIED_NAME },

			new RecordField[] { StandardRecordFields.VOLUME_0, StandardRecordFields.VOLUME },
			new RecordField[] { StandardRecordFields.OPEN_INT_0, StandardRecordFields.OPEN_INT },
		};

		/// <summary>
		/// Holds the twelve month letters in order. A letter's index plus one is the month number
		/// used by MonthFromLetter.
		/// </summary>
		private static string MONTH_LETTERS = "FGHJKMNQUVXZ";
	}

}
