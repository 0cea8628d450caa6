/*
 * Converts field values to and from text. ConvertFieldValueToString renders a value according to
 * its runtime type, and ConvertZEStringToFieldType parses text into a requested field type.
 * ConvertFieldValue chains the two so a value of one type can be turned into another. A null input
 * gives null. A parse failure or an unhandled target type gives that type's undefined value
 * instead of throwing. The framework parsers and ToString both use the current culture, so the two
 * halves agree on decimal separators and date formats.
 */
using System;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	[Serializable]
	public static class MiscHelper
	{
		
		/// <summary>
		/// Enums report their underlying type's code, so an int-based enum counts as numeric. Char,
		/// bool, DateTime and string do not, and a null type gives TypeCode.Empty, which returns
		/// false.
		/// </summary>
		public static bool IsNumericType(Type t)
		{
			switch (Type.GetTypeCode(t))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
			}
			return false;
		}

		public static object ConvertZEStringToFieldType (string zeString, System.Type type)
		{
			if (zeString == null) { return null; }

			// Price is parsed as a double and then wrapped. For example, "12.5" becomes
			// Price(12.5) and "abc" becomes the undefined Price.
			if (type.Equals (typeof (Price))) {
				double doubleValue;
				if (!double.TryParse (zeString, out doubleValue))
					return Value.GetUndefinedFor (type);
				return new Price (doubleValue);
			} else if (type.Equals (typeof (System.DateTime))) {
				System.DateTime datetimeValue;
				if (!System.DateTime.TryParse (zeString, out datetimeValue))
					return Value.GetUndefinedFor (type);
				return datetimeValue;
			} else if (type.Equals (typeof (int))) {
				int intValue;
				if (!int.TryParse (zeString, out intValue))
					return Value.GetUndefinedFor (type);
				return intValue;
			} else if (type.Equals (typeof (System.String))) {
				return zeString;
			} else if (type.Equals (typeof (bool))) {
				bool boolValue;
				if (!bool.TryParse (zeString, out boolValue))
					return Value.GetUndefinedFor (type);
				return boolValue;
			} else if (type.Equals (typeof (System.Double))) {
				double doubleValue;
				if (!double.TryParse (zeString, out doubleValue))
					return Value.GetUndefinedFor (type);
				return doubleValue;
			} else if (type.Equals (typeof (Date))) {
				System.DateTime datetimeValue;
				if (!System.DateTime.TryParse (zeString, out datetimeValue))
					return Value.GetUndefinedFor (type);
				return Date.From (datetimeValue);
			} else if (type.Equals (typeof (System.Int64))) {
				long longValue;
				if (!long.TryParse (zeString, out longValue))
					return Value.GetUndefinedFor (type);
				return longValue;
			} else if (type.Equals (typeof (System.Char))) {
				// char.TryParse succeeds only on text of exactly one character, so "ab" ends up
				// undefined.
				char charValue;
				if (!char.TryParse (zeString, out charValue))
					return Value.GetUndefinedFor (type);
				return charValue;
			} else if (type.Equals (typeof (SymbolName))) {
				return new SymbolName (zeString);
			} else if (type.Equals (typeof (DalleZo.Avalanche.InstrumentType))) {
				return Value.GetUndefinedFor (type);
			} else if (type.Equals (typeof (TGreek))) {
				return Value.GetUndefinedFor (type);
			} else if (type == typeof (TVolatility)) {
				return Value.GetUndefinedFor (type);
			} else if (type == typeof (TCurrency)) {
				return Value.GetUndefinedFor (type);
			}
			return Value.GetUndefinedFor (type);
		}

		public static string ConvertFieldValueToString (object value)
		{
			if (value == null) { return null; }
			System.Type type = value.GetType ();

			if (type.Equals (typeof (Price))) {
				Price fieldValue = (Price)value;
				// A Price is written as its plain double value, which is the form the Price parse
				// branch reads back.
				return fieldValue.AsDouble.ToString ();
			} else if (type.Equals (typeof (System.DateTime))) {
				return value.ToString ();
			} else if (type.Equals (typeof (int))) {
				return value.ToString ();
			} else if (type.Equals (typeof (String))) {
				return value as string;
			} else if (type.Equals (typeof (bool))) {
				return value.ToString ();
			} else if (type.Equals (typeof (System.Double))) {
				return value.ToString ();
			} else if (type.Equals (typeof (Date))) {
				return value.ToString ();
			} else if (type.Equals (typeof (System.Int64))) {
				return value.ToString ();
			} else if (type.Equals (typeof (System.Char))) {
				return value.ToString ();
			} else if (type.Equals (typeof (SymbolName))) {
				// Writes the symbol's Value, which the SymbolName branch of the parser wraps back
				// into a SymbolName.
				return ((SymbolName)value).Value;
			} else if (type.Equals (typeof (DalleZo.Avalanche.InstrumentType))) {
				return ((DalleZo.Avalanche.InstrumentType)value).ToString ();
			} else if (type.Equals (typeof (TGreek))) {
				// Greek, volatility and currency values are emitted as bare doubles.
				TGreek fieldValue = (TGreek)value;
				return fieldValue.DoubleValue.ToString ();
			} else if (type == typeof (TVolatility)) {
				TVolatility fieldValue = (TVolatility)value;
				return fieldValue.DoubleValue.ToString ();
			} else if (type == typeof (TCurrency)) {
				TCurrency fieldValue = (TCurrency)value;
				return fieldValue.DoubleValue.ToString ();
			}
			// Any other type falls back to its own ToString.
			return value.ToString ();
		}

		public static object ConvertFieldValue (object value, System.Type desiredFieldType)
		{
			// The conversion goes through text. An int 42 with double requested becomes "42" and
			// then 42.0. A bool true becomes "True" and parses back to true.
			return ConvertZEStringToFieldType (ConvertFieldValueToString (value), desiredFieldType);
		}
	}
}
