/*
 * Turns an expression-based value link into a time source. Value and the ILastTimeSource
 * properties all read the last time and its zone offset from the inherited evaluator. Each content
 * change is also passed on to LastTimeChangedEvent listeners.
 */
using System;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.Utility
{
    public class ExpressionTimeValueLink : ExpressionValueLink, ILastTimeSource
    {
        #region constructors

        /// <summary>
        /// initializes a <c>ExpressionTimeValueLink</c>
        /// </summary>
        /// <param name="creationString">the creation string</param>
        /// <param name="expression">the expression</param>
        public ExpressionTimeValueLink(string creationString, string expression)
            : base(creationString, expression)
        {
        }

        #endregion

        #region overridables

        /// <summary>
        /// Provides the processed value.
        /// </summary>
        public override object Value
        {
            get
            {
                // Value is the evaluator's last timestamp, boxed as object, rather than any other
                // result of the expression, so it always matches LastTime.
                return myEvaluator.LastTime;
            }
        }

        #endregion

        #region LastTime(Source) members

        public DateTime LastTime
        {
            get { return myEvaluator.LastTime; }
        }

        public TimeZoneOffset LastTimeZoneOffset
        {
            get { return myEvaluator.LastTimeZoneOffset; }
        }

        public bool IsLastTimeAvailable
        {
            get { return myEvaluator.IsLastTimeAvailable; }
        }

        /// <summary>
        /// See <see cref="ILastTimeSource.LastTimeChangedEvent"/>.
        /// </summary>
        public event LastTimeChangedEventHandler LastTimeChangedEvent;

        #endregion

        #region privates
        protected override void OnContentChanged(object source, EventArgs e)
        {
            // The base handling runs before listeners are told, so whatever the base does on a
            // content change is finished by the time they read LastTime.
            base.OnContentChanged(source, e);
            // The null check skips raising when no handler is subscribed; the sender passed is
            // this link, not the original source.
            if (LastTimeChangedEvent != null)
                LastTimeChangedEvent(this);
        }
        #endregion
    }
}
