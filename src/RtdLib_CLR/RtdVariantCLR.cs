/*
 * Stores one value together with a type tag, so that a single object can carry an integer, long,
 * double, bool, string or DateTime. Every constructor and setter writes the value and the tag as a
 * pair, except the SfVariant pointer constructor, which hands both fields to SetSfVariant. The Is
 * methods test only the tag. The As methods unbox the stored object with a direct cast, so callers
 * should check the tag with the matching Is method first.
 */
using System;
using System.Runtime.InteropServices;

namespace RtdLib_CLR
{
    public partial class RtdVariantCLR
    {
        // Types of RtdVariants
        public enum ERtdTypeID : byte { None = 0, Integer = 1, Long = 2, Double = 3, Bool = 4, AString = 5, WString = 6, Date = 8, Time = 9 };

        /// <summary>
        /// Holds the value boxed as an object; it is null whenever the tag is None.
        /// </summary>
        private object myValue;
        private ERtdTypeID myTypeID;

        /// <summary>
        /// A DateTime passed to this constructor is tagged Time, not Date; call SetDate afterwards
        /// to get the Date tag.
        /// </summary>
        public RtdVariantCLR(DateTime value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Time;
        }

        /// <summary>
        /// A string passed to this constructor is tagged WString; only SetAString produces the
        /// AString tag.
        /// </summary>
        public RtdVariantCLR(string value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.WString;
        }

        /// <summary>
        /// The U1 attribute marshals the bool as a single byte rather than the default four-byte
        /// form.
        /// </summary>
        public RtdVariantCLR([MarshalAs(UnmanagedType.U1)] bool value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Bool;
        }

        public RtdVariantCLR(double value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Double;
        }

        public RtdVariantCLR(long value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Long;
        }

        public RtdVariantCLR(int value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Integer;
        }

        public unsafe RtdVariantCLR(SfVariant* rtdVariant)
        {
            // Both myValue and myTypeID are filled by SetSfVariant from the native variant.
            SetSfVariant(rtdVariant);
        }

        public RtdVariantCLR(RtdVariantCLR other)
        {
            // Only the reference is copied, but boxed values and strings cannot be changed in
            // place, so the two instances stay independent.
            myValue = other.myValue;
            myTypeID = other.myTypeID;
        }

        public RtdVariantCLR()
        {
            myValue = null;
            myTypeID = ERtdTypeID.None;
        }

        public void Clear()
        {
            myValue = null;
            myTypeID = ERtdTypeID.None;
        }

        public void SetRtdVariantCLR(RtdVariantCLR other)
        {
            // Throws NullReferenceException if other is null.
            myValue = other.myValue;
            myTypeID = other.myTypeID;
        }

        public void SetInteger(int value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Integer;
        }

        public void SetLong(long value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Long;
        }

        public void SetDouble(double value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Double;
        }

        public void SetBool([MarshalAs(UnmanagedType.U1)] bool value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Bool;
        }

        /// <summary>
        /// AString and WString both store an ordinary .NET string; only the tag tells them apart.
        /// </summary>
        public void SetAString(string value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.AString;
        }

        public void SetWString(string value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.WString;
        }

        public void SetDate(DateTime value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Date;
        }

        public void SetTime(DateTime value)
        {
            myValue = value;
            myTypeID = ERtdTypeID.Time;
        }

        //
        // Methods for checking the status of the RtdVariantCLR class
        // and testing if it has the proper data type
        //
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsUndefined()
        {
            // Returns true after the parameterless constructor or after Clear.
            return myTypeID == ERtdTypeID.None;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInteger()
        {
            return myTypeID == ERtdTypeID.Integer;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsLong()
        {
            return myTypeID == ERtdTypeID.Long;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDouble()
        {
            return myTypeID == ERtdTypeID.Double;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsBool()
        {
            return myTypeID == ERtdTypeID.Bool;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsAString()
        {
            return myTypeID == ERtdTypeID.AString;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsWString()
        {
            return myTypeID == ERtdTypeID.WString;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsDate()
        {
            return myTypeID == ERtdTypeID.Date;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsTime()
        {
            return myTypeID == ERtdTypeID.Time;
        }

        public int AsInteger()
        {
            // Unboxing needs the exact type: an int stored under the Integer tag fails here only
            // if the tag was changed, but calling AsLong on it throws InvalidCastException, and
            // calling AsInteger on a None value throws NullReferenceException.
            return (int)myValue;
        }

        public long AsLong()
        {
            return (long)myValue;
        }

        public double AsDouble()
        {
            return (double)myValue;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool AsBool()
        {
            return (bool)myValue;
        }

        public string AsString()
        {
            // Serves both AString and WString, and returns null for None, because casting null to
            // string is allowed.
            return (string)myValue;
        }

        public DateTime AsDateTime()
        {
            // Serves both the Date and the Time tags, since both store a DateTime.
            return (DateTime)myValue;
        }
    };
} // namespace RtdLib_CLR
