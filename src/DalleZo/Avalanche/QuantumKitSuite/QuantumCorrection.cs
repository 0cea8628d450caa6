/*
 * Holds one server correction to a symbol's data and hands it to the kit. Read parses the binary
 * message in a fixed order: protocol 8, qualified name, correction type and aggregation. Next come
 * an intraday period for intraday only, a prior-day flag for new-daily-bar corrections only, and a
 * time in seconds since the Unix epoch. Last is a body whose shape depends on the aggregation. Run
 * passes the object to QuantumKit.DispatchCorrection, whose consumers read it back through the
 * accessors. Bar fields the body does not carry keep UNDEFINED_BOUND, and the two InitFake methods
 * fill the same fields without a stream.
 */
using System;
using System.IO;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    internal class QuantumCorrection : AbstractUpdate
    {
        private QuantumKit mySession;

        private DateTime myTime = Value.UndefinedDateTime;
        private int myOpen = UNDEFINED_BOUND;
        private int myHigh = UNDEFINED_BOUND;
        private int myLow = UNDEFINED_BOUND;
        private int myClose = UNDEFINED_BOUND;
        private int myVolume = UNDEFINED_BOUND;
        private int myOpenInt = UNDEFINED_BOUND;
        private int myTickCount = UNDEFINED_BOUND;
        byte myAggregation = AGGREGATION_NONE;
        int myIntradayPeriod = -1;
        byte myCorrectionType = CORRECTION_NONE;
        private Tick[] myTicks;
        //when correcting intra-day bar of daily series, is the remainder of corresponding
        //daily bar voi=true?
        private bool myPriorDayVoiFlag = false;

        private string myQualifiedName;

        public QuantumCorrection(QuantumKit session)
        {
            mySession = session;
        }

        /// <summary>
        /// GetAggregation reports tick corrections as Trades, so Trades is mapped to Tick on both
        /// sides before comparing. A tick correction therefore matches a request for either Tick or
        /// Trades.
        /// </summary>
        public bool Matches(Aggregation ag)
        {
            Aggregation a = GetAggregation();
            if (ag.AggregationType == AggregationType.Trades)
                ag = new Aggregation(AggregationType.Tick);
            if (a.AggregationType == AggregationType.Trades)
                a = new Aggregation(AggregationType.Tick);
            return a == ag;
        }

        /// <summary>
        /// Builds a tick correction timed five minutes before now in UTC with three ticks: prices
        /// 100, 200 and 300 with flags 1, 2 and 4, one separate bit each. The correction type stays
        /// CORRECTION_NONE.
        /// </summary>
        public void InitFakeBateCorrection(string qualifiedName)
        {
            myQualifiedName = qualifiedName;
            myAggregation = AGGREGATION_TICK;
            myTime = DateTime.Now.ToUniversalTime() - TimeSpan.FromMinutes(5);

            myTicks = new Tick[]
            {
				new Tick(),
				new Tick(),
				new Tick()
			};
            myTicks[0].Price = 100;
            myTicks[0].Flags = 1;
            myTicks[1].Price = 200;
            myTicks[1].Flags = 2;
            myTicks[2].Price = 300;
            myTicks[2].Flags = 4;
        }

        /// <summary>
        /// Builds a delete of one-minute intraday bars. The time is five minutes before now in UTC,
        /// cut to a whole minute by subtracting the ticks past the minute, so 10:07:42.5 becomes
        /// 10:07:00.
        /// </summary>
        public void InitFakeIntradayDelete(string qualifiedName)
        {
            myQualifiedName = qualifiedName;
            myAggregation = AGGREGATION_INTRADAY;
            myIntradayPeriod = 1;
            myCorrectionType = CORRECTION_DELETE;
            myTime = DateTime.Now.ToUniversalTime() - TimeSpan.FromMinutes(5);
            myTime -= TimeSpan.FromTicks(myTime.Ticks % TimeSpan.TicksPerMinute);
        }

        /// <summary>
        /// Fields carry no markers and are read strictly in sequence, so one extra or missing read
        /// shifts every later value.
        /// </summary>
        public void Read(BinaryReader inStream)
        {
            int protocol = QuantumReader.ReadInt32(inStream);
            if (protocol != 8)
                throw new ServerProblemException("Bad protocol number for the Quantum correction: " + protocol);
            myQualifiedName = QuantumReader.ReadString(inStream);
            myCorrectionType = inStream.ReadByte();
            myAggregation = inStream.ReadByte();
            if (myAggregation == AGGREGATION_INTRADAY)
            {
                myIntradayPeriod = QuantumReader.ReadInt32(inStream);
                // The period becomes the minute count of the Aggregation built by GetAggregation,
                // so zero or a negative value is rejected here.
                if (myIntradayPeriod <= 0)
                    throw new ServerProblemException("Bad intraday period inStream Quantum correction: " + myIntradayPeriod);
            }

            if (myCorrectionType == CORRECTION_NEW_DAILY_BAR)
            {
                myPriorDayVoiFlag = QuantumReader.ReadBool(inStream);
            }

            // Whole seconds are scaled to .NET ticks, so a wire value of 90 lands one and a half
            // minutes past the epoch. The resulting DateTime has Unspecified kind.
            myTime = new DateTime(1970, 1, 1) + TimeSpan.FromTicks(QuantumReader.ReadInt64(inStream) * TimeSpan.TicksPerSecond);

            switch (myAggregation)
            {
                case AGGREGATION_TICK:
                    int nTicks = QuantumReader.ReadInt32(inStream);
                    //try to prevent a potential DOS attack
                    const int MAX_TICKS = 1000;//seems reasonable...
                    // The count is checked to lie within 0 to 1000 inclusive before the array is
                    // allocated, so a corrupt count cannot force a huge allocation.
                    if (nTicks < 0 || nTicks > MAX_TICKS)
                        throw new ServerProblemException("Number of ticks in a correction is not between 0 and 1000. This is fishy, so we are refusing to process this further.");
                    myTicks = new Tick[nTicks];
                    for (int idx = 0; idx < nTicks; idx++)
                    {
                        // Tick is a struct and t is a copy, so the values are only stored once t
                        // is written back into the array.
                        Tick t = myTicks[idx];
                        t.Price = QuantumReader.ReadInt32(inStream);
                        t.Flags = QuantumReader.ReadInt32(inStream);
                        myTicks[idx] = t;
                    }
                    break;
                case AGGREGATION_INTRADAY:
                    // Delete corrections carry no bar values, so the bar fields stay
                    // UNDEFINED_BOUND. Intraday bars carry a tick count and a cumulative volume;
                    // the volume is read only to keep the stream aligned, so myVolume and
                    // myOpenInt stay undefined.
                    if (myCorrectionType != CORRECTION_DELETE)
                    {
                        myOpen = QuantumReader.ReadInt32(inStream);
                        myHigh = QuantumReader.ReadInt32(inStream);
                        myLow = QuantumReader.ReadInt32(inStream);
                        myClose = QuantumReader.ReadInt32(inStream);
                        myTickCount = QuantumReader.ReadInt32(inStream);
                        QuantumReader.ReadInt32(inStream);//iDontCareAboutCumVol
                    }
                    break;
                // Daily, weekly and monthly bars carry volume and open interest in place of the
                // intraday tick count.
                case QuantumCorrection.AGGREGATION_DAILY:
                case QuantumCorrection.AGGREGATION_WEEKLY:
                case QuantumCorrection.AGGREGATION_MONTHLY:
                    if (myCorrectionType != CORRECTION_DELETE)
                    {
                        myOpen = QuantumReader.ReadInt32(inStream);
                        myHigh = QuantumReader.ReadInt32(inStream);
                        myLow = QuantumReader.ReadInt32(inStream);
                        myClose = QuantumReader.ReadInt32(inStream);
                        myVolume = QuantumReader.ReadInt32(inStream);
                        myOpenInt = QuantumReader.ReadInt32(inStream);
                    }
                    break;
                default:
                    // Any other aggregation byte, including AGGREGATION_NONE, stops the read with
                    // an exception.
                    throw new ServerProblemException("Bad aggregation in Quantum correction: " + myAggregation);
            }
        }

        public void Run()
        {
            mySession.DispatchCorrection(this);
        }

        public Tick[] Ticks()
        {
            return myTicks;
        }
        /// <summary>
        /// Makes two passes over the ticks, counting and then filling, and keeps in order the ticks
        /// whose Flags have bit 1 or bit 8 set (mask 9). For the fake correction, with flags 1, 2
        /// and 4, only the first tick qualifies, giving {100}. This needs myTicks, which only a
        /// tick correction sets.
        /// </summary>
        public int[] GetTrades()
        {
            int count = 0;
            for (int i = 0; i < myTicks.Length; i++)
            {
                if ((myTicks[i].Flags & 9) != 0)
                    count++;
            }
            int[] result = new int[count];
            int pos = 0;
            for (int i = 0; i < myTicks.Length; i++)
            {
                if ((myTicks[i].Flags & 9) != 0)
                    result[pos++] = myTicks[i].Price;
            }
            return result;
        }

        public int Open()
        {
            return myOpen;
        }

        public int High()
        {
            return myHigh;
        }

        public int TickCount()
        {
            return myTickCount;
        }

        public int Low()
        {
            return myLow;
        }

        public int Close()
        {
            return myClose;
        }

        //BOUND_UNDEFINED if unknown
        public int Volume()
        {
            return myVolume;
        }

        public int OpenInt()
        {
            return myOpenInt;
        }

        //Do not really need that: we are only interested in whether it != DELETE || partial
        //but let us keep all the logic for philosophic beauty
        public byte GetCorrectionType()
        {
            return myCorrectionType;
        }

        public Aggregation GetAggregation()
        {
            // Intraday becomes Minutes with myIntradayPeriod, and tick becomes Trades. Any unknown
            // byte, including NONE, falls back to Days.
            switch (myAggregation)
            {
                case AGGREGATION_DAILY: return new Aggregation(AggregationType.Days);
                case AGGREGATION_WEEKLY: return new Aggregation(AggregationType.Weeks);
                case AGGREGATION_MONTHLY: return new Aggregation(AggregationType.Months);
                case AGGREGATION_TICK: return new Aggregation(AggregationType.Trades);
                case AGGREGATION_INTRADAY: return new Aggregation(AggregationType.Minutes, myIntradayPeriod);
                default: return new Aggregation(AggregationType.Days);
            }
        }

        public DateTime GetTime()
        {
            return myTime;
        }

        public bool GetPriorDayVoiFlag()
        {
            return myPriorDayVoiFlag;
        }

        //------------ internal stuff --------------------

        //correction types
        public const byte CORRECTION_DELETE = 0;//[t1, t2]
        public const byte CORRECTION_INSERT = 1;//[t1, t2)
        public const byte CORRECTION_REPLACE = 2;//insert but could delete as well
        public const byte CORRECTION_NEW_DAILY_BAR = 3;
        public const byte CORRECTION_NONE = 255;

        // aggregations
        public const byte AGGREGATION_DAILY = 0;
        public const byte AGGREGATION_WEEKLY = 1;
        public const byte AGGREGATION_MONTHLY = 2;
        public const byte AGGREGATION_TICK = 3;
        public const byte AGGREGATION_INTRADAY = 4;
        public const byte AGGREGATION_NONE = 255;

        /// <summary>
        /// Marks bar values the message did not carry, since int.MinValue is not a price the bar
        /// reads use.
        /// </summary>
        private const int UNDEFINED_BOUND = int.MinValue;

        /// <summary>
        /// This nested struct holds the raw wire price and flag bits. Inside this class the name
        /// Tick refers to it, not to the namespace-level Tick.
        /// </summary>
        public struct Tick
        {
            public int Price, Flags;
        }

        public string QualifiedName
        {
            get { return myQualifiedName; }
        }
    }
}
