/*
 * Boolean value that raises change events, built on ValueWithEvent; by default it uses a shared
 * domain of type bool with a null default, so a new instance starts out null.
 */
namespace DalleZo.Utility
{
    public class BoolWithEvent : ValueWithEvent
    {
        public BoolWithEvent()
            : base(ourDefaultDomain)
        { }

        public BoolWithEvent(BoolWithEvent other)
            : base(other)
        { }

        public BoolWithEvent(bool val)
            : base(ourDefaultDomain, val)
        { }

        public BoolWithEvent(ValueDomain domain)
            : base(domain)
        { }

        public BoolWithEvent(ValueDomain domain, bool val)
            : base(domain, val)
        { }

        public override IValueWithEvent Clone()
        {
            return new BoolWithEvent(this);
        }

        public bool Value
        {
            // Unboxing a null ObjValue throws; check IsNull first or use SafeValue.
            get { return (bool)(ObjValue); }
            set { ObjValue = value; }
        }

        public bool SafeValue
        {
            get
            {
                // Null reads as false, e.g. a fresh BoolWithEvent() gives SafeValue false.
                return (!IsNull && Value);
            }
        }

        /// <summary>
        /// The null default makes NotNull false, so Clear is allowed with this domain.
        /// </summary>
        public static ValueDomain ourDefaultDomain = new ValueDomain(typeof(bool), null);
    }
}
