using System;

namespace DalleZo.Avalanche.ExpressionFunctions
{
    /// <summary>
    /// Encapsulates the result of a validation operation against a <see cref="System.String"/>.
    /// </summary>
    public struct InputValidationResult
    {
        /// <summary>
        /// Gets a value indicating whether this validation yielded an error.
        /// </summary>
        public readonly Boolean IsError;

        /// <summary>
        /// Gets a value indicating whether this validation yielded a warning.
        /// </summary>
        public readonly Boolean IsWarning;

        /// <summary>
        /// Gets the message associated with this <see cref="InputValidationResult"/>.
        /// </summary>
        public readonly String Message;

        /// <summary>
        /// Gets the one-based column at which this result applies.
        /// </summary>
        public readonly Int32 Column;

        /// <summary>
        /// Gets a value indicating whether the expression is written in the "old format".
        /// </summary>
        public readonly Boolean IsExpressionInOldFormat;

        /// <summary>
        /// Gets an <see cref="InputValidationResult"/> indicating validation was successful.
        /// </summary>
        public static readonly InputValidationResult Ok = new InputValidationResult(false);

        /// <summary>
        /// Constructs an instance and returns it.
        /// </summary>
        private InputValidationResult(Boolean dummy)
        {
            // All fields are zero or empty, so Ok is neither an error nor a warning; the other
            // constructors always set exactly one of the two.
            IsError = IsWarning = false;
            Message = "";
            Column = 0;
            IsExpressionInOldFormat = false;
        }

        /// <summary>
        /// Constructs an instance and returns it.
        /// </summary>
        private InputValidationResult(Boolean isError, String message, Int32 column)
            : this(isError, message, column, false)
        {
        }

        /// <summary>
        /// Constructs an instance and returns it.
        /// </summary>
        private InputValidationResult(Boolean isError, String message, Int32 column, Boolean isExpressionInOldFormat)
        {
            IsError = isError;
            // A warning is simply "not an error"; there is no result that is both.
            IsWarning = !isError;
            Message = message;
            Column = column;
            IsExpressionInOldFormat = isExpressionInOldFormat;
        }

        /// <summary>
        /// Constructs an instance representing an error condition on the given one-based column and returns it.
        /// </summary>
        public static InputValidationResult Error(String message, int column)
        {
            return new InputValidationResult(true, message, column);
        } 
        
        /// <summary>
        /// Constructs an instance representing a warning condition and returns it.
        /// </summary>
        public static InputValidationResult Warning(String message)
        {
            // Warnings have no position, so Column is 0 rather than a one-based column.
            return new InputValidationResult(false, message, 0);
        }

        /// <summary>
        /// Constructs an instance based on the observation that the expression is
        /// of the "old format" as opposed to the "new format".
        /// </summary>
        public static InputValidationResult ErrorExpressionInOldFormat(String message, int column)
        {
            // The column argument is dropped and Column is always 0 for this result.
            return new InputValidationResult(true, message, 0, true);
        }
    }
}
