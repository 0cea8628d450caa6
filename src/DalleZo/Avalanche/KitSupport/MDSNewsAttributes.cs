using DalleZo.Utility;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
namespace DalleZo.Avalanche.KitSupport
{
    /// <summary>
    /// A storage class that defines the static news attributes used by the MDS news kit.
    /// </summary>
    public abstract class MDSNewsAttributes
    {
        public static readonly StandardNewsAttribute COLLECTION_ID = StandardNewsAttributes.COLLECTION_ID;
        public static readonly StandardNewsAttribute SERVICE = StandardNewsAttributes.SERVICE;
        public static readonly StandardNewsAttribute CATEGORY = StandardNewsAttributes.CATEGORY;
        public static readonly StandardNewsAttribute SERVICE_EXT = StandardNewsAttributes.SERVICE_EXT;
        public static readonly StandardNewsAttribute SEARCH_STRING = StandardNewsAttributes.SEARCH_STRING;
        public static readonly StandardNewsAttribute BEGIN_TIME = StandardNewsAttributes.BEGIN_TIME;
        public static readonly StandardNewsAttribute END_TIME = StandardNewsAttributes.END_TIME;
        public static readonly StandardNewsAttribute COUNT = StandardNewsAttributes.COUNT;
        public static readonly StandardNewsAttribute SERVICE_NUM = StandardNewsAttributes.SERVICE_NUM;
        public static readonly StandardNewsAttribute SYMBOL = StandardNewsAttributes.SYMBOL;

        /// <summary>
        /// InputToAttribute and FindByName search only this list, so a new attribute must be added
        /// here too.
        /// </summary>
        private static readonly StandardNewsAttribute[] allAttributes = new StandardNewsAttribute[]
            {
                CATEGORY,
                SERVICE,
                SEARCH_STRING,
                BEGIN_TIME,
                END_TIME,            
                COLLECTION_ID,
                COUNT,
                SERVICE_NUM,
                SERVICE_EXT,
                SYMBOL,
            };


        /// <summary>
        /// Exact, case-sensitive match on ShortName; null when none matches.
        /// </summary>
        public static StandardNewsAttribute InputToAttribute(string persistentName)
        {
            Param.Check(persistentName != null);
            foreach (StandardNewsAttribute attribute in allAttributes)
            {
                if (attribute.ShortName == persistentName)
                    return attribute;
            }
            return null;
        }

        /// <summary>
        /// Same search as InputToAttribute but on Name.
        /// </summary>
        public static StandardNewsAttribute FindByName(string name)
        {
            Param.Check(name != null);
            foreach (StandardNewsAttribute attribute in allAttributes)
            {
                if (attribute.Name == name)
                    return attribute;
            }
            return null;
        }


        /// <summary>
        /// This function is used to convert a string that is generally part of a message to the type representation
        /// of the attribute (string, ulong, NewsDateTime, search string or service and number id).  Returns null
        /// if the value cannot be converted.
        /// </summary>
        /// <param name="attribute">The attribute whose value type is used.</param>
        /// <param name="valueStr">The string representation of the value.</param>
        /// <returns>The parsed value, or null.</returns>
        public static object StringToValue(NewsAttribute attribute, string valueStr)
        {
            System.Type valueType = attribute.ValueType;
            object retVal = null;
            if (valueType == typeof(string))
            {
                retVal = valueStr;
            }
            else if (valueType == typeof(ulong))
            {
                // MaxValue marks a failed parse, so the text "18446744073709551615" also gives
                // null even though it parses.
                ulong val = ulong.MaxValue;
                try
                {
                    // This uses the current culture, unlike the invariant parse in MDSNewsFields.
                    val = ulong.Parse(valueStr);
                }
                catch
                {
                }
                // A failed parse leaves retVal null rather than throwing.
                if (val != ulong.MaxValue)
                    retVal = val;
            }
            else if (valueType == typeof(NewsDateTime))
            {
                retVal = NewsDateTimeWrap.Parse(valueStr);
            }
            else if (attribute == SEARCH_STRING)
            {
                retVal = new UniversalSearchString(valueStr);
            }
            else if (attribute == SERVICE_NUM)
            {
                retVal = ServiceAndNumberID.Parse(valueStr);
            }
            // Null when no branch applies, as well as for a failed ulong parse.
            return retVal;
        }
    }
}
