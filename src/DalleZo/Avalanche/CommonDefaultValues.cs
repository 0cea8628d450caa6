using System;

namespace DalleZo.Avalanche
{
	#region struct Price
	/// <summary>
	/// Defines an object that represents a price.
	/// Primarily, price is saved as a double value, but in order to support legacy code
	/// (in particular - to support the Animated GUI Toolset), the price can also contain 
	/// and additional integer value (rawInt)
	/// The actual utilization of this integer value is Bid/Mid/Ask multiplier, yet to be fully defined.
	/// </summary>
	[Serializable]
	public struct Price : IComparable
	{
		public static Price UNDEFINED = new Price(double.NaN);

		#region Constructors, Casting, Conversion
		/// <summary>
		/// A default Price holds 0, which is a defined value, not UNDEFINED.
		/// </summary>
		private Double myValue;
		/// <summary>
		/// Only myValue survives serialization. After a round trip myRawInt reads 0 and
		/// myRawIntDefined reads false, so RawIntString returns "*" even for a price built from a
		/// raw int.
		/// </summary>
		[NonSerialized]
		private int		myRawInt;
		[NonSerialized]
		private bool	myRawIntDefined;

		public Price(Double val)
		{
			myValue = val;
			myRawIntDefined = false;
			myRawInt = 0;
		}

		public Price(int rawInt, Double multiplier)
		{
			// Example: Price(3183, 1.0 / 32) gives 3183 * 0.03125 = 99.46875 and keeps 3183 as
			// RawInt.
			myValue = rawInt * multiplier;
			myRawIntDefined = true;
			myRawInt = rawInt;
		}

		/// <summary>
		/// Casting from Price to double.
		/// </summary>
		/// <param name="val">Value to be converted to double.</param>
		/// <returns>If defined - the double value of the price, otherwise - Not-a-Number</returns>
		public static explicit operator double(Price val)
		{
			return val.myValue;
		}

		/// <summary>
		/// Gets or sets the double value. The getter is the same as the cast operator.
		/// </summary>
		/// <returns>If defined - the double value of the price, otherwise - Not-a-Number</returns>
		public Double AsDouble
		{
			get {return myValue;}
			// Setting the value leaves RawInt and RawIntDefined as they were, so they can then
			// describe a different price than AsDouble.
			set {myValue = value;}
		}

		/// <summary>
		/// Returns the larger of the values.
		/// Max(NaN,b) = b, Max (a,NaN) = a 
		/// </summary>
		public static Double Max(Double a, Double b)
		{
			// Only a is tested for NaN. A NaN b falls through because every comparison with NaN is
			// false, so a is returned. If both are NaN the result is NaN.
			if(Double.IsNaN(a)) return b;
			if(a<b) return b;
			return a;
		} // of function Max

		/// <summary>
		/// Returns the smaller of the values.
		/// Min (NaN,b) = b, Min (a,NaN) = a. 
		/// </summary>
		public static Double Min(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a>b) return b;
			return a;
		} // of function Min
		#endregion Constructors, Casting, Conversion

		#region Checks for undefined
		/// <summary>
		/// Checks whether price is undefined or not.
		/// </summary>
		/// <returns>true if the price is undefined, false - otherwise.</returns>
		public bool IsUndefined()
		{
			return Double.IsNaN(myValue);
		}

		/// <summary>
		/// Checks whether price is defined
		/// </summary>
		/// <returns>true if the price is defined, false - otherwise.</returns>
		public bool IsDefined()
		{
			return !Double.IsNaN(myValue);
		}
		#endregion Checks for undefined

		#region Equality and Ineqality
		/// <summary>
		/// Equality operator. Defined = equal to double values, undefined = equal.
		/// </summary>
		public static bool operator==(Price p1, Price p2)
		{
			// NaN never equals NaN, so two undefined values can only be equal through the second
			// return. RawInt takes no part, so Price(3183, 1.0 / 32) equals Price(99.46875).
			if(Value.IsDefined(p1) && Value.IsDefined(p2)) 
				return p1.myValue == p2.myValue ;

			return Value.IsUndefined(p1) && Value.IsUndefined(p2);
		} // of operator ==

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator!=(Price p1, Price p2)
		{
			return !(p1==p2);
		} // of operator !=

