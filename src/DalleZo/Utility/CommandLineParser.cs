using System;

namespace DalleZo.Utility
{
    /// <summary>
    /// A small utility class to make command-line
    /// parsing easier.
    /// </summary>
    public class CommandLineParser
    {
        #region Public methods

        /// <summary>
        /// To use this command-line parser, add event handlers
        /// using <see cref="OptionEvent" />, <see cref="OptionAndValueEvent" />,
        /// or <see cref="ArgumentEvent" />, then call this method
        /// when the program you are writing starts.
        /// </summary>
        /// <param name="args"><c>Main(string[] args)</c> should pass its
        /// parameter directly to this one.
        /// </param>
        public void Parse(string[] args)
        {
            // A null array is rejected before any handler runs.
            Param.ArrayNotNull(args);
            foreach (string argument in args)
            {
                try
                {
                    // An "option" is a switch beginning with / or -, so 
                    // we check for this first and pass it on to the appropriate
                    // event if we find it.
                    if ((argument == "/") ||
                        (argument == "/:") ||
                        (argument == "-") ||
                        (argument == "-:"))
                    {
                        throw new CommandLineParserException(
                            "Illegal parameter: " + argument);
                    }
                    else if ((argument.Length > 0) &&
                        ((argument[0] == '/') || (argument[0] == '-')))
                    {
                        // See whether there is a ':' and get the range

                        int index = argument.IndexOf(':');

                        // Option names are lowered, so handlers see "/Out" as "out"; values keep
                        // their case.
                        if (index == -1)
                        {
                            string optionName = argument.Substring(1).ToLower();
                            OnOption(optionName);
                        }
                        else
                        {
                            // Only the first colon splits; in "-file:c:\x" the name is "file" and
                            // the value is "c:\x".
                            string optionName = argument.Substring(1, index - 1).ToLower();

                            string optionValue = argument.Substring(index + 1);
                            OnOption(optionName, optionValue);
                        }
                    }
                    else
                    {
                        // If it doesn't begin with a / or -, it is an argument.
                        OnArgument(argument);
                    }
                }
                catch (CommandLineParserException)
                {
                    // Our own exceptions pass through unchanged; any other handler failure is
                    // wrapped with the offending argument.
                    throw;
                }
                catch (Exception inner)
                {
                    throw new CommandLineParserException("Problem parsing command line parameter " + argument, inner);
                }
            }
        }

        /// <summary>
        /// This event is triggered when an argument that is not prefixed
        /// by / or - is found.
        /// </summary>
        public event ArgumentHandler ArgumentEvent;

        /// <summary>
        /// This event is triggered when an option (/ or - switch) is found
        /// with a colon and option value.
        /// </summary>
        public event OptionAndValueHandler OptionAndValueEvent;

        /// <summary>
        /// This event is triggered when an option switch with no
        /// value was found.
        /// </summary>
        public event OptionHandler OptionEvent;

        #endregion

        #region Private methods

        /// <summary>
        /// Raises the <see cref="ArgumentEvent" />.
        /// </summary>
        private void OnArgument(string argument)
        {
            // We define this variable to see if somebody 
            // handled this event.
            bool handled = false;
            // Every subscriber is called even after one returns true; the argument fails only when
            // none handles it or there are no subscribers.
            if (ArgumentEvent != null)
            {
                // We need to go through all subscribers because
                // subscribers can ignore events!
                foreach (ArgumentHandler handler in ArgumentEvent.GetInvocationList())
                {
                    // Call the event handler and see if it handled it.
                    bool thisOneHandled = handler(argument);
                    handled |= thisOneHandled;
                }
            }

            if (!handled)
            {
                throw new CommandLineParserException(
                    "Unrecognized argument: " + argument);
            }
        }

        /// <summary>
        /// Raises the <see cref="OptionAndValueEvent" />.
        /// </summary>
        private void OnOption(string optionName, string optionValue)
        {
            // We define this variable to see if somebody 
            // handled this event.
            bool handled = false;
            // An option with a value goes only to OptionAndValueEvent, never to OptionEvent, and
            // is unrecognized if no such handler accepts it.
            if (OptionAndValueEvent != null)
            {
                // We need to go through all subscribers because
                // subscribers can ignore events!
                foreach (OptionAndValueHandler handler in OptionAndValueEvent.GetInvocationList())
                {
                    // Call the event handler and see if it handled it.
                    bool thisOneHandled = handler(optionName, optionValue);
                    handled |= thisOneHandled;
                }
            }

            if (!handled)
            {
                throw new CommandLineParserException(
                    "Unrecognized argument: " + optionName);
            }
        }

        /// <summary>
        /// Raises the <see cref="OptionEvent" />.
        /// </summary>
        private void OnOption(string optionName)
        {
            // We define this variable to see if somebody 
            // handled this event.
            bool handled = false;
            if (OptionEvent != null)
            {
                // We need to go through all subscribers because
                // subscribers can ignore events!
                foreach (OptionHandler handler in OptionEvent.GetInvocationList())
                {
                    // Call the event handler and see if it handled it.
                    bool thisOneHandled = handler(optionName);
                    handled |= thisOneHandled;
                }
            }

            if (!handled)
            {
                throw new CommandLineParserException(
                    "Unrecognized argument: " + optionName);
            }
        }
        #endregion
    }
}
