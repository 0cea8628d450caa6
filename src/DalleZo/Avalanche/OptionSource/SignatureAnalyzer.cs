/*
 * Splits a semicolon-separated signature into positional parts and reads each part back as a
 * string, number, bool, price, volatility or mode, using a default when the part is missing or
 * empty. It is the reading side of SignatureComposer, which writes NaN as an empty part, so an
 * empty numeric field reads back as the default (NaN for the parameterless GetDouble). Errors from
 * int, long, bool and double parsing reach the caller.
 */
using System;
using DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource
{
    internal class SignatureAnalyzer
    {
        public SignatureAnalyzer(string signature)
        {
            // Split keeps empty entries, so "a;;c" gives three parts with an empty middle one and
            // later positions stay aligned.
            myParts = signature.Split(';');
        }

        public bool IsEmpty(int index)
        {
            // Any out-of-range index, negative ones included, counts as empty, so the getters
            // below return their default instead of throwing.
            if (index < 0 || myParts.Length <= index)
                return true;
            if (myParts[index].Length == 0)
                return true;
            return false;
        }

        public bool IsNumber(int index)
        {
            if (IsEmpty(index))
                return false;

            if (myParts[index].Length < 1)
                return false;
            // Only digit characters pass, so a sign, decimal point or space makes the part not a
            // number; "-5" and "2.5" both return false.
            foreach (char dc in myParts[index].ToCharArray())
                if (!char.IsDigit(dc))
                    return false;
            return true;
        }

        public string this[int index]
        {
            get { return IsEmpty(index) ? "" : myParts[index]; }
        }

        public string GetString(int index, string defaultVal)
        {
            return IsEmpty(index) ? defaultVal : myParts[index];
        }

        public string GetString(int index)
        {
            return GetString(index, "");
        }

        public int GetInt(int index, int defaultVal)
        {
            return IsEmpty(index) ? defaultVal : int.Parse(myParts[index]);
        }

        public int GetInt(int index)
        {
            return GetInt(index, 0);
        }

        public long GetLong(int index, long defaultVal)
        {
            return IsEmpty(index) ? defaultVal : long.Parse(myParts[index]);
        }

        public long GetLong(int index)
        {
            return GetLong(index, 0);
        }

        public bool GetBool(int index, bool defaultVal)
        {
            return IsEmpty(index) ? defaultVal : bool.Parse(myParts[index]);
        }

        public bool GetBool(int index)
        {
            return GetBool(index, false);
        }

        public double GetDouble(int index, double defaultVal)
        {
            return IsEmpty(index) ? defaultVal : double.Parse(myParts[index]);
        }

        public double GetDouble(int index)
        {
            return GetDouble(index, double.NaN);
        }

        public Price GetPrice(int index, Price defaultVal)
        {
            // An empty part returns the default rather than a Price built from NaN.
            return IsEmpty(index) ? defaultVal : new Price(GetDouble(index));
        }

        public Price GetPrice(int index)
        {
            return GetPrice(index, Price.UNDEFINED);
        }

        public OSTheoreticalPriceMode GetTheoreticalPriceMode(int index, OSTheoreticalPriceMode defaultVal)
        {
            string st = GetString(index);
            // An empty part skips the lookup, and a lookup that returns null also falls back to
            // the default.
            OSTheoreticalPriceMode pm = st != "" ? OSTheoreticalPriceMode.FromId(st) : defaultVal;
            return pm != null ? pm : defaultVal;
        }

        public OSTheoreticalPriceMode GetTheoreticalPriceMode(int index)
        {
            return GetTheoreticalPriceMode(index, OSTheoreticalPriceMode.Default);
        }

        public OSOptionSelectionMode GetOptionSelectionMode(int index, OSOptionSelectionMode defaultVal)
        {
            // The lookup runs even for an empty part; whenever FromName returns null the default
            // is used, OutOfTheMoney in the parameterless overload.
            OSOptionSelectionMode osm = OSOptionSelectionMode.FromName(GetString(index));
            return osm != null ? osm : defaultVal;
        }

        public OSOptionSelectionMode GetOptionSelectionMode(int index)
        {
            return GetOptionSelectionMode(index, OSOptionSelectionMode.OutOfTheMoney);
        }

        public TVolatility GetVolatility(int index, TVolatility defaultVal)
        {
            return IsEmpty(index) ? defaultVal : new TVolatility(GetDouble(index));
        }

        public TVolatility GetVolatility(int index)
        {
            return GetVolatility(index, TVolatility.UNDEFINED);
        }

        public string GetRemainingSignature(int fromIndex)
        {
            // A fromIndex at or past the last part gives an empty string.
            if (fromIndex >= myParts.Length)
                return "";

            // Joins from fromIndex through the last part; with parts "a;b;c;d" and
            // fromIndex 1 the result is "b;c;d".
            return string.Join(";", myParts, fromIndex, myParts.Length - fromIndex);
        }

        private string[] myParts;
    }
}
