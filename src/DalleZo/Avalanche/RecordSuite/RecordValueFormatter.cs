/*
 * Turns one field of a record into display text by branching on the field's declared type. Prices,
 * Greeks and currencies go through the live format definition, and plain DateTime values through
 * TimeDisplay with the given offset and display zone. Numeric and date types print with ToString
 * unless Value.IsDefined rejects them, in which case the text is empty. Booleans show as "+" or as
 * empty text, and an unlisted type fails Param.Check and otherwise yields an empty string.
 */
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordSuite
{
    public class RecordValueFormatter
    {
        public static string Format(RecordField f, Record r, 
            TimeZoneOffset tzo, 
            LiveFormatDef formatDef, 
            bool showDatesForTimes,
            ETimeDisplayZone timeDisplayZone)
        {
            // The value is cast according to f.FieldType rather than its runtime type, so the two
            // must agree or the unboxing cast throws.
            object val = r.ReadField(f);
            System.Type type = f.FieldType;
		
            if (type == typeof(string))
            {
                string stringVal = (string)val;	
                // A null string is shown as empty text.
                if (null != stringVal)
                {
                    return stringVal;
                }
                else
                {
                    return "";
                }
            }
            else if (type == typeof(SymbolName))
            {
                return ((SymbolName)val).ToString();
            }
            else if (type == typeof(Price))
            {
                Price priceVal = (Price)val;
                // Prices, Greeks and currencies all go through the same format definition, so
                // their decimals follow formatDef rather than ToString.
                return formatDef.FormatDef.Format(priceVal);
            }
            else if (type == typeof(TVolatility))
            {
    	        TVolatility vol = (TVolatility)val;
    	        return vol.ToString();
            }
            else if (type == typeof(TGreek))
            {
                TGreek greek = (TGreek)val;
    	        return formatDef.FormatDef.Format(greek);
            }
            else if (type == typeof(TCurrency))
            {
                TCurrency currency = (TCurrency)val;
    	        return formatDef.FormatDef.Format(currency);
            }
            else if (type == typeof(double))
            {
                double dubVal = (double)val;
                // A value that Value.IsDefined rejects shows as blank instead of as digits.
                if (Value.IsDefined(dubVal))
                {
                    // ToString with no format uses the current culture, so the decimal separator
                    // depends on the machine's settings.
                    return dubVal.ToString();
                }
                else
                {
                    return "";
                }
            }
            else if (type == typeof(int))
            {
                int intVal = (int)val;
                if (Value.IsDefined(intVal))
                {
                    return intVal.ToString();
                }
                else
                {
                    return "";
                }
            }
            else if (type == typeof(long))
            {
                long longVal = (long)val;
                if (Value.IsDefined(longVal))
                {
                    return longVal.ToString();
                }
                else
                {
                    return "";
                }
            }
            else if (type == typeof(System.DateTime))
            {
                System.DateTime dateTime = (System.DateTime)val;
                // Conversion into the chosen display zone, and whether a date is shown with the
                // time, are left to TimeDisplay.
                return TimeDisplay.Format(dateTime, 					
					tzo, timeDisplayZone, showDatesForTimes);
            }
            else if (type == typeof(Date))
            {
                Date dateVal = (Date)val;
                if (Value.IsDefined(dateVal))
                {
                    return dateVal.ToString();
                }
                else
                {
                    return "";
                }
            }
            else if (type == typeof(DateOrDateTime))
            {
                DateOrDateTime dVal = (DateOrDateTime)val;
                // A value with a time part is first shifted by its own offset from UTC into the
                // display zone, and only the date is shown, so the displayed date is the date in
                // that zone.
                if (dVal.HasTimeComponent)
                {
                    DateOrDateTime adjusted = new DateOrDateTime(
                        TimeDisplay.AdjustDateTime(dVal.DateTime,
						tzo.GetOffsetFromUTC(dVal.DateTime),
						timeDisplayZone));
                    // The defined-check is applied to the adjusted date, not the stored one.
                    if (false == Value.IsDefined(adjusted.Date))
                    {
                        return "";
                    }
                    else
                    {
                        return adjusted.Date.ToString();
                    }
                }
                else if (false == Value.IsDefined(dVal.Date))
                {
                    return "";
                }
                else
                {
                    return dVal.Date.ToString();
                }
            }
            else if (type == typeof(InstrumentType))
            {
                InstrumentType insType = val as InstrumentType;
                if (false == insType.IsDefined())
                {
                    return "";
                }
                else
                {
                    return insType.ToString();
                }
            }
            else if (type == typeof(bool))
            {
                bool bVal = (bool)val;
                // True shows as "+" and false as empty text, so only set flags leave a mark.
                if (false == bVal)
                {
                    return "";
                }
                else
                {
                    return "+";
                }
            }
            else
            {
                // Any type not listed ends up here with a failing check; if control returns, an
                // empty string is the result.
                DalleZo.Utility.Param.Check(false, "unknown field type");
            }
            return "";
        }
    }
}
