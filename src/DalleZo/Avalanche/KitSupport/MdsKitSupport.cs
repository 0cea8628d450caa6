/*
 * Translates the numeric service ordinals used by the MDS kit into Avalanche RecordField objects.
 * A static constructor fills one shared Hashtable, keyed by int ordinal, before any member of
 * MdsKitSupport is used. GetFieldForAspect is the only way to read that table. The two exception
 * types report server-side trouble: ServerProblemException for a failing server, and
 * ServerErrorMessage for an error returned by the RPC call.
 */
namespace DalleZo.Avalanche.KitSupport {
	using System;
	using System.Collections;
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.RecordSuite;
	/// <summary>
	/// Thrown when the MDS server is having problems... we should retry a few
	/// times, in the hope that when we retry we'll get more business
	/// </summary>
	public class ServerProblemException : ApplicationException {
		public ServerProblemException() : base() {
		}

		public ServerProblemException(String s) : base(s) {
		}
	}


	/// <summary>
	/// Thrown when the MDS server returns an error from the RPC call
	/// </summary>
	public class ServerErrorMessage : ApplicationException {
		public ServerErrorMessage() : base() {
		}

		public ServerErrorMessage(String s) : base(s) {
		}
	}

	/// <summary>
	/// The class is abstract and has only static members, so it is never instantiated and serves
	/// purely as a lookup holder.
	/// </summary>
	public abstract class MdsKitSupport {
		/// <summary>
		/// Filled once by the static constructor and only read afterwards; keys are boxed int
		/// ordinals and values are RecordField entries.
		/// </summary>
		private static Hashtable myMap;

		/// <summary>
		/// Looks up the field for a kit ordinal, so 6 returns StandardRecordFields.BID and 221
		/// returns DATA_STREAM_TIME. For an ordinal that was never added, such as 35 or 40, the
		/// Hashtable indexer returns null instead of throwing.
		/// </summary>
		public static RecordField GetFieldForAspect(int ordinal) {
			return (RecordField) myMap[ordinal];
		}

