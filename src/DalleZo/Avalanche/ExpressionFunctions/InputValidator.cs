/*
 * Validates user-entered symbol names and expressions against a Kit and returns an ok, warning or
 * error result; it can also show that result as a hint popup under a WinForms control. Input first
 * goes through macro expansion. It then either gets a symbol validity check or is built into a
 * record or chart data source after ExpressionConverter.UpdateExpression has rewritten it. A
 * rename by that rewrite, or by the static GlobalSymbolNameMapper, comes back as a warning rather
 * than an error. Validate tries the preferred expression kind first and falls back to the other
 * kind if that errors. The static wrappers build a new InputValidator for each call; the DK
 * variants use the Kit last stored by SetDefaultKit, and the Update variants write rewritten text
 * back through a ref parameter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

using AvalancheResources;

namespace DalleZo.Avalanche.ExpressionFunctions
{
    /// <summary>
    /// Each instance holds one Kit and a symbol checker built from it, so one instance can serve
    /// any number of validations against the same Kit.
    /// </summary>
    public class InputValidator
    {
        public InputValidator(Kit kit)
        {
            myKit = kit;

            // The Kit is cast with 'as', so a Kit that is not a SymbolValidityCheckerFactory
            // reaches CreateFrom as null. The checker built here is reused by every validation and
            // every preprocessing call on this instance.
            mySymbolValidityChecker = SymbolValidityCheckerUtility.CreateFrom(kit as SymbolValidityCheckerFactory);
        }

        /// <summary>
        /// Checks validity only, with no guess about expressions. An invalid name gives an error at
        /// column 0, a name the global mapper renames gives a warning, and anything else gives Ok.
        /// The show-hint symbol path uses this method, so its results never carry the old-format
        /// flag.
        /// </summary>
        public InputValidationResult ValidateSymbolNameOnly(string symbolName)
        {
            if (!mySymbolValidityChecker.IsValidSymbol(symbolName))
            {
                string message = "Invalid symbol: " + symbolName;

                return InputValidationResult.Error(message, 0);
            }

            // we continue to check for mapped symbol names to flag that this will not be the results of a validation
            // it is the responsibility of the calling code to prevent ambiguity in names presented to the user
            //
            if (IsMappedSymbol(symbolName))
            {
                // MappedTo runs the mapper a second time to get the new name. It is only reached
                // when IsMappedSymbol returned true, which needs a non-null mapper, so Decode
                // never gets the null that MappedTo returns without one.
                string message = "Symbol: " + symbolName + "\n is mapped to: " + SymbolNameEncoder.Decode(MappedTo(symbolName));

                return InputValidationResult.Warning(message);
            }

            return InputValidationResult.Ok;
        }

        /// <summary>
        /// Works like ValidateSymbolNameOnly, but an invalid name that holds an operator-like
        /// character gets a hint and the old-format flag. For example, "a+b" contains '+', so it is
        /// flagged, and UpdateValidateAndShowHint then converts it with
        /// ExpressionConverter.ConvertExpression.
        /// </summary>
        public InputValidationResult ValidateSymbolName(string symbolName)
        {
            if (!mySymbolValidityChecker.IsValidSymbol(symbolName))
            {
                string message = "Invalid symbol: " + symbolName;

                // here we use heuristic to guess that user might be trying to define an expression
                //
                if (IsPossibleExpression(symbolName))
                {
                    message += "\nDid you forget '=' at the beginning of the expression?";
                    
                    // Of the methods here, only this one produces the old-format result that
                    // UpdateValidateAndShowHint checks for.
                    return InputValidationResult.ErrorExpressionInOldFormat(message, 0);
                }

                return InputValidationResult.Error(message, 0);
            }

            // we continue to check for mapped symbol names to flag that this will not be the results of a validation
            // it is the responsibility of the calling code to prevent ambiguity in names presented to the user
            //
            if (IsMappedSymbol(symbolName))
            {
                string message = "Symbol: " + symbolName + "\n is mapped to: " + SymbolNameEncoder.Decode(MappedTo(symbolName));

                return InputValidationResult.Warning(message);
            }

            return InputValidationResult.Ok;
        }

        /// <summary>
        /// Shortens an expression for display when it only names one symbol. For example, "='abc'"
        /// becomes "abc" and "=abc_1" becomes "abc_1", while "=a+b" is returned unchanged. The text
        /// "=" alone becomes the empty string.
        /// </summary>
        private string beautifySingleSymbolExpression(string exp)
        {
            // if expression is a single symbol represented witha full expression
            // remove = and turn 
            // ='symbol' into symbol
            // =symbol  into symbol
            //
            if (exp.StartsWith("='") && exp.EndsWith("'"))
            {
                // The search starts after "='" and covers Length-3 characters, which leaves out
                // the closing quote. For "='abc'" (length 6) it searches indices 2 to 4, finds no
                // quote, and returns Substring(2, 3), which is "abc".
                if (exp.IndexOf('\'', 2, exp.Length - 3) == -1) // new internal quote found? then this isn't a single symbol expression
                    return exp.Substring(2, exp.Length - 3);
            }
            else if (exp.StartsWith("="))
            {
                bool isComplexExpression = false;

                // Starts at 1 so the leading '=' is not counted; any character other than a
                // letter, digit or underscore marks the text as a real expression.
                for (int i = 1; i < exp.Length; ++i)
                {
                    char c = exp[i];

                    if (!char.IsLetter(c) && !char.IsDigit(c) && c != '_')
                    {
                        isComplexExpression = true;

                        break;
                    }
                }

                if (!isComplexExpression)
                    return exp.Substring(1);
            }

            return exp;
        }

        /// <summary>
        /// Expands macros, rewrites the text, builds a record data source and reads one field so
        /// that evaluation errors surface now. Only ExpressionException becomes an error result,
        /// with its column. Any other exception propagates, but the finally block still releases
        /// both references.
        /// </summary>
        public InputValidationResult ValidateRecordExpression(string expression)
        {
            RecordDataSource ds = null;
            Record r = null;

            // The original text is kept in expanded so it can be compared with the rewritten form
            // later.
            string expanded = expandMacros(expression);

            try
            {
                string updated = ExpressionConverter.UpdateExpression(expanded, myKit);
                
                // create should only be successful if
                // it doesn't throw exception
                //
                ds = RecordExpressionCreator.Create(updated, myKit, false);

                // record retrieved should not be null
                //
                r = ds.GetRecord();

                // this should force immediate calculation,
                // if any exceptions are going to be thrown
                // from expression functions
                //
                r.ReadField(StandardRecordFields.LAST);

                // A difference means the rewrite renamed or changed something; the data source was
                // built from the new text, so the input is valid but reported as a warning.
                if (updated != expanded)
                {
                    string beautOldExp = beautifySingleSymbolExpression(expanded);
                    string beautNewExp = beautifySingleSymbolExpression(updated);

                    // Beautifying removes the '=' from single-symbol expressions, so those are
                    // labelled "Symbol:". For example, "=abc" rewritten to "=xyz" gives "Symbol:
                    // abc is mapped to: xyz".
                    bool isExpression = beautOldExp.StartsWith("=");

                    string message = "\n " + (isExpression ? "Expression: " : "Symbol: ") + beautOldExp + "\n is mapped to: " + beautNewExp;

                    return InputValidationResult.Warning(message);
                }

                return InputValidationResult.Ok;
            }
            catch (ExpressionException exc)
            {
                // The column from the exception lets the hint point at the failing position in the
                // input.
                return InputValidationResult.Error(exc.Message, exc.InputPosition.Column);
            }
            finally
            {
                // Both references are released even when creation or the field read threw; a null
                // check covers a failure that happens before the object was assigned.
                if (ds != null)
                    ds.DecrementRefCount();

                if (r != null)
                    r.DecrementRefCount();
            }
        }

        /// <summary>
        /// Same flow as the record path, but it builds a chart data source with daily time-series
        /// properties. It reads no field, and it has no finally block because the reference is
        /// released right after creation.
        /// </summary>
        public InputValidationResult ValidateChartExpression(string expression)
        {
            ChartDataSource ds = null;

            string expanded = expandMacros(expression);

            try
            {
                string updated = ExpressionConverter.UpdateExpression(expanded, myKit);

                // we use daily aggregation to get around any possible issues with specific aggregations and usages
                //
                SimpleTimeSeriesProperties tsprops = new SimpleTimeSeriesProperties(Aggregation.Daily);

                // The function set is taken for the same daily properties that Create receives, so
                // the two agree on aggregation.
                FunctionCollection fc = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, tsprops);

                // The updated text is used here, so a rewritten expression is checked in its
                // current form.
                ds = ChartDataSourceCreator.Create(fc, updated, myKit, tsprops, false);
                // Only whether Create throws is used; nothing is read from the source before its
                // reference is released.
                ds.DecrementRefCount(); // pointlessly incrementing and decrementing. doesn't matter anyway

                // The rename warning is returned only after the data source has been built.
                if (updated != expanded)
                {
                    string beautOldExp = beautifySingleSymbolExpression(expanded);
                    string beautNewExp = beautifySingleSymbolExpression(updated);

                    // chart expressions currently are always in a form of expression
                    // as single symbol expressions are typically converted to a record expression
                    // but lets keep this code in case this should or need to change in the future
                    //
                    bool isExpression = beautOldExp.StartsWith("=");

                    string message = "\n " + (isExpression ? "Expression: " : "Symbol: ") + beautOldExp + "\n is mapped to: " + beautNewExp;

                    return InputValidationResult.Warning(message);
                }

                return InputValidationResult.Ok;
            } catch(ExpressionException exc)
            {
                return InputValidationResult.Error(exc.Message, exc.InputPosition.Column);
            }
        }

        /// <summary>
        /// Text is treated as an expression only if it starts with '=' after trimming; anything
        /// else goes to ValidateSymbolName. The validators called here run expandMacros again on
        /// the already expanded text. If both expression kinds fail, the record error is returned.
        /// </summary>
        private InputValidationResult ValidatePreferRecordExpression(string symbolNameOrExpression)
        {
            string expanded = expandMacros(symbolNameOrExpression);

            // symbols with an operator in it are definately an expression
            //
            if (IsExpression(expanded))
            {
                // try record expression first
                //
                InputValidationResult vr = ValidateRecordExpression(expanded);

                // if it is an error then try chart expression
                //
                if (vr.IsError)
                {
                    InputValidationResult vc = ValidateChartExpression(expanded);

                    // if chart expression isn't an error then chart 
                    // expression is the winner
                    //
                    if (!vc.IsError)
                        vr = vc;
                }

                // If both attempts failed, vr still holds the record error, so its message and
                // column are the ones shown.
                return vr;
            }

            return ValidateSymbolName(expanded);
        }

        /// <summary>
        /// Mirror of ValidatePreferRecordExpression with the order reversed. If both kinds fail,
        /// the chart error is the one returned.
        /// </summary>
        private InputValidationResult ValidatePreferChartExpression(string symbolNameOrExpression)
        {
            string expanded = expandMacros(symbolNameOrExpression);

            if (IsExpression(expanded)) // symbols with an operator in it are definately an expression
            {
                // try chart expression first
                //
                InputValidationResult vr = ValidateChartExpression(expanded);

                // if it is an error then try record expression
                //
                if (vr.IsError)
                {
                    InputValidationResult vc = ValidateRecordExpression(expanded);

                    // if record expression isn't an error then record 
                    // expression is the winner
                    //
                    if (!vc.IsError)
                        vr = vc;
                }

                return vr;
            }

            return ValidateSymbolName(expanded);
        }

        /// <summary>
        /// Dispatches on the preference. A PreferWhat value not handled by the switch falls through
        /// to Param.Check(false) and then an error result at column 0.
        /// </summary>
        public InputValidationResult Validate(string symbolNameOrExpression, PreferWhat what)
        {
            switch (what)
            {
                case PreferWhat.PreferChartExpression:
                    return ValidatePreferChartExpression(symbolNameOrExpression);
                case PreferWhat.PreferRecordExpression:
                    return ValidatePreferRecordExpression(symbolNameOrExpression);
            }

            Param.Check(false);

            return InputValidationResult.Error("Don't know which expression type to prefer", 0);
        }

        public string ProcessWithMacroExpansion(string expression)
        {
            return expandMacros(expression);
        }

        /// <summary>
        /// Passes a newly created MacroManager to the three-argument overload, whereas expandMacros
        /// calls the two-argument overload.
        /// </summary>
        public string ProcessWithoutMacroExpansion(string expression)
        {
            return ExpressionPreprocessor.Process(expression, new MacroManager(), mySymbolValidityChecker);
        }

        private string expandMacros(string expression)
        {
            return ExpressionPreprocessor.Process(expression, mySymbolValidityChecker);
        }

        /// <summary>
        /// With no mapper installed, no symbol is treated as mapped.
        /// </summary>
        private static bool IsMappedSymbol(string symbolName)
        {
            if (GlobalSymbolNameMapper == null)
                return false;

            bool isMapped;
            string newSymbolName;
            GlobalSymbolNameMapper(symbolName, out isMapped, out newSymbolName);

            return isMapped;
        }

        /// <summary>
        /// Returns null when no mapper is installed; callers only use it after IsMappedSymbol has
        /// returned true.
        /// </summary>
        private static string MappedTo(string symbolName)
        {
            if (GlobalSymbolNameMapper == null)
                return null;

            bool isMapped;
            string newSymbolName;
            GlobalSymbolNameMapper(symbolName, out isMapped, out newSymbolName);

            return newSymbolName;
        }

        /// <summary>
        /// Used only as a heuristic for invalid symbol names. It matches any of + - * / ( ) or '.',
        /// so "abc.def" is also flagged.
        /// </summary>
        private static bool IsPossibleExpression(string symbolName)
        {
            return symbolName.IndexOfAny("+-*/().".ToCharArray()) >= 0;
        }

        /// <summary>
        /// Leading whitespace is ignored, so "  =a+b" counts as an expression, while "a+b" without
        /// '=' does not.
        /// </summary>
        private static bool IsExpression(string symbolNameOrExpression)
        {
            return symbolNameOrExpression.Trim().StartsWith("=");
        }

        /// <summary>
        /// Each static wrapper builds a new validator, so the symbol checker is rebuilt from the
        /// Kit on every call.
        /// </summary>
        public static InputValidationResult ValidateSymbolNameOnly(Kit kit, string symbolName)
        {
            InputValidator iv = new InputValidator(kit);
            return iv.ValidateSymbolNameOnly(symbolName);
        }

        public static InputValidationResult ValidateSymbolName(Kit kit, string symbolName)
        {
            InputValidator iv = new InputValidator(kit);
            return iv.ValidateSymbolName(symbolName);
        }

        public static InputValidationResult ValidateRecordExpression(Kit kit, string expression)
        {
            InputValidator iv = new InputValidator(kit);
            return iv.ValidateRecordExpression(expression);
        }

        public static InputValidationResult ValidateChartExpression(Kit kit, string expression)
        {
            InputValidator iv = new InputValidator(kit);
            return iv.ValidateChartExpression(expression);
        }

        public static InputValidationResult Validate(Kit kit, string symbolOrExpression, PreferWhat what)
        {
            InputValidator iv = new InputValidator(kit);
            return iv.Validate(symbolOrExpression, what);
        }

        /// <summary>
        /// Returns true for Ok and for warnings, false only for errors. A hint is shown for both
        /// warnings and errors, so a renamed symbol is accepted but still reported.
        /// </summary>
        public static bool ValidateSymbolNameAndShowHint(Kit kit, string symbolName, Control c, int x, int y, int width, out InputValidationResult vr)
        {
            vr = ValidateSymbolNameOnly(kit, symbolName);
            
            // warning is OK
            //
            bool ok = !vr.IsError;

            bool problem = vr.IsError || vr.IsWarning;

            if(problem)
                ShowHint(symbolName, vr.Column, vr.Message, vr.IsError, c, x, y, width);

            return ok;
        }

        public static bool ValidateSymbolNameAndShowHint(Kit kit, string symbolName, Control c, int x, int y)
        {
            InputValidationResult vr;

            return ValidateSymbolNameAndShowHint(kit, symbolName, c, x, y, 0, out vr);
        }

        /// <summary>
        /// Places the hint in the control's parent at the control's left edge, one pixel above its
        /// bottom, and as wide as the control. If c or its parent is null, the hint is silently
        /// skipped but validation still runs.
        /// </summary>
        public static bool ValidateSymbolNameAndShowHint(Kit kit, string symbolName, Control c)
        {
            InputValidationResult vr;

            Control cpar = c != null ? c.Parent : null;

            int x = cpar != null ? c.Left : 0;
            int y = cpar != null ? c.Bottom - 1 : 0;
            int width = cpar != null ? c.Width : 0;

            return ValidateSymbolNameAndShowHint(kit, symbolName, cpar, x, y, width, out vr);
        }

        public static bool ValidateAndShowHint(Kit kit, string symbolOrExpression, PreferWhat what, Control c, int x, int y, int width, out InputValidationResult vr)
        {
            vr = Validate(kit, symbolOrExpression, what);

            // warning is OK
            //
            bool ok = !vr.IsError;

            bool problem = vr.IsError || vr.IsWarning;

            if (problem)
                ShowHint(symbolOrExpression, vr.Column, vr.Message, vr.IsError, c, x, y, width);

            return ok;
        }

        public static bool ValidateAndShowHint(Kit kit, string symbolOrExpression, PreferWhat what, Control c, int x, int y)
        {
            InputValidationResult vr;

            return ValidateAndShowHint(kit, symbolOrExpression, what, c, x, y, 0, out vr);
        }

        public static bool ValidateAndShowHint(Kit kit, string symbolOrExpression, PreferWhat what, Control c)
        {
            InputValidationResult vr;

            Control cpar = c != null ? c.Parent : null;

            int x = cpar != null ? c.Left : 0;
            int y = cpar != null ? c.Bottom - 1 : 0;
            int width = cpar != null ? c.Width : 0;

            return ValidateAndShowHint(kit, symbolOrExpression, what, cpar, x, y, width, out vr);
        }

        /// <summary>
        /// The name is rewritten only when validation passed; after an error the caller's string is
        /// left unchanged.
        /// </summary>
        public static bool UpdateValidateSymbolNameAndShowHint(Kit kit, ref string symbolName, Control c,
            int x, int y, int width)
        {
            InputValidationResult vr;

            bool ok = ValidateSymbolNameAndShowHint(kit, symbolName, c, x, y, width, out vr);

            if (ok)
                symbolName = ExpressionConverter.UpdateExpression(symbolName, kit);

            return ok;
        }

        /// <summary>
        /// Despite its name, this overload runs full validation by preference through
        /// UpdateValidateAndShowHint with width 0, not the symbol-only check.
        /// </summary>
        public static bool UpdateValidateSymbolNameAndShowHint(Kit kit, ref string symbolName, PreferWhat what,
            Control c, int x, int y)
        {
            return UpdateValidateAndShowHint(kit, ref symbolName, what, c, x, y, 0);
        }

        public static bool UpdateValidateSymbolNameAndShowHint(Kit kit, ref string symbolName, Control c)
        {
            Control cpar = c != null ? c.Parent : null;

            int x = cpar != null ? c.Left : 0;
            int y = cpar != null ? c.Bottom - 1 : 0;
            int width = cpar != null ? c.Width : 0;

            return UpdateValidateSymbolNameAndShowHint(kit, ref symbolName, cpar, x, y, width);
        }

        /// <summary>
        /// On success the caller's original text, not its macro-expanded form, is passed through
        /// UpdateExpression. If the result carries the old-format flag, the text as it stands then
        /// is converted with ConvertExpression. The return value reports only whether validation
        /// produced no error.
        /// </summary>
        public static bool UpdateValidateAndShowHint(Kit kit, ref string symbolOrExpression, PreferWhat what,
            Control c, int x, int y, int width)
        {
            InputValidationResult vr;

            bool ok = ValidateAndShowHint(kit, symbolOrExpression, what, c, x, y, width, out vr);

            if (ok)
                symbolOrExpression = ExpressionConverter.UpdateExpression(symbolOrExpression, kit);

            if(vr.IsExpressionInOldFormat)
                symbolOrExpression =  ExpressionConverter.ConvertExpression(symbolOrExpression, kit);

            return ok;
        }

        public static bool UpdateValidateAndShowHint(Kit kit, ref string symbolOrExpression, PreferWhat what, 
            Control c, int x, int y)
        {
            return UpdateValidateAndShowHint(kit, ref symbolOrExpression, what, c, x, y, 0);
        }

        public static bool UpdateValidateAndShowHint(Kit kit, ref string symbolOrExpression, PreferWhat what,
            Control c)
        {
            Control cpar = c != null ? c.Parent : null;

            int x = cpar != null ? c.Left : 0;
            int y = cpar != null ? c.Bottom - 1 : 0;
            int width = cpar != null ? c.Width : 0;

            return UpdateValidateAndShowHint(kit, ref symbolOrExpression, what, cpar, x, y, width);
        }

        /// <summary>
        /// Does nothing when there is no control to attach to. The stop icon appears only for
        /// errors, and a positive width selects the Show overload that takes a width.
        /// </summary>
        public static void ShowHint(string expression, int column, string message, bool isError, Control c, int x, int y,
            int width)
        {
            if (c == null)
                return;

            Image errorIcon = isError ? AvalancheImages.Stop : null;

            // The appended line is part of the text the notification displays.
            string msgFull = message + "\n\nPress Enter to Continue";

            ExpressionExceptionNotification notif = new ExpressionExceptionNotification(expression,
                column, msgFull, errorIcon);

            if (width > 0)
                notif.Show(x, y, width, c);
            else
                notif.Show(c, x, y);
        }

        public static void ShowHint(string expression, int column, string message, bool isError, Control c)
        {
            Control cpar = c != null ? c.Parent : null;

            int x = cpar != null ? c.Left : 0;
            int y = cpar != null ? c.Bottom - 1 : 0;
            int width = cpar != null ? c.Width : 0;

            ShowHint(expression, column, message, isError, cpar, x, y, width);
        }

        /// <summary>
        /// Sets a default Kit instance to be used in validation
        /// </summary>
        public static void SetDefaultKit(Kit kit)
        {
            // The Kit is stored in a static field, so every DK method in the process shares the
            // last Kit set here until it is replaced.
            ourKit = kit;
        }

        /// <summary>
        /// Validates a symbol name using the default Kit
        /// </summary>
        public static InputValidationResult ValidateSymbolNameDK(string symbolName)
        {
            // ourKit starts as null, so DK calls made before SetDefaultKit pass a null Kit to the
            // constructor.
            return ValidateSymbolName(ourKit, symbolName);
        }

        public static InputValidationResult ValidateRecordExpressionDK(string expression)
        {
            return ValidateRecordExpression(ourKit, expression);
        }

        public static InputValidationResult ValidateChartExpressionDK(string expression)
        {
            return ValidateChartExpression(ourKit, expression);
        }

        /// <summary>
        /// All DK variants prefer record expressions, so chart expressions are only tried as a
        /// fallback.
        /// </summary>
        public static InputValidationResult ValidateDK(string symbolOrExpression)
        {
            return Validate(ourKit, symbolOrExpression, PreferWhat.PreferRecordExpression);
        }

        public static bool ValidateAndShowHintDK(string symbolOrExpression, Control c, int x, int y, int width)
        {
            InputValidationResult vr;

            return ValidateAndShowHint(ourKit, symbolOrExpression, PreferWhat.PreferRecordExpression, c, x, y, width,
                out vr);
        }

        public static bool ValidateAndShowHintDK(string symbolOrExpression, Control c, int x, int y)
        {
            return ValidateAndShowHint(ourKit, symbolOrExpression, PreferWhat.PreferRecordExpression, c, x, y);
        }

        public static bool ValidateAndShowHintDK(string symbolOrExpression, Control c)
        {
            return ValidateAndShowHint(ourKit, symbolOrExpression, PreferWhat.PreferRecordExpression, c);
        }

        public static bool UpdateValidateAndShowHintDK(ref string symbolOrExpression, Control c,
            int x, int y, int width)
        {
            return UpdateValidateAndShowHint(ourKit, ref symbolOrExpression, PreferWhat.PreferRecordExpression, c, x, y,
                width);
        }

        public static bool UpdateValidateAndShowHintDK(ref string symbolOrExpression, Control c, int x, int y)
        {
            return UpdateValidateAndShowHint(ourKit, ref symbolOrExpression, PreferWhat.PreferRecordExpression, c, x, y);
        }

        public static bool UpdateValidateAndShowHintDK(ref string symbolOrExpression, Control c)
        {
            return UpdateValidateAndShowHint(ourKit, ref symbolOrExpression, PreferWhat.PreferRecordExpression, c);
        }

        /// <summary>
        /// A public static hook shared by all instances; while it is null, mapping checks are
        /// skipped. It is called with a name and returns through out parameters whether that name
        /// is mapped and the new name.
        /// </summary>
        public static SymbolNameMapperDelegate GlobalSymbolNameMapper;

        /// <summary>
        /// Passed to the expression converter and to the record and chart data source creators.
        /// </summary>
        private Kit                     myKit;

        /// <summary>
        /// Built once in the constructor from the Kit and used for validity checks and
        /// preprocessing.
        /// </summary>
        private SymbolValidityChecker   mySymbolValidityChecker;

        /// <summary>
        /// Default Kit for the DK methods, set only through SetDefaultKit.
        /// </summary>
        private static Kit              ourKit = null;
    }
}
