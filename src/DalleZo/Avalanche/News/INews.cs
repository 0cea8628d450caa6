/*
 * Defines a fixed catalogue of news fields and request attributes, each with a display name, a
 * short code and the .NET type of its value. It also provides a base for search strings and an
 * item that describes one news update. The catalogues are static instances created once per type
 * and handed out as fresh arrays, so code refers to the shared instances rather than building its
 * own. An update item pairs a story, a story identifier or both with an update type.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Utility;

#endregion

namespace DalleZo.Avalanche.News
{
	/// <summary>
	/// Extension of NewsField class for self-defined news fields used by Avalanche. 
	/// </summary>
	public class StandardNewsField : NewsField
	{
        #region Private member data

        private string myName;
        private string myShortName;
        private Type myType;

        #endregion

	    /// <summary>
		/// Constructor for StandardNewsField class. 
		/// </summary>
		/// <param name="name">Name of the field</param>
		/// <param name="shortName">Short name of the field</param>
		public StandardNewsField(string name, string shortName, Type type)
        {
            // Name, short name and value type must all be non-null. Nothing else assigns these
            // fields, so they stay fixed for the object's lifetime.
            Param.check(name      != null);
            Param.check(shortName != null);
            Param.check(type      != null);

            myName      = name;
            myShortName = shortName;
            myType      = type;
        }

        #region Public members implementing NewsField

        ///<summary>Name of the field</summary>
        public string Name
        {
            get { return myName; }
        }

        ///<summary>Short name of the field</summary>
        public string ShortName
        {
            get { return myShortName; }
        }

        public Type ValueType
        {
            get { return myType; }
        }
        
        #endregion
	}
    
    /// <summary>
    /// All available news fields
    /// </summary>
    public abstract class StandardNewsFields
    {
        /// <summary>
        /// Each field pairs a display name with a three-letter code and the type its value is
        /// expected to have, e.g. TIME holds a DateTime under the code DTM.
        /// </summary>
        public static readonly StandardNewsField TIME     = new StandardNewsField("Time",      "DTM", typeof(DateTime));
        public static readonly StandardNewsField HEADLINE = new StandardNewsField("Headline",  "HDL", typeof(string));
        public static readonly StandardNewsField STORY_NUM= new StandardNewsField("Story ID",  "SNM", typeof(ulong));
        public static readonly StandardNewsField NEWS_ID  = new StandardNewsField("News ID",   "NID", typeof(ulong));
        public static readonly StandardNewsField CATEGORY = new StandardNewsField("Category",  "CAT", typeof(string));
        public static readonly StandardNewsField SERVICE  = new StandardNewsField("Service",   "SRV", typeof(string));
        public static readonly StandardNewsField SYMBOL   = new StandardNewsField("Symbol",    "SYM", typeof(string));
        public static readonly StandardNewsField SOURCE   = new StandardNewsField("Source",    "SRC", typeof(string));
        public static readonly StandardNewsField HOT      = new StandardNewsField("Hot",       "HOT", typeof(bool));

        /// <summary>
        /// Builds a new array on each call, holding all nine fields in declaration order, so a
        /// caller that changes its copy affects no other caller.
        /// </summary>
        public static StandardNewsField[] AsArray()
        {
            return new StandardNewsField[] { TIME, HEADLINE, STORY_NUM, NEWS_ID, CATEGORY, SERVICE, SYMBOL, SOURCE, HOT };
        }
    }

	///<summary>Extension of NewsAttribute class made for self-defined news attributes used by Avalanche.</summary>
	public class StandardNewsAttribute : NewsAttribute
	{
		/// <summary>
		/// Constructor for StandardNewsAttribute class. 
		/// </summary>
		/// <param name="name">Name of the attribute</param>
		/// <param name="shortName">Short name of the attribute</param>
		public StandardNewsAttribute(string name, string shortName, Type type, bool multipleValue)
        {
            // Same non-null rule as the field constructor. multipleValue is stored as given and is
            // only reported back through MultipleValue.
            Param.Check(name != null);
            Param.Check(shortName != null);
            Param.Check(type != null);

            myName      = name;
            myShortName = shortName;
            myType      = type;
            myMultipleValue = multipleValue;
        }

        #region Public members implementing INewsAttribute

        ///<summary>Name of the attribute</summary>
        public string Name
        {
            get { return myName; }
        }

        ///<summary>Short name of the attribute</summary>
        public string ShortName
        {
            get { return myShortName; }
        }

        public Type ValueType
        {
            get { return myType; }
        }
        
        public bool MultipleValue
        {
            get { return myMultipleValue; }
        }

        #endregion

        #region Private member data

        private string myName;
        private string myShortName;
        private bool myMultipleValue;
        private Type myType;

        #endregion
    }

    /// <summary>
    /// Base for search expressions: subclasses must supply ToString, and ToServerString returns
    /// that same text unless a subclass overrides it with a different form.
    /// </summary>
    public abstract class NewsSearchString
    {
        /// <summary>
        /// Combination operators with explicit int values 0, 1 and 2 for AND, OR and NOT.
        /// </summary>
        public enum Logic : int { AND, OR, NOT };
        public abstract override string ToString();
        public virtual string ToServerString()
        {
            return ToString();
        }
    }

    /// <summary>
    /// Attribute fields for News Request, News Search, News Exact Times, and News Count
    /// </summary>
    public abstract class StandardNewsAttributes
    {
        /// <summary>
        /// Four attributes are flagged as multi-valued: SERVICE, CATEGORY, SERVICE_EXT and
        /// SERVICE_NUM. The rest are single-valued. Short codes are not all three letters, e.g.
        /// CATXML and SRNM.
        /// </summary>
        public static readonly StandardNewsAttribute COLLECTION_ID = new StandardNewsAttribute("CollectionID",   "CID", typeof(ulong),             false);
        public static readonly StandardNewsAttribute SERVICE       = new StandardNewsAttribute("Service",        "SRV", typeof(string),            true);
        public static readonly StandardNewsAttribute CATEGORY      = new StandardNewsAttribute("Category",       "CAT", typeof(string),            true);
        public static readonly StandardNewsAttribute SERVICE_EXT   = new StandardNewsAttribute("NewsService",    "SRCT",typeof(NewsService),       true);
        public static readonly StandardNewsAttribute CATEGORY_XML  = new StandardNewsAttribute("CategoryXML",    "CATXML",typeof(XmlDocument),     false);
        public static readonly StandardNewsAttribute SEARCH_STRING = new StandardNewsAttribute("SearchString",   "STR", typeof(NewsSearchString),  false);
        public static readonly StandardNewsAttribute BEGIN_TIME    = new StandardNewsAttribute("BeginTime",      "BTM", typeof(NewsDateTime),      false);
        public static readonly StandardNewsAttribute END_TIME      = new StandardNewsAttribute("EndTime",        "ETM", typeof(NewsDateTime),      false);
        public static readonly StandardNewsAttribute COUNT         = new StandardNewsAttribute("NumberOfStories","CNT", typeof(ulong),             false);
        public static readonly StandardNewsAttribute SERVICE_NUM   = new StandardNewsAttribute("ServiceAndNumber","SRNM",typeof(ServiceAndNumber), true);
        public static readonly StandardNewsAttribute SYMBOL        = new StandardNewsAttribute("Symbol",         "SYM", typeof(string),            false);

        /// <summary>
        /// Returns a new array holding all eleven attributes in declaration order.
        /// </summary>
        public static StandardNewsAttribute[] AsArray()
        {
            return new StandardNewsAttribute[] {COLLECTION_ID, SERVICE,      CATEGORY, SERVICE_EXT, CATEGORY_XML, SEARCH_STRING, BEGIN_TIME, END_TIME, COUNT, SERVICE_NUM, SYMBOL};
        }
    }

    public class NewsUpdateItem
    {
        /// <summary>
        /// At least one of story and id must be non-null, so either may be null on its own, and
        /// readers of Story or ID must allow for that. The update type is stored without any check.
        /// </summary>
        public NewsUpdateItem(NewsStory story, NewsUpdateType type, NewsStoryID id)
        {
            Param.Check(story != null || id != null);
            myStory = story;
            myType = type;
            myID = id;
        }
        
        /// <summary>
        /// These getters are virtual, so a subclass can return values other than the ones stored by
        /// the constructor.
        /// </summary>
        public virtual NewsStory Story
        {
            get { return myStory; }
        }
        public virtual NewsUpdateType UpdateType
        {
            get { return myType; }
        }
        public virtual NewsStoryID ID
        {
            get { return myID; }
        }

        NewsStory myStory;
        NewsUpdateType myType;
        NewsStoryID myID;
    }
}