		/// <summary>
	    /// Map from the kit service numbers to their analogous Avalanche fields
		/// </summary>
		static MdsKitSupport() {
			// The ordinals are not contiguous. They cover 0–34, 37–39, 44, 53–56 and 200–221, then
			// the sparse values 999, 1994, 1997, 1998 and 2000–2006. The calls are grouped by kind
			// of field rather than sorted, so DATA_STREAM_TIME's 221 is added last.
			myMap = new Hashtable();
			Add(StandardRecordFields.LAST, 0);
			Add(StandardRecordFields.HIGH, 4);
			Add(StandardRecordFields.LOW, 5);
			Add(StandardRecordFields.ASK, 10);
			Add(StandardRecordFields.BID, 6);

			Add(StandardRecordFields.PREV1, 1);
			Add(StandardRecordFields.PREV2, 2);
			Add(StandardRecordFields.PREV3, 3);

			Add(StandardRecordFields.PREVBID1, 7);
			Add(StandardRecordFields.PREVBID2, 8);
			Add(StandardRecordFields.PREVBID3, 9);

			Add(StandardRecordFields.PREVASK1, 11);
			Add(StandardRecordFields.PREVASK2, 12);
			Add(StandardRecordFields.PREVASK3, 13);

			Add(StandardRecordFields.OPEN, 14);
			Add(StandardRecordFields.OPEN2, 15);
			Add(StandardRecordFields.CLOSE, 16);
			Add(StandardRecordFields.CLOSE2, 17);

			Add(StandardRecordFields.SUSPEND1, 18);
			Add(StandardRecordFields.SUSPEND2, 19);
			Add(StandardRecordFields.RESUME1, 20);
			Add(StandardRecordFields.RESUME2, 21);
			Add(StandardRecordFields.PREV_SETTLE, 22);
			Add(StandardRecordFields.VOLUME, 23);
			Add(StandardRecordFields.OPEN_INT, 24);
			Add(StandardRecordFields.EXPIRATION, 25);

			Add(StandardRecordFields.LAST_TIME, 26);
			Add(StandardRecordFields.PREV1_TIME, 27);
			Add(StandardRecordFields.PREV2_TIME, 28);
			Add(StandardRecordFields.PREV3_TIME, 29);

			Add(StandardRecordFields.YIELD, 30);
			Add(StandardRecordFields.ISSUE, 31);
			Add(StandardRecordFields.COUPON, 32);

			Add(StandardRecordFields.CONDITION_FLAG, 37);
			Add(StandardRecordFields.BID_SIZE, 38);
			Add(StandardRecordFields.ASK_SIZE, 39);
			
			Add(StandardRecordFields.PLATTS_FREQ, 44);
			Add(StandardRecordFields.PLATTS_INDEX, 33);
			Add(StandardRecordFields.PLATTS_YINDEX, 34);

            Add(StandardRecordFields.PREV_OPEN, 53);
            Add(StandardRecordFields.PREV_HIGH, 54);
            Add(StandardRecordFields.PREV_LOW, 55);
            Add(StandardRecordFields.TRADE_SIZE, 56);
			
			// This is the only entry taken from MdsRecordFields rather than StandardRecordFields.
			Add(MdsRecordFields.STRIKE_INT, 200);
			Add(StandardRecordFields.EXCHANGE, 201);
			Add(StandardRecordFields.DESCRIPTION, 202);
			Add(StandardRecordFields.UPDATE_NUMBER, 203);
			Add(StandardRecordFields.ROOT, 204);
			Add(StandardRecordFields.TYPE, 205);
			Add(StandardRecordFields.DELAY, 206);
			
			Add(StandardRecordFields.CONTRIBUTOR, 207);
			Add(StandardRecordFields.PREV_WHO1, 208);
			Add(StandardRecordFields.PREV_WHO2, 209);
			Add(StandardRecordFields.PREV_WHO3, 210);
			Add(StandardRecordFields.CONTRIBUTOR_SHORT, 211);

			Add(StandardRecordFields.DTE_TD, 212);
			Add(StandardRecordFields.DTE, 213);
			Add(StandardRecordFields.UND_INSTRUMENT, 214);
			Add(StandardRecordFields.OPT_FLAGS, 215);
			Add(StandardRecordFields.SPEC, 216);
			Add(StandardRecordFields.DELIVERY, 217);
			Add(StandardRecordFields.PLATTS_CURRENCY, 218);
			Add(StandardRecordFields.PLATTS_UNITS, 219);
			Add(StandardRecordFields.PLATTS_CATEGORY, 220);
			Add(StandardRecordFields.BASE, 999);

			Add(StandardRecordFields.TREND, 1994);
			Add(StandardRecordFields.BID_ASK, 1997);
			Add(StandardRecordFields.SYMBOL, 1998);
			Add(StandardRecordFields.NET_CHANGE, 2000);
			Add(StandardRecordFields.PERCENT_CHANGE, 2001);
			Add(StandardRecordFields.DATE, 2002);
			Add(StandardRecordFields.MIDPOINT, 2003);
			Add(StandardRecordFields.PREV_MIDPOINT, 2004);
			Add(StandardRecordFields.MIDPOINT_CHANGE, 2005);

            Add(StandardRecordFields.PLATTS_INDEX_CHANGE, 2006);
            Add(StandardRecordFields.DATA_STREAM_TIME, 221);
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException on a repeated key, so a duplicate ordinal here
		/// would fail the static constructor and make every later use of the type throw
		/// TypeInitializationException. Each ordinal must therefore be unique, while the same field
		/// could sit under more than one ordinal because only keys are checked.
		/// </summary>
		private static void Add(RecordField f, int ordinal) {
			myMap.Add(ordinal, f);
		}
	}
}
