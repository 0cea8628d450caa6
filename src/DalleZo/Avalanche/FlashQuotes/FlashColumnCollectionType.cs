/*
 * Keeps a bit mask of the instrument categories present in a selection (futures, options,
 * forex/LME, Platts, equity, unknown), built by OR-ing one bit per instrument type taken from
 * instruments, infos, sets or type arrays. AutoSelectSingleValidType reduces that mask to one
 * category by a fixed priority. CreateColumnCollections calls it first, then returns the matching
 * preset group from FColumnCollectionFactory. The mask is the only state, and the auto-select
 * overwrites it in place, so every Has check made afterwards sees the reduced value.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.InstrumentSuite;

namespace DalleZo.Avalanche.FlashQuotes
{
	[Serializable]
	public class FlashColumnCollectionType
	{
		/// <summary>
		/// Each category is a distinct single bit, so one mask can hold any mix of them; the
		/// unknown bit sits at 15, clear of the low category bits.
		/// </summary>
		public const int UNKNOWN	= 1<<15;
		public const int FUTURES	= 1<<0;
		public const int OPTIONS	= 1<<1;
		public const int FOREX_LME	= 1<<2;
        public const int PLATTS     = 1<<3;
        public const int EQUITY     = 1<<4;

		/// <summary>
		/// Zero means no types have been added yet.
		/// </summary>
		int myMask = 0;

		/// <summary>
		/// Priority is options first, then any unknown bit forces futures; a mixed set picks
		/// Platts, then futures, then equity, else forex/LME; an empty mask becomes futures and a
		/// single-category mask is left as is. Example: futures|equity = 1|16 = 17 is mixed with no
		/// Platts bit, so the mask becomes 1. Returns this for chaining.
		/// </summary>
		public FlashColumnCollectionType AutoSelectSingleValidType() 
		{
			if ( HasOptions() ) 
			{
				myMask = OPTIONS;
			} 
			else if ( HasUnknown() ) 
			{
				myMask = FUTURES;
			} 
			else if ( IsMixedType() ) 
			{
                if (HasPlatts())
                {
                    myMask = PLATTS;
                }
                else if (HasFutures())
                {
                    myMask = FUTURES;
                }
                else if (HasOptions())
                {
                    myMask = FUTURES;
                }
                else if (HasEquity())
                {
                    myMask = EQUITY;
                }
                else
                {
                    myMask = FOREX_LME;
                }
			} 
			else if ( IsEmpty() ) 
			{
				myMask = FUTURES;
			}
			return this;
		}

		public FlashColumnCollectionType() {}
		public FlashColumnCollectionType(int mask) 
		{
			myMask = mask;
		}

		public static int GetFTypeMask(Instrument instrument) 
		{
			return GetFTypeMask(instrument.InstrumentType);
		}

		public static int GetFTypeMask(InstrumentType instrumentType) 
		{
			// Index and spread share the futures columns, all three option kinds share options,
			// and the cash, cash-forward, cash-bond and FX-rate kinds share forex/LME; any other
			// type maps to the unknown bit.
			if(instrumentType == InstrumentType.INDEX) 
			{
				return FUTURES;
			} 
			else if(instrumentType == InstrumentType.INDEXOPTION) 
			{
				return OPTIONS;
			} 
			else if(instrumentType == InstrumentType.FUTURE) 
			{
				return FUTURES;
			} 
			else if(instrumentType == InstrumentType.FUTUREOPTION) 
			{
				return OPTIONS;
			}
            else if (instrumentType == InstrumentType.EQUITY)
            {
                return EQUITY;
            }
            else if (instrumentType == InstrumentType.EQUITYOPTION)
            {
                return OPTIONS;
            }
			else if(instrumentType == InstrumentType.PLATTS) 
			{
				return PLATTS;
			} 
			else if(instrumentType == InstrumentType.SPREAD) 
			{
				return FUTURES;
			} 
			else if(instrumentType == InstrumentType.CASHFORWARD) 
			{
				return FOREX_LME;
			} 
			else if(instrumentType == InstrumentType.CASH) 
			{
				return FOREX_LME;
			} 
			else if(instrumentType == InstrumentType.CASHBOND) 
			{
				return FOREX_LME;
			} 
			else if(instrumentType == InstrumentType.FXRATE) 
			{
				return FOREX_LME;
			} 
			else 
			{
				return UNKNOWN;
			}
		}

		public static int GetFTypeMask(InstrumentType[] instrumentTypes) 
		{
			// Example: FUTURE and EQUITYOPTION give 1|2 = 3; an empty array gives 0.
			int mask = 0;
			foreach(InstrumentType type in instrumentTypes) 
			{
				mask |= GetFTypeMask(type);
			}
			return mask;
		}

		public static String GetFTypeName(int typeId) 
		{
			// Only single-bit ids match a case, so a combined mask such as 3 falls through to the
			// mixed text.
			switch (typeId) 
			{
				case UNKNOWN:
					return "Unknown";
				case FUTURES:
					return "Futures";
				case OPTIONS:
					return "Options";	
				case FOREX_LME:
					return "Forex/LME";
                case PLATTS:
                    return "Platts";
                case EQUITY:
                    return "Equity";
			}
			return "Unknown or mixed type";
		}

		public static int GetFTypeId(String typeName) 
		{
			// Matches the strings GetFTypeName returns, ignoring case; "Unknown" and any
			// unrecognised name give UNKNOWN, and a null name throws on ToUpper.
			String ucaseName = typeName.ToUpper();
			if(ucaseName == "FUTURES") 
			{
				return FUTURES;
			}
			if(ucaseName == "OPTIONS") 
			{
				return OPTIONS;
			}
			if(ucaseName == "FOREX/LME") 
			{
				return FOREX_LME;
			}
            if (ucaseName == "PLATTS")
            {
                return PLATTS;
            }
            if (ucaseName == "EQUITY")
            {
                return EQUITY;
            }
			return UNKNOWN;
		}

		public void AddType(InstrumentType instrumentType) 
		{
			myMask |= GetFTypeMask(instrumentType);
		}

		public void AddTypes(InstrumentType[] instrumentTypes) 
		{
			myMask |= GetFTypeMask(instrumentTypes);
		}

		public void AddType(Instrument instrument) 
		{
			AddType(instrument.InstrumentType);
		}

        public void AddTypes(InstrumentSet instrumentSet)
        {
            // Values that are not InstrumentType, null included, fail the as-cast and are skipped.
            object[] types = instrumentSet.GetAllValues(StandardRecordFields.TYPE);
            foreach (object value in types)
            {
                InstrumentType type = value as InstrumentType;
                if (type != null)
                {
                    AddType(type);
                }
            }
        }

		public void AddType(InstrumentInfo instrumentInfo) 
		{
			AddType(instrumentInfo.InstrumentType);
		}

		public void AddTypes(InstrumentInfo[] instrumentInfos) 
		{
			foreach(InstrumentInfo instrumentInfo in instrumentInfos) 
			{
				AddType(instrumentInfo);
			}
		}

		public void Clear() 
		{
			myMask = 0;
		}

		public bool HasFutures() 
		{
			return 0 != (myMask & FUTURES);
		}

		public bool HasOptions() 
		{
			return 0 != (myMask & OPTIONS);
		}

		public bool HasForexLME() 
		{
			return 0 != (myMask & FOREX_LME);
		}

        public bool HasPlatts()
        {
            return 0 != (myMask & PLATTS);
        }

        public bool HasEquity()
        {
            return 0 != (myMask & EQUITY);
        }

		public bool HasUnknown() 
		{
			return 0 != (myMask & UNKNOWN);
		}

		public bool HasType(InstrumentType instrumentType) 
		{
			return (0 != (GetFTypeMask(instrumentType) & myMask));
		}

		public bool HasType(Instrument instrument) 
		{
			return HasType(instrument.InstrumentType);
		}

		public int[] GetFTypeIds()
		{
			// The result follows a fixed order (futures, options, forex/LME, Platts, equity,
			// unknown), and mask bits outside these categories are not reported.
			ArrayList ids = new ArrayList();
			if(HasFutures()) 
				ids.Add(FUTURES);
			if(HasOptions()) 
				ids.Add(OPTIONS);
			if(HasForexLME()) 
				ids.Add(FOREX_LME);
            if (HasPlatts())
                ids.Add(PLATTS);
            if (HasEquity())
                ids.Add(EQUITY);
			if(HasUnknown())
				ids.Add(UNKNOWN);
			return (int[])ids.ToArray(typeof(int));
		}

		public static int[] GetAllFTypeIds()
		{
            // UNKNOWN is left out, so only the five real categories are offered.
            return new int[] { FUTURES, OPTIONS, FOREX_LME, PLATTS, EQUITY };
		}

		public String[] GetFTypeNames() 
		{
			int[] ids = GetFTypeIds();
			String[] names = new String[ids.Length];
			for(int i=0; i<ids.Length; i++) 
			{
				names[i] = GetFTypeName(ids[i]);
			}
			return names;
		}

		public static String[] GetAllFTypeNames() 
		{
			int[] ids = GetAllFTypeIds();
			String[] names = new String[ids.Length];
			for(int i=0; i<ids.Length; i++) 
			{
				names[i] = GetFTypeName(ids[i]);
			}
			return names;
		}

		public bool IsEmpty() 
		{
			return myMask == 0;
		}

		public bool IsMixedType() 
		{
			// Counts the recognised categories; two or more make the selection mixed.
			return 1 < GetFTypeIds().Length;
		}

		public int Mask 
		{
			get 
			{
				return myMask;
			}
			set 
			{
				myMask = value;
			}
		}


		/// <summary>
		/// This call changes the mask itself, so the instance keeps the reduced single category
		/// after it returns. An unknown-only selection becomes futures here.
		/// </summary>
		public FColumnCollection[] CreateColumnCollections() 
		{
			AutoSelectSingleValidType();
			if ( HasFutures() ) 
			{
				return FColumnCollectionFactory.CreateFuturesCollections();
			} 
			else if ( HasOptions() ) 
			{
				return FColumnCollectionFactory.CreateOptionsCollections();
			} 
			else if ( HasForexLME() ) 
			{
				return FColumnCollectionFactory.CreateForexLMECollections();
			} 
            else if (HasPlatts())
            {
                return FColumnCollectionFactory.CreatePlattsCollections();
            }
            else if (HasEquity())
            {
                return FColumnCollectionFactory.CreateEquityCollections();
            }
			// Reached when no recognised bit survives, for example a mask set through Mask holding
			// only undefined bits.
			return FColumnCollectionFactory.CreateFuturesCollections() ;
		}

		/// <summary>
		/// A fresh instance is used, so the result reflects only the given infos and no earlier
		/// mask.
		/// </summary>
		public static FlashColumnCollectionType AutoSelectSingleValidType(InstrumentInfo[] instrumentInfos) 
		{
			FlashColumnCollectionType type = new FlashColumnCollectionType();
			type.AddTypes(instrumentInfos);
			return type.AutoSelectSingleValidType();
		}
	}
}