		/// <summary>
		/// Equality operator
		/// </summary>
		public override bool Equals(object other)
		{
			return other != null &&
				other is Price &&
				this==(Price)other;
		}

		/// <summary>
		/// Override for GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes only the double, which matches the equality operator in ignoring the raw int.
			return myValue.GetHashCode();
		} // of GetHashCode

		#endregion Equality and Ineqality

		#region IComparable Members

		/// <summary>
		/// For Options it is really important that prices could be compared,
		/// and that no-price is smaller than any defined price.
		/// </summary>
		public int CompareTo(object obj)
		{
			// Unboxing throws when obj is null or is not a Price. Undefined sorts below every
			// defined value, and two undefined values compare as 0, which agrees with ==.
			Double objVal = ((Price)obj).myValue;
			if (Double.IsNaN(myValue))
			{
				if(!Double.IsNaN(objVal))
					return -1;
				return 0;
			}
			if (Double.IsNaN(objVal))
				return 1;
			if(myValue == objVal) 
				return 0;
			if (myValue > objVal)
				return 1;
			return -1;
		} // of CompareTo
		#endregion

		#region raw integer value
		/// <summary>
		/// The integer value, original/raw price. For example, the Bond Price,
		/// when its decimal value is 99.46875d and its raw value (in 1/32-nds)
		/// is 99.15.... Raw value is 3183.
		/// </summary>
		public int RawInt
		{
			get
			{
				return myRawInt;
			}
		}

		/// <summary>
		/// For OTC columns. Defined when the Price is defined as int*double,
		/// For example, Tick.
		/// </summary>
		public bool RawIntDefined
		{
			get 
			{
				return myRawIntDefined;
			}
		}

		/// <summary>
		/// For OTC columns. Defined when the Price is defined as int*double,
		/// For example, Tick. This string could be used for string generation,
		/// undefined value and such.
		/// In executables, when an update comes as a new raw int, the 
		/// RawIntString is to be compared becfore the actual price generation,
		/// to avoid buildings of string, each time a price update is received.
		/// </summary>
		public string RawIntString
		{
			get 
			{
				if (myRawIntDefined)
					return myRawInt.ToString();
				// "*" marks a price that was not built from a raw int.
				return "*";
			}
		} // of property RawIntString
		#endregion raw integer value

		#region sotrting and comparison
		static public int SoftCompare(Price p1, Price p2)
		{
			return Value.SoftCompare(p1, p2);
		}
		#endregion sotrting and comparison


	} // of struct Price
	#endregion struct Price

	#region struct Volatility
	/// <summary>
	/// Defines an object that represents volatility.
	/// </summary>
	[Serializable]
	public struct TVolatility : IComparable
    {
        public static readonly TVolatility UNDEFINED	= new TVolatility(Double.NaN);

		#region Constructors, Casting, Conversion, Formattings
		private Double myValue;
		public TVolatility (Double val)
		{
			myValue = val;
		}

		/// <summary>
		/// This is static, so setting it changes the parameterless ToString of every TVolatility in
		/// the process.
		/// </summary>
		public static bool FormatInPercents = false;
        /// <summary>
		/// Casting from TVolatility to double.
		/// </summary>
		/// <param name="val">Value to be converted to double.</param>
		/// <returns>If defined - the double value, otherwise - Not-a-Number</returns>
		public static explicit operator double(TVolatility val)
		{
			return val.myValue;
		}
		/// <summary>
		/// Returns the larger of the values.
		/// Max(NaN,b) = b, Max (a,NaN) = a 
		/// </summary>
		public static Double Max(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a<b) return b;
			return a;
		} // of function Max

		/// <summary>
		/// Returns the smaller of the values.
		/// Min (NaN,b) = b, Min (a,NaN) = a. 
		/// </summary>
		public static Double Min(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a>b) return b;
			return a;
		} // of function Min
		#endregion Constructors, Casting, Conversion, Formattings

		#region Checks for undefined
		/// <summary>
		/// Checks whether price is undefined or not.
		/// </summary>
		/// <returns>true if the price is undefined, false - otherwise.</returns>
		public bool IsUndefined()
		{
			return Double.IsNaN(myValue);
		}

		/// <summary>
		/// Checks whether price is defined
		/// </summary>
		/// <returns>true if the price is defined, false - otherwise.</returns>
		public bool IsDefined()
		{
			return !Double.IsNaN(myValue);
		}
		#endregion Checks for undefined

		#region Equality and Ineqality
		/// <summary>
		/// Equality operator. Defined = equal to double values, undefined = equal.
		/// </summary>
		public static bool operator==(TVolatility p1, TVolatility p2)
		{
			if(Value.IsDefined(p1) && Value.IsDefined(p2)) 
				return p1.myValue == p2.myValue ;

			return Value.IsUndefined(p1) && Value.IsUndefined(p2);
		} // of operator ==

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator!=(TVolatility p1, TVolatility p2)
		{
			return !(p1==p2);
		} // of operator !=

		/// <summary>
		/// Equality operator
		/// </summary>
		public override bool Equals(object other)
		{
			return other != null &&
				other is TVolatility &&
				this==(TVolatility)other;
		}

		/// <summary>
		/// Override for GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			return myValue.GetHashCode();
		} // of GetHashCode
		#endregion Equality and Ineqality

		#region String conversion
		public string ToString(int nDecDigits, bool inPercents)
		{
			if (IsUndefined())
				return "";
			
			// Example: 0.3855 with 2 digits in percents gives "38.55%". An undefined value gives
			// "" in either mode. Formatting uses the current culture.
			if (inPercents)
				return (myValue*100).ToString("f" + nDecDigits.ToString()) + "%";
			else
				return myValue.ToString("f" + nDecDigits.ToString());
		}
		/// <summary>
		/// Basic ToString, formats volatility as 38.55% when FormatInPercents is set,
		/// otherwise as 0.3855
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if (FormatInPercents)
				return this.ToString(2, true);
			
			// real volatility
			return this.ToString(4, false);
		}

		public static TVolatility Parse(string txt)
		{
			try
			{
				Double val;
				// Only a trailing "%" divides by 100, so "38.55%" gives 0.3855 while "38.55" gives
				// 38.55. Double.Parse uses the current culture.
				if (txt.EndsWith("%"))
				{
					string numTxt= txt.Substring(0, txt.Length - 1).Trim();
					Double numVal = Double.Parse(numTxt);
					val = numVal / 100;
				}
				else
				{
					val = Double.Parse(txt);
				}
				return new TVolatility(val);
			}
			catch(Exception)
			{}
			// Null, empty or unparsable text ends here as UNDEFINED instead of throwing, so the ""
			// written for an undefined value parses back to UNDEFINED.
			return UNDEFINED;
		}
		#endregion String conversion

		#region IComparable Members
		/// <summary>
		/// For Options it is really important that prices could be compared,
		/// and that no-price is smaller than any defined price.
		/// </summary>
		public int CompareTo(object obj)
		{
			// This follows the same ordering as Price: undefined lowest, two undefined equal, and
			// a throw for null or another type.
			Double objVal = ((TVolatility)obj).myValue;
			if (Double.IsNaN(myValue))
			{
				if(!Double.IsNaN(objVal))
					return -1;
				return 0;
			}
			if (Double.IsNaN(objVal))
				return 1;
			if(myValue == objVal) 
				return 0;
			if (myValue > objVal)
				return 1;
			return -1;
		} // of CompareTo
		#endregion
		public Double DoubleValue 
		{
			get {return myValue;}
			set {myValue = value;}
		}

	} // of struct Volatility
	#endregion struct Volatility
	#region struct Greek
	/// <summary>
	/// Defines an abstract greek (meant to be used for representation of delta, gamma, etc.
	/// </summary>
	[Serializable]
	public struct TGreek : IComparable
    {
        #region Greek Object and Constructors
        public static TGreek UNDEFINED	= new TGreek(Double.NaN);
		private Double myValue;
		/// <summary>
		/// This is set only by the constructor. Equality, hashing and comparison ignore it.
		/// </summary>
		private bool myIsFormatted;
		public TGreek (Double val)
		{
			myValue = val;
			myIsFormatted = false;
		}

		public TGreek (Double val, bool isFormatted)
		{
			myValue = val;
			myIsFormatted = isFormatted;
		}
		#endregion Greek Object and Constructors

		#region Casting, Ranges, Checks for undefined
		/// <summary>
		/// Casting from TGreek to double.
		/// </summary>
		/// <param name="val">Value to be converted to double.</param>
		/// <returns>If defined - the double value, otherwise - Not-a-Number</returns>
		public static explicit operator double(TGreek val)
		{
			return val.myValue;
		}

		/// <summary>
		/// Returns the larger of the values.
		/// Max(NaN,b) = b, Max (a,NaN) = a 
		/// </summary>
		public static Double Max(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a<b) return b;
			return a;
		} // of function Max

		/// <summary>
		/// Returns the smaller of the values.
		/// Min (NaN,b) = b, Min (a,NaN) = a. 
		/// </summary>
		public static Double Min(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a>b) return b;
			return a;
		} // of function Min

		/// <summary>
		/// Checks whether price is undefined or not.
		/// </summary>
		/// <returns>true if the price is undefined, false - otherwise.</returns>
		public bool IsUndefined()
		{
			return Double.IsNaN(myValue);
		}

		/// <summary>
		/// Checks whether price is defined
		/// </summary>
		/// <returns>true if the price is defined, false - otherwise.</returns>
		public bool IsDefined()
		{
			return !Double.IsNaN(myValue);
		}
		#endregion Casting, Ranges, Checks for undefined

		#region Equality and Ineqality
		/// <summary>
		/// Equality operator. Defined = equal to double values, undefined = equal.
		/// </summary>
		public static bool operator==(TGreek p1, TGreek p2)
		{
			if(Value.IsDefined(p1) && Value.IsDefined(p2)) 
				return p1.myValue == p2.myValue ;

			return Value.IsUndefined(p1) && Value.IsUndefined(p2);
		} // of operator ==

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator!=(TGreek p1, TGreek p2)
		{
			return !(p1==p2);
		} // of operator !=

		/// <summary>
		/// Equality operator
		/// </summary>
		public override bool Equals(object other)
		{
			return other != null &&
				other is TGreek &&
				this==(TGreek)other;
		}

		/// <summary>
		/// Override for GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			return myValue.GetHashCode();
		} // of GetHashCode
		#endregion Equality and Ineqality

		#region String conversion

		public override string ToString()
		{
			// Example: 0.123456 gives "0.1235".
			return this.ToString(4 , 1);
		}

		public string ToString(int numDigits)
		{
			return this.ToString(numDigits, 1);
		}

		public string ToString(int numDigits, Double multiplier)
		{
			// A NaN multiplier yields "", the same as an undefined value.
			if (IsUndefined() || Double.IsNaN(multiplier))
				return "";

			// Math.Round rounds halves to even before the "f" formatting, so 0.125 with 2 digits
			// gives "0.12". A numDigits outside 0 to 15 makes Math.Round throw.
			return System.Math.Round(myValue * multiplier, numDigits).ToString("f" + numDigits.ToString());
		}

		public static TGreek Parse(string txt)
		{
			// Unlike TVolatility.Parse, this throws on null or bad text, including the "" that
			// ToString writes for an undefined value. The result is always unformatted.
			Double val = Double.Parse(txt);
			Double realVal = val;
			return new TGreek(realVal);
		}
		
		#endregion String conversion

		#region IComparable Members
		/// <summary>
		/// For Options it is really important that prices could be compared,
		/// and that no-price is smaller than any defined price.
		/// </summary>
		public int CompareTo(object obj)
		{
			Double objVal = ((TGreek)obj).myValue;
			if (Double.IsNaN(myValue))
			{
				if(!Double.IsNaN(objVal))
					return -1;
				return 0;
			}
			if (Double.IsNaN(objVal))
				return 1;
			if(myValue == objVal) 
				return 0;
			if (myValue > objVal)
				return 1;
			return -1;
		} // of CompareTo

        #endregion IComparable Members

        public Double DoubleValue 
		{
			get {return myValue;}
			set {myValue = value;}
		}

		public bool IsFormatted
		{
			get {return myIsFormatted;}
		}
	} // of struct TGreek
	#endregion struct Greek

	#region struct Currency
	/// <summary>
	/// Defines an abstract Currency (meant to be used for representation of currency
	/// </summary>
	[Serializable]
	public struct TCurrency : IComparable
	{
		public static TCurrency UNDEFINED = new TCurrency(Double.NaN);

		#region Currency Object and Constructors
		/// <summary>
		/// A default TCurrency holds 0, which is a defined amount, not UNDEFINED.
		/// </summary>
		private Double myValue;
		public TCurrency (Double val)
		{
			myValue = val;
		}
		#endregion Currency Object and Constructors

		#region Casting, Ranges, Checks for undefined
		/// <summary>
		/// Casting from TCurrency to double.
		/// </summary>
		/// <param name="val">Value to be converted to double.</param>
		/// <returns>If defined - the double value, otherwise - Not-a-Number</returns>
		public static explicit operator double(TCurrency val)
		{
			return val.myValue;
		}

		/// <summary>
		/// Returns the larger of the values.
		/// Max(NaN,b) = b, Max (a,NaN) = a 
		/// </summary>
		public static Double Max(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a<b) return b;
			return a;
		} // of function Max

		/// <summary>
		/// Returns the smaller of the values.
		/// Min (NaN,b) = b, Min (a,NaN) = a. 
		/// </summary>
		public static Double Min(Double a, Double b)
		{
			if(Double.IsNaN(a)) return b;
			if(a>b) return b;
			return a;
		} // of function Min

		/// <summary>
		/// Checks whether price is undefined or not.
		/// </summary>
		/// <returns>true if the price is undefined, false - otherwise.</returns>
		public bool IsUndefined()
		{
			return Double.IsNaN(myValue);
		}

		/// <summary>
		/// Checks whether price is defined
		/// </summary>
		/// <returns>true if the price is defined, false - otherwise.</returns>
		public bool IsDefined()
		{
			return !Double.IsNaN(myValue);
		}
		#endregion Casting, Ranges, Checks for undefined

		#region Equality and Ineqality
		/// <summary>
		/// Equality operator. Defined = equal to double values, undefined = equal.
		/// </summary>
		public static bool operator==(TCurrency p1, TCurrency p2)
		{
			if(Value.IsDefined(p1) && Value.IsDefined(p2)) 
				return p1.myValue == p2.myValue ;

			return Value.IsUndefined(p1) && Value.IsUndefined(p2);
		} // of operator ==

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator!=(TCurrency p1, TCurrency p2)
		{
			return !(p1==p2);
		} // of operator !=

		/// <summary>
		/// Equality operator
		/// </summary>
		public override bool Equals(object other)
		{
			return other != null &&
				other is TCurrency &&
				this==(TCurrency)other;
		}

		/// <summary>
		/// Override for GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			return myValue.GetHashCode();
		} // of GetHashCode
		#endregion Equality and Ineqality

		#region String conversion

		public override string ToString()
		{
			return this.ToString(2);
		}

		public string ToString(int numDecDigits)
		{
			if (IsUndefined())
				return "";
			// Halves round to even, so 2.5 with 0 digits gives "2". Formatting uses the current
			// culture.
			return System.Math.Round(myValue, numDecDigits).ToString("f" + numDecDigits.ToString());
		}

		public static TCurrency Parse(string txt)
		{
			// Only one leading "$" is stripped. Null goes on to Double.Parse, which throws, as it
			// does for the "" written for an undefined value. ToString never writes the "$", so
			// its output parses back without this step.
			if (txt != null && txt.StartsWith("$"))
				txt = txt.Substring(1);
			Double val = Double.Parse(txt);
			Double realVal = val;
			return new TCurrency(realVal);
		}
		#endregion String conversion

		#region IComparable Members
		/// <summary>
		/// For Options it is really important that prices could be compared,
		/// and that no-price is smaller than any defined price.
		/// </summary>
		public int CompareTo(object obj)
		{
			Double objVal = ((TCurrency)obj).myValue;
			if (Double.IsNaN(myValue))
			{
				if(!Double.IsNaN(objVal))
					return -1;
				return 0;
			}
			if (Double.IsNaN(objVal))
				return 1;
			if(myValue == objVal) 
				return 0;
			if (myValue > objVal)
				return 1;
			return -1;
		} // of CompareTo

		#endregion

		public Double DoubleValue 
		{
			get {return myValue;}
			set {myValue = value;}
		}
	} // of struct TCurrency
	#endregion struct Currency
}
