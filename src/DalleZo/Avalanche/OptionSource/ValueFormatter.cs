/*
 * Turns a double into display text according to an EUpDownType unit. The instance stores the unit,
 * decimal places and format definition, and its Format method passes them to the static overloads,
 * which share one switch over the unit.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.OptionSource
{
	public class ValueFormatter
	{
		#region private members

		private EUpDownType myValueUnit = EUpDownType.Decimal;
		/// <summary>
		/// Used by the single-argument constructor, and matches the default set by the first
		/// constructor.
		/// </summary>
		private int myDecimalPlaces = 2;
		private double myReferenceValue;
		private double myMinimalStep;
		private FormatDefinition myFormatDef;

		#endregion

		#region construction

		public ValueFormatter( EUpDownType valueUnit) : this( valueUnit, 2, 0, 0, null) { }
		public ValueFormatter( EUpDownType valueUnit, int decimalPlaces) : this( valueUnit, decimalPlaces, 0, 0, null) { }
		public ValueFormatter( EUpDownType valueUnit, int decimalPlaces, double referenceValue, double minimalStep, FormatDefinition formatDef)
		{
			myValueUnit = valueUnit;
			myDecimalPlaces = decimalPlaces;
			myReferenceValue = referenceValue;
			myMinimalStep = minimalStep;
			myFormatDef = formatDef;
		}

		#endregion

		#region public interface

		public EUpDownType ValueUnit { get { return myValueUnit; } set { myValueUnit = value; } }
		public int DecimalPlaces { get { return myDecimalPlaces; } set { myDecimalPlaces = value; } }
		public double ReferenceValue { get { return myReferenceValue; } set { myReferenceValue = value; } }
		public double MinimalStep { get { return myMinimalStep; } set { myMinimalStep = value; } }
		public FormatDefinition FormatDef { get { return myFormatDef; } set { myFormatDef = value; } }

		public string Format( double val)
		{
			return Format( val, myValueUnit, myDecimalPlaces, myFormatDef);
		}

		public static string Format( double val, EUpDownType valueUnit, int decimalPlaces)
		{
			return Format( val, valueUnit, decimalPlaces, null);
		}

		public static string Format( double val, EUpDownType valueUnit, int decimalPlaces, FormatDefinition formatDef)
		{
			// NaN is always shown as an empty string, whatever the unit.
			if (double.IsNaN( val)) return "";
			switch (valueUnit)
			{
				case (EUpDownType.Price): 
					// Without a format definition, prices fall back to whole numbers.
					if (formatDef == null) return Format( val, EUpDownType.Integer, 0);
					return formatDef.Format( val);

				case (EUpDownType.Decimal):
					// A negative count turns off fixed decimals and uses the default double
					// formatting.
					if (decimalPlaces < 0)
						return val.ToString();
					// For example, 3.14159 with 2 places gives Math.Round 3.14, then "f2" gives
					// "3.14". Culture-specific separators apply.
					return Math.Round( val, decimalPlaces).ToString( "f" + decimalPlaces.ToString());

				case (EUpDownType.Integer):
					// Math.Round rounds midpoints to even by default, so 2.5 gives "2" and 3.5
					// gives "4".
					return ((int)Math.Round( val)).ToString();

				case (EUpDownType.Date):
					// The value is read as an OLE Automation date and shown in the current
					// culture's short date format.
					return DateTime.FromOADate( val).ToShortDateString();

				case (EUpDownType.Volatility):
					TVolatility vol = new TVolatility( val);
					return vol.ToString();
			}
			// Any unit not handled above gives an empty string.
			return "";
		}

		#endregion
	}
}
