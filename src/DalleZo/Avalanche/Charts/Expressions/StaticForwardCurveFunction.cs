/*
 * Three formula functions build forward-curve data sources from evaluated arguments. The
 * expression engine matches each call by name and parameter types, then calls Call with an object
 * array in the order that GetParameterTypes declares. Each function keeps the kit and time-series
 * properties it was built with and passes them, with the casted arguments, into a newly
 * constructed data source. Two of the functions share the name #SFC, and the third is #DFC, which
 * makes a curve keyed on a root symbol and a contract count.
 */
using System;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
    /// <summary>
    /// Formula function #SFC that builds a static forward curve from explicit symbols, offsets and
    /// dates; each call returns a new source owned by the caller.
    /// </summary>
    public class StaticForwardCurveFunction : Function
    {
        /// <summary>
        /// Both fields go unchanged to every data source that Call creates, so all curves from one
        /// function instance share the same kit and properties.
        /// </summary>
        readonly Kit myKit;
        readonly TimeSeriesProperties myTimeSeriesProperties;
        public StaticForwardCurveFunction(Kit kit, TimeSeriesProperties timeSeriesProperties)
        {
            // Only the kit is checked for null, and the properties object is stored and passed on
            // as given.
            Param.NotNull(kit);
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
        }

        #region Function Members

        public Type GetReturnType()
        {
            return typeof(StaticForwardCurveDataSource);
        }

        public Type[] GetParameterTypes()
        {
            // Call reads its parameters by these same indexes, so changing the order here without
            // changing Call makes its casts throw InvalidCastException.
            Type[] types = new Type[6];
            types[0] = typeof(string[]);
            types[1] = typeof(int[]);
            types[2] = typeof(DateTime[]);
            types[3] = typeof(DateTime);
            types[4] = typeof(string);
            types[5] = typeof(bool);

            return types;
        }

        public object Call(object[] parameters)
        {
            string[] symbols = (string[])parameters[0];
            int[] offsets = (int[]) parameters[1];
            DateTime[] dayValues = (DateTime[]) parameters[2];
            // These are unboxing casts, so a null in slot 3 or slot 5 throws
            // NullReferenceException instead of reaching the constructor.
            DateTime expirationDateForSymbols = (DateTime) parameters[3];
            string label = (string) parameters[4];
            bool autoUpdating = (bool) parameters[5];

            return new StaticForwardCurveDataSource(myKit, myTimeSeriesProperties, symbols, offsets, dayValues, expirationDateForSymbols, label, autoUpdating);
        }

        public string GetName()
        {
            return "#SFC";
        }

        public String[] GetParameterDiscriminators()
        {
            // Two null discriminators; the relative variant shares the name #SFC and is told apart
            // by its parameter types (7 against 6).
            return new String[2];
        }

        #endregion
    }

    /// <summary>
    /// This is the seven-parameter #SFC. An int field offset and a date conversion string take the
    /// place of the single expiration date that the six-parameter form uses.
    /// </summary>
    public class RelativeStaticForwardCurveFunction : Function
    {
        readonly Kit myKit;
        readonly TimeSeriesProperties myTimeSeriesProperties;
        public RelativeStaticForwardCurveFunction(Kit kit, TimeSeriesProperties timeSeriesProperties)
        {
            Param.NotNull(kit);
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
        }

        #region Function Members

        public Type GetReturnType()
        {
            return typeof(StaticForwardCurveDataSource);
        }

        public Type[] GetParameterTypes()
        {
            Type[] types = new Type[7];
            types[0] = typeof(string[]);
            types[1] = typeof(int[]);
            types[2] = typeof(DateTime[]);
            // Index 3 is the field offset and index 4 is the conversion string, but Call passes
            // them to the data source constructor in the opposite order.
            types[3] = typeof(int);
            types[4] = typeof(string);
            types[5] = typeof(string);
            types[6] = typeof(bool);

            return types;
        }

        public object Call(object[] parameters)
        {
            string[] symbols = (string[])parameters[0];
            int[] offsets = (int[])parameters[1];
            // The DateTime array goes to the same constructor position as the date values in the
            // six-parameter #SFC.
            DateTime[] bushelPrices = (DateTime[])parameters[2];
            int priceChartStandardFieldOffset = (int)parameters[3];
            string dateConversionLetter = (string) parameters[4];
            string label = (string)parameters[5];
            bool autoUpdating = (bool)parameters[6];

            // Only the first character of the date conversion string is used; an empty string
            // throws from the array index.
            return new StaticForwardCurveDataSource(myKit, myTimeSeriesProperties, symbols, offsets, bushelPrices, dateConversionLetter.ToCharArray()[0], priceChartStandardFieldOffset, label, autoUpdating);
        }

        public string GetName()
        {
            return "#SFC";
        }

        public String[] GetParameterDiscriminators()
        {
            // These are the same two null discriminators as the six-parameter #SFC, so parameter
            // types alone separate the two.
            return new String[2];
        }

        #endregion
    }

    /// <summary>
    /// Formula function #DFC that builds a rolling curve from a root symbol and a contract count.
    /// </summary>
    public class DynamicForwardCurveFunction : Function
    {
        readonly Kit myKit;
        readonly TimeSeriesProperties myTimeSeriesProperties;
        public DynamicForwardCurveFunction(Kit kit, TimeSeriesProperties timeSeriesProperties)
        {
            Param.NotNull(kit);
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
        }

        #region Function Members

        public Type GetReturnType()
        {
            return typeof(DynamicForwardCurveDataSource);
        }

        public Type[] GetParameterTypes()
        {
            // Call reads these eight slots in this order: root symbol, offset from center, price
            // suffix, field offset, contract count, start date, label and auto-update flag.
            Type[] types = new Type[8];
            types[0] = typeof(string);
            types[1] = typeof(int);
            types[2] = typeof(string);
            types[3] = typeof(int);
            types[4] = typeof(int);
            types[5] = typeof(DateTime);
            types[6] = typeof(string);
            types[7] = typeof(bool);

            return types;
        }

        public object Call(object[] parameters)
        {
            string rootSymbol = (string)parameters[0];
            int offsetFromCenter = (int)parameters[1];
            string priceSymbolSuffix = (string)parameters[2];
            int priceChartStandardFieldOffset = (int)parameters[3];
            // A null in any int, DateTime or bool slot fails the unboxing cast before any data
            // source is built.
            int numberOfContracts = (int)parameters[4];
            DateTime startDateForSymbols = (DateTime)parameters[5];
            string label = (string)parameters[6];
            bool autoUpdating = (bool)parameters[7];

            // Roots that EOX recognizes get the EOX-specific subclass; the arguments are the same
            // either way.
            DynamicForwardCurveDataSource fcds = EOX.IsEox(rootSymbol) ?
                new EOXDynamicForwardCurveDataSource(myKit, myTimeSeriesProperties, rootSymbol, offsetFromCenter, priceSymbolSuffix, priceChartStandardFieldOffset, numberOfContracts, startDateForSymbols, label, autoUpdating) :
                new DynamicForwardCurveDataSource(myKit, myTimeSeriesProperties, rootSymbol, offsetFromCenter, priceSymbolSuffix, priceChartStandardFieldOffset, numberOfContracts, startDateForSymbols, label, autoUpdating);
            // Both branches return the result as the base type, which matches what GetReturnType
            // reports.
            return fcds;
        }

        public string GetName()
        {
            // The name differs from #SFC, so this function never competes with the static curve
            // functions during overload matching.
            return "#DFC";
        }

        public String[] GetParameterDiscriminators()
        {
            return new String[2];
        }

        #endregion
    }
}
