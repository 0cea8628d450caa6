/*
 * Represents the bar size of a time series as a small value type. It holds a kind from
 * AggregationType, plus a minute count for Intraday, or a TickBarType and a multiplier for
 * TickBar. Values come from the preset static fields, the validating constructors, the text parsed
 * by Parse, or an XML element read by the XmlReader constructor; Save writes that element back
 * with the same attribute names. Equality and hashing look only at the fields that matter for the
 * kind, so leftover values in unused fields never make two aggregations differ. ToString gives
 * short labels such as "50T" or "5 min." that Parse accepts again.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using DalleZo.Utility;
using System.Globalization;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.TimeSeriesSuite
{
    /// <summary>
    /// Because this is a struct, default(Aggregation) has every field zero and skips all
    /// constructor checks, so its kind is whatever AggregationType value zero is.
    /// </summary>
    [Serializable]
    public struct Aggregation : Saveable
    {
        /// <summary>
        /// These ready-made instances are built through the checking constructors when the type
        /// initializes, so each one satisfies the same rules as values made at run time.
        /// </summary>
        public static readonly Aggregation BidsAsksAndTrades = new Aggregation(AggregationType.BidsAsksAndTrades);
        public static readonly Aggregation Tick = new Aggregation(AggregationType.Tick);

        public static readonly Aggregation Daily = new Aggregation(AggregationType.Daily);
        public static readonly Aggregation Weekly = new Aggregation(AggregationType.Weekly);
        public static readonly Aggregation Monthly = new Aggregation(AggregationType.Monthly);
        public static readonly Aggregation Quarterly = new Aggregation(AggregationType.Quarterly);
        public static readonly Aggregation Semiannually = new Aggregation(AggregationType.Semiannually);
        public static readonly Aggregation Annually = new Aggregation(AggregationType.Annually);

        /// <summary>
        /// Minute presets all fall within the 1 to 1439 range that the two-argument constructor
        /// enforces for Intraday.
        /// </summary>
        public static readonly Aggregation Intraday1min = new Aggregation(AggregationType.Intraday, 1);
        public static readonly Aggregation Intraday2min = new Aggregation(AggregationType.Intraday, 2);
        public static readonly Aggregation Intraday3min = new Aggregation(AggregationType.Intraday, 3);
        public static readonly Aggregation Intraday4min = new Aggregation(AggregationType.Intraday, 4);
        public static readonly Aggregation Intraday5min = new Aggregation(AggregationType.Intraday, 5);
        public static readonly Aggregation Intraday10min = new Aggregation(AggregationType.Intraday, 10);
        public static readonly Aggregation Intraday15min = new Aggregation(AggregationType.Intraday, 15);
        public static readonly Aggregation Intraday20min = new Aggregation(AggregationType.Intraday, 20);
        public static readonly Aggregation Intraday30min = new Aggregation(AggregationType.Intraday, 30);
        public static readonly Aggregation Intraday60min = new Aggregation(AggregationType.Intraday, 60);

        /// <summary>
        /// Each tick-bar preset stays within MaxValueForTickBarType for its unit: 5000 of 10000
        /// ticks, 45 of 59 seconds, 100000 of 100000 volume and 500 of 500 price changes.
        /// </summary>
        public static readonly Aggregation TickBar1T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 1);
        public static readonly Aggregation TickBar10T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 10);
        public static readonly Aggregation TickBar50T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 50);
        public static readonly Aggregation TickBar100T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 100);
        public static readonly Aggregation TickBar133T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 133);
        public static readonly Aggregation TickBar233T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 233);
        public static readonly Aggregation TickBar500T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 500);
        public static readonly Aggregation TickBar1000T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 1000);
        public static readonly Aggregation TickBar5000T = new Aggregation(AggregationType.TickBar, TickBarType.Ticks, 5000);

        public static readonly Aggregation TickBar1S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 1);
        public static readonly Aggregation TickBar2S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 2);
        public static readonly Aggregation TickBar3S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 3);
        public static readonly Aggregation TickBar4S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 4);
        public static readonly Aggregation TickBar5S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 5);
        public static readonly Aggregation TickBar10S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 10);
        public static readonly Aggregation TickBar15S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 15);
        public static readonly Aggregation TickBar20S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 20);
        public static readonly Aggregation TickBar30S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 30);
        public static readonly Aggregation TickBar45S = new Aggregation(AggregationType.TickBar, TickBarType.Seconds, 45);

        public static readonly Aggregation TickBar1000V = new Aggregation(AggregationType.TickBar, TickBarType.Volume, 1000);
        public static readonly Aggregation TickBar5000V = new Aggregation(AggregationType.TickBar, TickBarType.Volume, 5000);
        public static readonly Aggregation TickBar10000V = new Aggregation(AggregationType.TickBar, TickBarType.Volume, 10000);
        public static readonly Aggregation TickBar25000V = new Aggregation(AggregationType.TickBar, TickBarType.Volume, 25000);
        public static readonly Aggregation TickBar50000V = new Aggregation(AggregationType.TickBar, TickBarType.Volume, 50000);
        public static readonly Aggregation TickBar100000V = new Aggregation(AggregationType.TickBar, TickBarType.Volume, 100000);

        public static readonly Aggregation TickBar2P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 2);
        public static readonly Aggregation TickBar3P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 3);
        public static readonly Aggregation TickBar4P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 4);
        public static readonly Aggregation TickBar5P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 5);
        public static readonly Aggregation TickBar10P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 10);
        public static readonly Aggregation TickBar50P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 50);
        public static readonly Aggregation TickBar100P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 100);
        public static readonly Aggregation TickBar250P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 250);
        public static readonly Aggregation TickBar500P = new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, 500);



        /// <summary>
        /// The kind decides which of the other three fields carry meaning; equality, hashing, Save
        /// and ToString all branch on it.
        /// </summary>
        private AggregationType myAggregationType;
        /// <summary>
        /// Meaningful only for Intraday, where the constructors keep it between 1 and 1439, which
        /// is one less than the 1440 minutes in a day.
        /// </summary>
        private int myIntradayMinutes;
        /// <summary>
        /// Meaningful only for TickBar, where the constructors reject None and values not defined
        /// in the enum.
        /// </summary>
        private TickBarType myTickBarType;
        /// <summary>
        /// Meaningful only for TickBar, where it runs from 1 up to the per-unit limit given by
        /// MaxValueForTickBarType.
        /// </summary>
        private int myTickBarMultiplier;

        /// <summary>
        /// This constructor is for the kinds that take no extra value; Param.Check rules out
        /// Intraday and TickBar. It sets the tick-bar type to Ticks where other constructors use
        /// None, which has no effect because equality and hashing ignore that field for these
        /// kinds.
        /// </summary>
        public Aggregation(AggregationType ag)
        {
            Param.Check(ag != AggregationType.Intraday && ag != AggregationType.TickBar);
            myAggregationType = ag;
            myIntradayMinutes = 0;
            myTickBarType = TickBarType.Ticks;
            myTickBarMultiplier = 0;
        }

        /// <summary>
        /// Reads an element named "Aggregation" through XmlReadBlock. Enum.Parse is case-sensitive
        /// and throws on a name the enum lacks. Int32.Parse uses the invariant culture to match
        /// Save, so "15" reads the same under any locale. The extra attributes are read only for
        /// the kinds that use them.
        /// </summary>
        public Aggregation(XmlReader reader)
        {
            Param.NotNull(reader);
            using (XmlReadBlock block = new XmlReadBlock(reader, "Aggregation"))
            {
                myAggregationType = (AggregationType)Enum.Parse(typeof(AggregationType), block.GetAttribute("Type"));
                Param.CheckEnum(myAggregationType);
                myIntradayMinutes = 0;
                myTickBarType = TickBarType.None;
                myTickBarMultiplier = 0;
                if (myAggregationType == AggregationType.Intraday)
                {
                    // Minutes is read only for Intraday, matching what Save writes, and must lie
                    // between 1 and 1439.
                    myIntradayMinutes = Int32.Parse(block.GetAttribute("Minutes"), CultureInfo.InvariantCulture);
                    Param.Check(0 < myIntradayMinutes && myIntradayMinutes < 1440);
                }
                else if (myAggregationType == AggregationType.TickBar)
                {
                    // The field is assigned before the range check on the multiplier because
                    // MaxValueForTickBarType switches on this field and not on its argument.
                    myTickBarType = (TickBarType)Enum.Parse(typeof(TickBarType), block.GetAttribute("TickBarType"));
                    myTickBarMultiplier = Int32.Parse(block.GetAttribute("Multiplier"), CultureInfo.InvariantCulture);
                    Param.CheckEnum(myTickBarType);
                    Param.Check(myTickBarType != TickBarType.None);
                    // For example, Seconds with multiplier 45 passes, while 60 fails against the
                    // limit of 59; None gets a limit of 0, so any multiplier fails.
                    Param.Check(0 < myTickBarMultiplier && myTickBarMultiplier <= MaxValueForTickBarType(myTickBarType));
                }
            }
        }

        /// <summary>
        /// Returns the largest allowed multiplier for a tick-bar unit. The switch reads the field
        /// myTickBarType, so callers must assign that field first, as both checking constructors
        /// do. The default of 0 makes every positive multiplier fail the check.
        /// </summary>
        private int MaxValueForTickBarType(TickBarType type)
        {

            switch (myTickBarType)
            {
                case TickBarType.Ticks:
                    return 10000;
                case TickBarType.Seconds:
                    return 59;
                case TickBarType.Volume:
                    return 100000;
                case TickBarType.PriceChange:
                    return 500;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Writes only the attributes that are relevant to the kind. An Intraday value writes Type
        /// and Minutes, a TickBar value writes Type, TickBarType and Multiplier, and every other
        /// kind writes Type alone. This is the exact layout the XmlReader constructor expects.
        /// </summary>
        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (XmlWriteBlock block = new XmlWriteBlock(writer, "Aggregation"))
            {
                writer.WriteAttributeString("Type", myAggregationType.ToString());
                if (myAggregationType == AggregationType.Intraday)
                {
                    writer.WriteAttributeString("Minutes", myIntradayMinutes.ToString(CultureInfo.InvariantCulture));
                }
                else if (myAggregationType == AggregationType.TickBar)
                {
                    writer.WriteAttributeString("TickBarType", myTickBarType.ToString());
                    writer.WriteAttributeString("Multiplier", myTickBarMultiplier.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Checks the minute range only when the kind is Intraday: 1439 is accepted and 1440
        /// throws. For any other kind the number is stored as given, and equality and hashing
        /// ignore it.
        /// </summary>
        public Aggregation(AggregationType ag, int intradayMinutes)
        {
            if (ag == AggregationType.Intraday)
            {
                if (intradayMinutes < 1 || intradayMinutes >= 1440)
                {
                    throw new ArgumentException("Intraday aggregation must be a number between 1 and 1439");
                }
            }
            myAggregationType = ag;
            myIntradayMinutes = intradayMinutes;
            myTickBarType = TickBarType.None;
            myTickBarMultiplier = 0;
        }

        /// <summary>
        /// The fields are assigned before the checks because MaxValueForTickBarType reads
        /// myTickBarType. Kinds other than TickBar skip validation entirely. Enum.IsDefined catches
        /// integers cast to TickBarType that name no member. For example, Volume with 100000 is
        /// accepted, while 100001 throws "TickBar multipler must be a number between 1 and 100000".
        /// </summary>
        public Aggregation(AggregationType ag, TickBarType tickBarType, int tickMultiplier)
        {
            myAggregationType = ag;
            myIntradayMinutes = 0;
            myTickBarType = tickBarType;
            myTickBarMultiplier = tickMultiplier;
            if (ag == AggregationType.TickBar)
            {

                if (Enum.IsDefined(tickBarType.GetType(), tickBarType) == false)
                {
                    throw new ArgumentException("Invalid TickBar Type");
                }
                if (tickBarType == TickBarType.None)
                {
                    throw new ArgumentException("TickBar Type has to be defined");
                }
                if (tickMultiplier < 1 || tickMultiplier > MaxValueForTickBarType(tickBarType))
                {
                    throw new ArgumentException("TickBar multipler must be a number between 1 and " + MaxValueForTickBarType(tickBarType));
                }
            }
        }

        public AggregationType AggregationType
        {
            get
            {
                return myAggregationType;
            }
        }

        public int IntradayMinutes
        {
            get
            {
                return myIntradayMinutes;
            }
        }

        public TickBarType TickBarType
        {
            get
            {
                return myTickBarType;
            }
        }

        public int TickBarMultiplier
        {
            get
            {
                return myTickBarMultiplier;
            }
        }

        /// <summary>
        /// Compares kinds first, then only the fields that kind uses. For example, new
        /// Aggregation(AggregationType.Daily) equals new Aggregation(AggregationType.Daily, 7),
        /// because minutes are ignored for Daily.
        /// </summary>
        public static bool operator ==(Aggregation a1, Aggregation a2)
        {
            if (a1.AggregationType != a2.AggregationType)
            {
                return false;
            }
            if (a1.AggregationType == AggregationType.Intraday && a1.IntradayMinutes != a2.IntradayMinutes)
            {
                return false;
            }
            if (a1.AggregationType == AggregationType.TickBar)
            {
                if (a1.TickBarType != a2.TickBarType || a1.TickBarMultiplier != a2.TickBarMultiplier)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator !=(Aggregation a1, Aggregation a2)
        {
            return !(a1 == a2);
        }

        /// <summary>
        /// Returns false for null or a boxed value of another type; otherwise it unboxes and defers
        /// to ==, so Equals and the operator always agree.
        /// </summary>
        public override bool Equals(object other)
        {
            return other == null ? false : (other is Aggregation && this == (Aggregation)other);
        }

        /// <summary>
        /// Mirrors the equality rules by zeroing the parts that == ignores, so equal values produce
        /// equal hashes. For example, if TickBar has enum value k and Ticks has value j, a 50-tick
        /// bar hashes to k*500000 + j*100000 + 50.
        /// </summary>
        public override int GetHashCode()
        {
            int intradayPart = myAggregationType == AggregationType.Intraday ? myIntradayMinutes : 0;
            int tickBarPart = myAggregationType == AggregationType.TickBar ? (int)myTickBarType * 100000 + myTickBarMultiplier : 0;
            return (int)myAggregationType * 500000 +
            intradayPart +
            tickBarPart;
        }

        /// <summary>
        /// Produces display labels. For TickBar the inner switch returns on every path, so control
        /// never falls through to the Intraday case. Enum values not listed here yield "Error".
        /// </summary>
        public override string ToString()
        {
            switch (myAggregationType)
            {
                case AggregationType.BidsAsksAndTrades:
                    return "Bids, Asks and Trades";
                case AggregationType.Tick:
                    return "Tick";
                case AggregationType.TickBar:
                    switch (myTickBarType)
                    {
                        case TickBarType.Ticks:
                            // A 233-tick bar renders as "233T". After lowercasing, Parse reads
                            // this back as the same tick bar.
                            return myTickBarMultiplier.ToString() + "T";
                        case TickBarType.Seconds:
                            return myTickBarMultiplier.ToString() + "S";
                        case TickBarType.Volume:
                            return myTickBarMultiplier.ToString() + "V";
                        case TickBarType.PriceChange:
                            return myTickBarMultiplier.ToString() + "P";
                        default:
                            return "Error";
                    }
                case AggregationType.Intraday:
                    // Five-minute bars render as "5 min.", which the last pattern in Parse
                    // accepts.
                    return myIntradayMinutes.ToString() + " min.";
                case AggregationType.Daily:
                    return "Daily";
                case AggregationType.Weekly:
                    return "Weekly";
                case AggregationType.Monthly:
                    return "Monthly";
                case AggregationType.Quarterly:
                    return "Quarterly";
                case AggregationType.Semiannually:
                    return "Semiannually";
                case AggregationType.Annually:
                    return "Annually";
                default:
                    return "Error";
            }
        }


        /// <summary>
        /// True for kinds whose bars carry a time of day; Intraday counts here even though it is
        /// excluded from HasSeconds.
        /// </summary>
        public bool HasTime
        {
            get
            {
                return
                    myAggregationType == AggregationType.BidsAsksAndTrades ||
                    myAggregationType == AggregationType.Tick ||
                    myAggregationType == AggregationType.TickBar ||
                    myAggregationType == AggregationType.Intraday;
            }
        }

        public bool IsTick
        {
            get
            {
                return myAggregationType == AggregationType.Tick;
            }
        }

        public bool IsTickBar
        {
            get
            {
                return myAggregationType == AggregationType.TickBar;
            }
        }

        public bool IsIntraday
        {
            get
            {
                return myAggregationType == AggregationType.Intraday;
            }
        }

        /// <summary>
        /// Covers the calendar kinds from Daily upward, none of which carry a time of day.
        /// </summary>
        public bool IsDailyOrGreater
        {
            get
            {
                return
                    myAggregationType == AggregationType.Daily ||
                    myAggregationType == AggregationType.Weekly ||
                    myAggregationType == AggregationType.Monthly ||
                    myAggregationType == AggregationType.Quarterly ||
                    myAggregationType == AggregationType.Semiannually ||
                    myAggregationType == AggregationType.Annually;
            }
        }

        /// <summary>
        /// A subset of IsDailyOrGreater that leaves out Daily and Weekly.
        /// </summary>
        public bool IsMonthlyOrGreater
        {
            get
            {
                return
                    myAggregationType == AggregationType.Monthly ||
                    myAggregationType == AggregationType.Quarterly ||
                    myAggregationType == AggregationType.Semiannually ||
                    myAggregationType == AggregationType.Annually;
            }
        }

        /// <summary>
        /// Minute-based Intraday bars are left out, so only tick-level data and tick bars report
        /// seconds.
        /// </summary>
        public bool HasSeconds
        {
            get
            {
                return
                    myAggregationType == AggregationType.BidsAsksAndTrades ||
                    myAggregationType == AggregationType.Tick ||
                    myAggregationType == AggregationType.TickBar;
            }
        }

        /// <summary>
        /// Trims and lowercases the input, then tests the forms in a fixed order. Single letters
        /// and words come first, so "s" means Semiannually, while "5s" needs its digits and reaches
        /// the Seconds pattern. Range limits come from the constructors, so "60s" and "1440" throw
        /// ArgumentException. int.Parse throws OverflowException on digit strings beyond the int
        /// range, and a null input throws when Trim is called.
        /// </summary>
        public static Aggregation Parse(string s)
        {
            s = s.Trim().ToLower();
            if (s == "t" || s == "tick")
            {
                return new Aggregation(AggregationType.Tick);
            }
            if (s == "d" || s == "daily")
            {
                return new Aggregation(AggregationType.Daily);
            }
            if (s == "w" || s == "weekly")
            {
                return new Aggregation(AggregationType.Weekly);
            }
            if (s == "m" || s == "monthly")
            {
                return new Aggregation(AggregationType.Monthly);
            }
            if (s == "q" || s == "quarterly")
            {
                return new Aggregation(AggregationType.Quarterly);
            }
            if (s == "s" || s == "semiannually")
            {
                return new Aggregation(AggregationType.Semiannually);
            }
            if (s == "a" || s == "annually")
            {
                return new Aggregation(AggregationType.Annually);
            }
            // Regex.Match returns the first run of digits; the pattern anchors the digits at the
            // start, so that run is the whole number. For example, " 233T " becomes "233t", which
            // gives a TickBar of 233 ticks.
            if (Regex.IsMatch(s, @"^[0-9]+\s?[T|t]$", RegexOptions.Singleline))
            {
                return new Aggregation(AggregationType.TickBar, TickBarType.Ticks, int.Parse(Regex.Match(s, "[0-9]+").Value));
            }
            if (Regex.IsMatch(s, @"^[0-9]+\s?[S|s]$", RegexOptions.Singleline))
            {
                return new Aggregation(AggregationType.TickBar, TickBarType.Seconds, int.Parse(Regex.Match(s, "[0-9]+").Value));
            }
            if (Regex.IsMatch(s, @"^[0-9]+\s?[V|v]$", RegexOptions.Singleline))
            {
                return new Aggregation(AggregationType.TickBar, TickBarType.Volume, int.Parse(Regex.Match(s, "[0-9]+").Value));
            }
            if (Regex.IsMatch(s, @"^[0-9]+\s?[P|p]$", RegexOptions.Singleline))
            {
                return new Aggregation(AggregationType.TickBar, TickBarType.PriceChange, int.Parse(Regex.Match(s, "[0-9]+").Value));
            }
            // A bare number is read as Intraday minutes, so "15" gives 15-minute bars.
            if (Regex.IsMatch(s, @"^[0-9]+$", RegexOptions.Singleline))
            {
                return new Aggregation(AggregationType.Intraday, int.Parse(s));
            }
            // Accepts forms such as "90min", "90 min" and "90 min.", each giving 90-minute bars.
            if (Regex.IsMatch(s, @"^[0-9]+ *min(\.|)$", RegexOptions.Singleline))
            {
                return new Aggregation(AggregationType.Intraday, int.Parse(Regex.Match(s, "[0-9]+").Value));
            }
            // Any other text ends here, and the message includes the trimmed, lowercased form.
            throw new System.ArgumentException("Unrecognized aggregation: " + s);
        }
    }
}
