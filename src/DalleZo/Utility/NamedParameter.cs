/*
 * Holds a named, indexed parameter whose value is boxed as an object, and uses its
 * NamedParameterType to parse text into that value, format it back (plain or through ToRtdString),
 * and supply a fallback SafeValue. The nested Bool, DateTime, Double, Int and Text subclasses fix
 * the parameter type in their constructors, start with index -1, and cast the boxed value to a
 * concrete type. A null value means the parameter is unset: Clear returns it to that state, and
 * the typed SafeValue getters fall back to the type's safe value in that case.
 */
namespace DalleZo.Utility
{
    using System;

    public class NamedParameter
    {
        private string myName;
        /// <summary>
        /// Starts at -1 for every nested typed subclass, and only changes through setIndex, which
        /// code outside this assembly cannot call.
        /// </summary>
        private int myIndex;
        private NamedParameterType myParameterType;
        /// <summary>
        /// Null marks the unset state that IsNull reports and that the typed SafeValue getters
        /// test.
        /// </summary>
        private object myValue;

        public NamedParameter(string name, int index, NamedParameterType paramType)
        {
            this.myName = name;
            this.myIndex = index;
            this.myParameterType = paramType;
            this.myValue = null;
        }

        public NamedParameter(string name, int index, NamedParameterType paramType, object objValue)
        {
            this.myName = name;
            this.myIndex = index;
            this.myParameterType = paramType;
            this.myValue = objValue;
        }

        public void Clear()
        {
            this.myValue = null;
        }

        internal void setIndex(int index)
        {
            this.myIndex = index;
        }

        /// <summary>
        /// Copies the type's safe value into the parameter, so afterwards IsNull is true only if
        /// that safe value is itself null.
        /// </summary>
        public void SetSafeValue()
        {
            this.myValue = this.myParameterType.SafeValue;
        }

        public int Index
        {
            get
            {
                return this.myIndex;
            }
        }

        public bool IsNull
        {
            get
            {
                return (this.myValue == null);
            }
        }

        public string Name
        {
            get
            {
                return this.myName;
            }
        }

        /// <summary>
        /// Stores any object without checking it against the parameter type; a value of another
        /// type makes the typed Value and SafeValue getters throw InvalidCastException when they
        /// unbox it.
        /// </summary>
        public object ObjValue
        {
            [ParametersChecked]
            set
            {
                this.myValue = value;
            }
            get
            {
                return this.myValue;
            }
        }

        public NamedParameterType ParameterType
        {
            get
            {
                return this.myParameterType;
            }
        }

        /// <summary>
        /// Both directions go through the parameter type: the setter parses the text, and the
        /// getter formats the stored value, including null, with ToRtdString.
        /// </summary>
        public string RtdValue
        {
            [ParametersChecked]
            set
            {
                this.myValue = this.myParameterType.Parse(value);
            }
            get
            {
                return this.myParameterType.ToRtdString(this.myValue);
            }
        }

        /// <summary>
        /// Works like RtdValue but formats with the type's ToString, and its setter rejects null
        /// text through Param.NotNull before parsing.
        /// </summary>
        public string StrValue
        {
            set
            {
                Param.NotNull(value);
                this.myValue = this.myParameterType.Parse(value);
            }
            get
            {
                return this.myParameterType.ToString(this.myValue);
            }
        }

        public class Bool : NamedParameter
        {
            public Bool(string name) : base(name, -1, NamedParameterType.Bool)
            {
            }

            /// <summary>
            /// Returns the stored value when one is set; otherwise it returns the type's safe
            /// value, which must box a bool for the cast to succeed.
            /// </summary>
            public bool SafeValue
            {
                get
                {
                    if (!base.IsNull)
                    {
                        return (bool) base.ObjValue;
                    }
                    return (bool) base.ParameterType.SafeValue;
                }
            }

            /// <summary>
            /// The getter unboxes directly, so reading it while the value is null throws
            /// NullReferenceException; use SafeValue when the parameter may be unset.
            /// </summary>
            public bool Value
            {
                set
                {
                    base.ObjValue = value;
                }
                get
                {
                    return (bool) base.ObjValue;
                }
            }
        }

        /// <summary>
        /// Inside NamedParameter this nested class hides System.DateTime, which is why its members
        /// name System.DateTime in full.
        /// </summary>
        public class DateTime : NamedParameter
        {
            public DateTime(string name) : base(name, -1, NamedParameterType.DateTime)
            {
            }

            public System.DateTime SafeValue
            {
                get
                {
                    if (!base.IsNull)
                    {
                        return (System.DateTime) base.ObjValue;
                    }
                    return (System.DateTime) base.ParameterType.SafeValue;
                }
            }

            public System.DateTime Value
            {
                set
                {
                    base.ObjValue = value;
                }
                get
                {
                    return (System.DateTime) base.ObjValue;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as Bool, with the value unboxed as a double.
        /// </summary>
        public class Double : NamedParameter
        {
            public Double(string name) : base(name, -1, NamedParameterType.Double)
            {
            }

            public double SafeValue
            {
                get
                {
                    if (!base.IsNull)
                    {
                        return (double) base.ObjValue;
                    }
                    return (double) base.ParameterType.SafeValue;
                }
            }

            public double Value
            {
                set
                {
                    base.ObjValue = value;
                }
                get
                {
                    return (double) base.ObjValue;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as Bool, with the value unboxed as an int.
        /// </summary>
        public class Int : NamedParameter
        {
            public Int(string name) : base(name, -1, NamedParameterType.Int)
            {
            }

            public int SafeValue
            {
                get
                {
                    if (!base.IsNull)
                    {
                        return (int) base.ObjValue;
                    }
                    return (int) base.ParameterType.SafeValue;
                }
            }

            public int Value
            {
                set
                {
                    base.ObjValue = value;
                }
                get
                {
                    return (int) base.ObjValue;
                }
            }
        }

        public class Text : NamedParameter
        {
            public Text(string name) : base(name, -1, NamedParameterType.Text)
            {
            }

            public string SafeValue
            {
                get
                {
                    if (!base.IsNull)
                    {
                        return (string) base.ObjValue;
                    }
                    return (string) base.ParameterType.SafeValue;
                }
            }

            public string Value
            {
                set
                {
                    base.ObjValue = value;
                }
                get
                {
                    // Casting null to string gives null, so unlike the value-type subclasses this
                    // getter returns null instead of throwing when the parameter is unset.
                    return (string) base.ObjValue;
                }
            }
        }
    }
}
