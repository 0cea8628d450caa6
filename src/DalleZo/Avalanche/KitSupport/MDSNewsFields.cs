using System;
using System.Globalization;
using DalleZo.Utility;
using DalleZo.Avalanche.News;
namespace DalleZo.Avalanche.KitSupport
{
    /// <summary>
    /// This is a storage class that defines the static NewsFields used to easily access the news fields that
    /// are used by the MDS news subsystem news stories (see StandardNewsFields for list).
    ///
    /// Canonical MDS NewsField Names: TIME, HEADLINE, STORY_NUM, CATEGORY, SERVICE, NEWS_ID, SOURCE, HOT
    /// </summary>
    public abstract class MDSNewsFields
    {
        public static readonly StandardNewsField TIME = StandardNewsFields.TIME;
        public static readonly StandardNewsField HEADLINE = StandardNewsFields.HEADLINE;
        public static readonly StandardNewsField STORY_NUM = StandardNewsFields.STORY_NUM;
        public static readonly StandardNewsField NEWS_ID = StandardNewsFields.NEWS_ID;
        public static readonly StandardNewsField CATEGORY = StandardNewsFields.CATEGORY;
        public static readonly StandardNewsField SERVICE = StandardNewsFields.SERVICE;
        public static readonly StandardNewsField SOURCE = StandardNewsFields.SOURCE;
        public static readonly StandardNewsField HOT = StandardNewsFields.HOT;

        /// <summary>
        /// Every lookup in this class searches only this array, so a field not listed here can
        /// never be found by name or input name.
        /// </summary>
        internal static readonly StandardNewsField[] allFields = new StandardNewsField[] { TIME, HEADLINE, STORY_NUM, CATEGORY, SERVICE, NEWS_ID, SOURCE, HOT };
        /// <summary>
        /// Order here sets display order, so it differs from allFields. The array is handed out
        /// directly by VisibleFields, so callers can change its elements.
        /// </summary>
        private static readonly StandardNewsField[] visibleFields = new StandardNewsField[] { TIME, SERVICE, STORY_NUM, SOURCE, HEADLINE };

        /// <summary>
        /// This function is used to convert the standard input name for the NewsField (the argument to input() in the study langauge)
        /// to a Field object (the return value of input()).  For example, the input name "HEADLINE" is converted to the HEADLINE field.
        /// This function searches the allFields array for the field that has the input name specified, returning null if it does not exist.
        /// </summary>
        /// <param name="inputName">The input name of the field to return a Field object representation for.</param>
        /// <returns>The NewsField that has the input name specified.</returns>
        public static StandardNewsField InputToField(string inputName)
        {
            Param.Check(inputName != null);
            foreach (StandardNewsField field in allFields)
            {
                // Matching is exact and case-sensitive; the first match in array order wins if two
                // fields ever share a short name.
                if (field.ShortName == inputName)
                    return field;
            }
            // An unknown input name gives null, not an exception; a null name fails the check
            // above.
            return null;
        }

        /// <summary>
        /// This function is used to get a field with the specified display name.  If the 
        /// name is not found the function will return null.
        /// </summary>
        public static StandardNewsField FindByName(string name)
        {
            Param.Check(name != null);
            foreach (StandardNewsField field in allFields)
            {
                if (field.Name == name)
                    return field;
            }
            // Display names use the same exact, case-sensitive match as InputToField, against Name
            // rather than ShortName.
            return null;
        }

        /// <summary>
        /// This function returns a collection of all of the visible fields (Time, Service, Story Number, Source and Headline).  NewsFields 
        /// that are not visible are generally used internally by a kit, but not displayed to the user using Avalanche.
        /// </summary>
        public static NewsField[] VisibleFields
        {
            get
            {
                return visibleFields;
            }
        }

        /// <summary>
        /// This function is used to convert a string that is generally part of a message to the type representation
        /// declared by the field (string, ulong, DateTime or bool).
        /// </summary>
        /// <param name="field">The field whose value type is used.</param>
        /// <param name="valueStr">The string representation of the value.</param>
        /// <returns>The parsed value.</returns>
        public static object StringToValue(NewsField field, string valueStr)
        {
            Type valueType = field.ValueType;
            if (valueType == typeof(string))
                return valueStr;
            if (valueType == typeof(ulong))
            {
                // Negative, fractional, empty or out-of-range text throws here rather than
                // returning null, unlike the attribute version.
                return ulong.Parse(valueStr, CultureInfo.InvariantCulture);
            }
            if (valueType == typeof(DateTime))
            {
                try
                {
                    // Invariant culture is tried first so text from messages parses the same on
                    // any machine.
                    return DateTime.Parse(valueStr, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // If invariant parsing fails, the current culture is tried; a failure here
                    // throws to the caller.
                    return DateTime.Parse(valueStr);
                }
            }
            if (valueType == typeof(bool))
            {
                // Only "true" or "false" in any case, with surrounding whitespace allowed, is
                // accepted; "1" or "yes" throws.
                return bool.Parse(valueStr);
            }
            
            // Adding a field with a new value type needs a branch above, or every parse of it
            // throws.
            throw new ArgumentException("Don't know how to parse the value of type " + valueType.FullName + " which is declared by the field " + field.Name);
        }
    }
}
