/*
 * Holds one untyped value that raises ValueChangedEvent and sets a changed flag whenever it really
 * changes, optionally checked against a ValueDomain; a failing check throws ValueDomainException
 * and leaves the value as it was. DoubleWithEvent, like BoolWithEvent, is a typed wrapper over
 * ObjValue with its own shared default domain.
 */
using System;
using DalleZo.Utility.Undo;
using DalleZo.Utility.XMLRPC;

namespace DalleZo.Utility
{
    public class ValueDomainException : Exception
    {
        /// <summary>
        /// Carries the object, domain and rejected value alongside the message from
        /// ValueDomain.CheckValue.
        /// </summary>
        public readonly ValueWithEvent ValueObject;
        public readonly object Value;
        public readonly ValueDomain Domain;

        public ValueDomainException(ValueWithEvent source, ValueDomain domain, object value, string msg)
            : base(msg)
        {
            ValueObject = source;
            Domain = domain;
            Value = value;
        }
    }

    public class ValueWithEvent : IValueWithEvent
    {
        private ValueChangedEventHandler myValueChangedEvent;
        private bool myChangedFlag;
        private object myValue;

        /// <summary>
        /// Null when built without a domain; IsValueValid then accepts any value.
        /// </summary>
        public readonly ValueDomain Domain;

        protected ValueWithEvent()
        {
        }

        protected ValueWithEvent(ValueWithEvent other)
        {
            myValue = other.myValue;
            // Copies value and domain only; the copy starts with no handlers and a cleared changed
            // flag.
            Domain = other.Domain;
        }

        protected ValueWithEvent(object val)
        {
            // No domain is set, so this value is never checked.
            myValue = val;
        }

        protected ValueWithEvent(ValueDomain domain)
        {
            Domain = domain;
            // The default is stored without CheckValue.
            myValue = Domain.DefaultValue;
        }

        protected ValueWithEvent(ValueDomain domain, object val)
        {
            Domain = domain;
            // Domain must be assigned before this call, since CheckValue reads it; an invalid val
            // throws before myValue is set.
            CheckValue(val);
            myValue = val;
        }

        public virtual IValueWithEvent Clone()
        {
            return new ValueWithEvent(this);
        }

        //***********************************************
        // ValueWithEvent Implementation

        public event ValueChangedEventHandler ValueChangedEvent
        {
            add { myValueChangedEvent = (ValueChangedEventHandler)Delegate.Combine(myValueChangedEvent, value); }
            remove { myValueChangedEvent = (ValueChangedEventHandler)Delegate.Remove(myValueChangedEvent, value); }
        }

        public bool IsValueChanged
        {
            get { return myChangedFlag; }
        }

        public void ClearValueChangedFlag()
        {
            myChangedFlag = false;
        }

        //***********************************************

        public bool IsNull
        {
            get { return ObjValue == null; }
        }

        public void Clear()
        {
            // Goes through the ObjValue setter, so a domain with NotNull throws
            // ValueDomainException here.
            ObjValue = null;
        }

        public void Reset()
        {
            // Without a domain this is the same as Clear.
            ObjValue = (Domain != null) ? Domain.DefaultValue : null;
        }

        protected virtual void OnValueChanged()
        {
            myChangedFlag = true;
            if (myValueChangedEvent != null)
            {
                myValueChangedEvent(this);
            }
        }

        public object ObjValue
        {
            get { return myValue; }
            set
            {
                // Setting an equal value, e.g. boxed 2.0 over 2.0, returns early: no check, no
                // flag and no event.
                if (object.Equals(value, myValue))
                    return;
                // Checked before assignment, so a throw leaves myValue and the changed flag
                // untouched.
                CheckValue(value);
                myValue = value;
                OnValueChanged();
            }
        }

        protected bool IsValueValid(object val, out string errText)
        {
            if (Domain != null)
            {
                return Domain.CheckValue(val, out errText);
            }
            errText = "";
            return true;
        }

        protected bool IsValueValid(object val)
        {
            string errText;
            return IsValueValid(val, out errText);
        }

        protected void CheckValue(object val)
        {
            string errText;
            if (!IsValueValid(val, out errText))
            {
                throw new ValueDomainException(this, Domain, val, errText);
            }
        }
    }

    public class DoubleWithEvent : ValueWithEvent
    {
        public DoubleWithEvent()
            : base(ourDefaultDomain)
        { }

        public DoubleWithEvent(DoubleWithEvent other)
            : base(other)
        { }

        public DoubleWithEvent(double val)
            : base(ourDefaultDomain, val)
        { }

        public DoubleWithEvent(ValueDomain domain)
            : base(domain)
        { }

        public DoubleWithEvent(ValueDomain domain, double val)
            : base(domain, val)
        { }

        public override IValueWithEvent Clone()
        {
            return new DoubleWithEvent(this);
        }

        public double Value
        {
            // Unboxing throws when the value is null; SafeValue avoids that.
            get { return (double)(ObjValue); }
            set { ObjValue = value; }
        }

        public double SafeValue
        {
            get
            {
                if (!IsNull)
                    return Value;
                // Null is reported as NaN, so callers can't tell null from a stored NaN.
                return Double.NaN;
            }
        }

        /// <summary>
        /// Null default, so a new DoubleWithEvent() starts null and may be cleared.
        /// </summary>
        public static ValueDomain ourDefaultDomain = new ValueDomain(typeof(double), null);
    }
}
