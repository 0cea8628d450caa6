/*
 * RecordField describes one named, typed field of a record: its name, abbreviation, display
 * captions, description, a short type code and a process-wide ID. Optional captions, the RTD name
 * and the description fall back to the name or abbreviation while unset. Upper-case forms use the
 * invariant culture and keep null as null. The hash code is fixed at construction from the
 * upper-cased name and the type.
 */
namespace DalleZo.Avalanche.RecordSuite
{
	using System;
	using DalleZo.Utility;
	using DalleZo.Avalanche.RecordSuite;
	using System.Globalization;

	public sealed class RecordField
	{
		private string myName;
		private string myAbbreviatedName;
		private string myUpperName;
		private string myCaption;
		private string myAbbreviatedCaption;
		private string myRtdName;
		private string myUpperRtdName;
		private string myDescription;
		private Type myType;
		private bool myIsPresentable;
		/// <summary>
		/// Cached once, so names differing only in letter case with the same type give the same
		/// hash.
		/// </summary>
		private int myHashCode;
		private int myID;
		private static int ourIDCounter;

		public RecordField(string name, string abbreviatedName, Type type, bool isPresentable)
		{
			myName = name;
			myAbbreviatedName = abbreviatedName;
			myType = type;
			myIsPresentable = isPresentable;
			myUpperName = safeUpper(myName);
			// Name and type must be non-null here, since safeUpper returns null for a null name
			// and GetHashCode would then be called on null.
			myHashCode = myUpperName.GetHashCode() + myType.GetHashCode();
			// Each instance takes the next counter value, so IDs are distinct within the process
			// and start at 1.
			myID = getNextID();
		}

		public RecordField(string name, string abbreviatedName, Type type)
			: this(name, abbreviatedName, type, true)
		{
		}

		public string Name
		{
			get
			{
				return myName;
			}
		}

		public string UpperName
		{
			get
			{
				return myUpperName;
			}
		}

		public string AbbreviatedName
		{
			get
			{
				return myAbbreviatedName;
			}
		}

		public string UpperAbbreviatedName
		{
			get
			{
				return safeUpper(AbbreviatedName);
			}
		}

		public Type FieldType
		{
			get
			{
				return myType;
			}
		}

		/// <summary>
		/// Maps the field type to a one-letter or short code: numeric-like types give "F", int
		/// "I32", long "I64", dates "D", times "T", bool "B", text-like types "S", and any unlisted
		/// type "?".
		/// </summary>
		public string RtdFieldType
		{
			get
			{
				if (this.myType == typeof(Price))
				{
					return "F";
				}
				else if (this.myType == typeof(double))
				{
					return "F";
				}
				else if (this.myType == typeof(int))
				{
					return "I32";
				}
				else if (this.myType == typeof(long))
				{
					return "I64";
				}
				else if (this.myType == typeof(DalleZo.Utility.Date))
				{
					return "D";
				}
				else if (this.myType == typeof(DateTime))
				{
					return "T";
				}
				else if (this.myType == typeof(DalleZo.Utility.DateOrDateTime))
				{
					return "T";
				}
				else if (this.myType == typeof(bool))
				{
					return "B";
				}
				else if (this.myType == typeof(string))
				{
					return "S";
				}
				else if (this.myType == typeof(InstrumentType))
				{
					return "S";
				}
				else if (this.myType == typeof(SymbolName))
				{
					return "S";
				}
				else if (this.myType == typeof(char))
				{
					return "S";
				}
				else if (this.myType == typeof(TVolatility))
				{
					return "F";
				}
				else if (this.myType == typeof(TGreek))
				{
					return "F";
				}
				else if (this.myType == typeof(TCurrency))
				{
					return "F";
				}
				else
				{
					return "?";
				}
			}
		}

		public bool IsPresentable
		{
			get
			{
				return myIsPresentable;
			}
		}

		public override int GetHashCode()
		{
			return myHashCode;
		}

		public object UndefinedValue
		{
			get
			{
				return Value.GetUndefinedFor(FieldType);
			}
		}

		public int ID
		{
			get
			{
				return myID;
			}
		}

		public string RtdName
		{
			get
			{
				if (myRtdName == null)
				{
					return myName;
				}
				else
				{
					return myRtdName;
				}
			}
			set
			{
				myRtdName = value;
				// Clears the cached upper form so UpperRtdName recomputes from the new value on
				// its next read.
				myUpperRtdName = null;
			}
		}

		public string UpperRtdName
		{
			get
			{
				// Lazily filled; while myRtdName is null this upper-cases Name.
				if (myUpperRtdName == null)
				{
					myUpperRtdName = safeUpper(RtdName);
				}

				return myUpperRtdName;
			}
		}

		public string Caption
		{
			get
			{
				if (myCaption == null)
				{
					return myName;
				}
				else
				{
					return myCaption;
				}
			}
			set
			{
				myCaption = value;
			}
		}

		public string UpperCaption
		{
			get
			{
				return safeUpper(Caption);
			}
		}

		public string AbbreviatedCaption
		{
			get
			{
				if (myAbbreviatedCaption == null)
				{
					return myAbbreviatedName;
				}
				else
				{
					return myAbbreviatedCaption;
				}
			}
			set
			{
				myAbbreviatedCaption = value;
			}
		}

		public string UpperAbbreviatedCaption
		{
			get
			{
				return safeUpper(AbbreviatedCaption);
			}
		}

		public string Description
		{
			get
			{
				// Falls back through Caption, which itself falls back to Name, so with nothing set
				// this returns the name.
				if (myDescription == null)
				{
					return Caption;
				}
				else
				{
					return myDescription;
				}
			}
			set
			{
				myDescription = value;
			}
		}

		private static string safeUpper(string s)
		{
			if (s == null)
			{
				return null;
			}
			else
			{
				return s.ToUpper(CultureInfo.InvariantCulture);
			}
		}

		private static int getNextID()
		{
			// Locking serializes the increment across threads; the first field created gets 1, the
			// second 2.
			lock (typeof(RecordField))
			{
				return ++ourIDCounter;
			}
		}
	}
}
