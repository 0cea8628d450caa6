/*
 * Immutable-style value types for a news subsystem: two kinds of search string, a date wrapper
 * that converts to and from seconds since 1970-01-01, a service descriptor, and two story ID
 * kinds. Each class overrides Equals and GetHashCode and defines == and != in the same way, so
 * instances compare by content rather than by reference. UniversalSearchString turns a free-text
 * boolean query into a server form once, in its constructor, and ToServerString, Equals and
 * getTokens all read that stored result. The Parse methods return null on bad text instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

using DalleZo.Utility;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.Utility.News {
	[Serializable]
	public class SimpleSearchString: NewsSearchString {
		
		// Performs checking.
		public SimpleSearchString( string[] strings, NewsSearchString.Logic indicator ) {
			Param.Check( strings != null );
			Param.Check( strings.Length > 0 );

			// The Logic value is stored unchecked; only the strings are validated, and the first
			// forbidden character found throws ParsingException.
			myIndicator = indicator;
			myStrings = strings;

			foreach( string s in myStrings )
				CheckString( s );
		}

		// Performs checking.
		public SimpleSearchString( string str, NewsSearchString.Logic indicator ) {
			Param.Check( str != null );

			myIndicator = indicator;
			// Split always yields at least one element, so an empty input gives one empty string,
			// which CheckString accepts. For example, "a,b" gives {"a","b"}.
			myStrings = str.Split( ',' );

			foreach( string s in myStrings )
				CheckString( s );
		}
		
		public NewsSearchString.Logic Indicator { get { return myIndicator; } }

		/// <summary>
		/// Order is ignored, and only membership of the other instance's elements in this array is
		/// tested after a length check. So with duplicates, other {"a","a"} against this {"a","b"}
		/// returns true.
		/// </summary>
		public override bool Equals( Object other ) {
			SimpleSearchString cmp = other as SimpleSearchString;

			if( (Object)cmp == null ) return false;

			if( cmp.myIndicator != myIndicator ) return false;
			if( cmp.myStrings == null || myStrings == null ) return false;
			if( cmp.myStrings.Length != myStrings.Length ) return false;

			foreach( string s in cmp.myStrings ) {
				bool found = false;
				foreach( string t in myStrings )
					if( s == t ) {
						found = true;
						break;
					}

				if( ! found ) return false;
			}

			return true;
		}

		public override int GetHashCode() {
			// Only the count and the indicator are used, so arrays holding the same elements in
			// another order hash alike, as Equals requires.
			return ( myStrings == null ? 0 : myStrings.Length ) + myIndicator.GetHashCode();
		}

		public static bool operator == ( SimpleSearchString a, SimpleSearchString b ) {
			// Both null or the same reference gives true; otherwise the left side must be non-null
			// and Equals decides, so a null left with a non-null right gives false.
			return (Object)a == (Object)b || (Object)a != null && a.Equals( (Object)b );
		}

		public static bool operator != ( SimpleSearchString a, SimpleSearchString b ) {
			return ! ( a == b );
		}

		public override string ToString() {
			string indicatorStr;
			switch( myIndicator ) {
				case NewsSearchString.Logic.AND:
					indicatorStr = "A";
					break;
				case NewsSearchString.Logic.OR:
					indicatorStr = "O";
					break;
				case NewsSearchString.Logic.NOT:
					indicatorStr = "N";
					break;
				// An indicator outside the three named values makes ToString return null rather
				// than a string.
				default:
					return null;
			}

			// For example, AND with {"x","y"} gives "A|x|y". Since '|' is forbidden inside the
			// strings, the parts stay separable.
			return indicatorStr + "|" + string.Join( "|", myStrings );
		}

		//
		// Implementation
		//

		// Checks search strings for special symbols which are forbidden or can cause problems.
		protected virtual void CheckString( string str ) {
			Param.Check( str != null );
			foreach( char c in FORBIDDEN_SYMBOLS )
				if( str.IndexOf( c ) >= 0 )
					throw new ParsingException( "Forbidden symbol '" + c + "' in search string \"" + str + "\"." );
		}

		private NewsSearchString.Logic myIndicator;
		private string[] myStrings;

		/// <summary>
		/// This includes ',' and '|', which the constructor and ToString use as separators.
		/// </summary>
		private static readonly char[] FORBIDDEN_SYMBOLS = { '&', ',', ';', '[', ']', '=', '|', '~' };
	}

	//#####################################

	[Serializable]
	public class UniversalSearchString: NewsSearchString {

		/// <summary>
		/// The text as given by the caller, which ToString returns unchanged.
		/// </summary>
		private readonly string myFilterText;
		/// <summary>
		/// The preprocessed form, which defines equality and is sent by ToServerString.
		/// </summary>
		private string myText;

		/// <summary>
		/// This holds the first letters of AND, OR and NOT in both cases, plus parentheses. A
		/// character found here only triggers a check for an operator; it does not make one by
		/// itself.
		/// </summary>
		[NonSerialized]
		private string pattern = "ANDORTandort()";

		public UniversalSearchString( string str ) {
			Param.Check( str != null );

			myFilterText = str;
			// Syntax is checked and the text rewritten once, here, so a malformed query fails at
			// construction.
			myText = PreprocessString( str );
		}

		//
		// Properties
		//

		public string FilterText { get{ return myFilterText; } }
		
		//
		// Public interface
		//

		public override string ToString() {
			return myFilterText;
		}

		public override string ToServerString() {
			return myText;
		}

		// Escapes every character except letters, digits, spaces and parentheses.
		private static string EncodeSpecialCharacters( string s ) {
			StringBuilder res = new StringBuilder();

			for( int i = 0; i < s.Length; ++i ) {
				char c = s[ i ];
				// Any other character becomes a backslash and four lowercase hex digits, so '-'
				// becomes "\002d".
				if( Char.IsLetterOrDigit( s, i ) || c == ' ' || c == '(' || c == ')' ) {
					res.Append( c );
				} else {
					int a = c;
					res.Append( '\\' + a.ToString( "x4" ) );
				}
			}

			return res.ToString();
		}

		/// <summary>
		/// After the syntax check and escaping, the scan collects plain text in tmp. When a
		/// parenthesis or a standalone AND/OR/NOT (any case) appears, the trimmed pending text is
		/// wrapped in braces and the upper-cased token is appended. For example, "cats and (dogs or
		/// birds)" becomes "{cats}AND({dogs}OR{birds})".
		/// </summary>
		protected virtual string PreprocessString( string str ) {
			QueryParser.CheckQuerySyntax( str, new DalleZo.Utility.SymbolValidityChecker_Generic() );
			str = EncodeSpecialCharacters( str );

			string tmp = "";
			string res = "";
			for( int i = 0; i < str.Length; ++i ) {
				if( str[ i ] == '{' ) {
					if( tmp.Trim() != "" ) {
						res = res + '{' + tmp.Trim() + '}';
						tmp = "";
					}

					int end = str.IndexOf( '}', i );
					if( end < 0 ) {
						str += "}";
						end = str.Length - 1;
					}

					res += str.Substring( i, end - i + 1 );
					i = end;

				} else if( pattern.IndexOf( str[ i ] ) >= 0 ) {
					string next = "";

					if( str[ i ] == '(' ) next = "(";
					else if( str[ i ] == ')' ) next = ")";
					else if( i + 2 < str.Length && str.Substring( i, 3 ).ToUpper() == "AND" && IsSeparateWord( str, i, 3 ) ) next = "AND";
					else if( i + 1 < str.Length && str.Substring( i, 2 ).ToUpper() == "OR" && IsSeparateWord( str, i, 2 ) ) next = "OR";
					else if( i + 2 < str.Length && str.Substring( i, 3 ).ToUpper() == "NOT" && IsSeparateWord( str, i, 3 ) ) next = "NOT";

					if( next != "" ) {
						if( tmp.Trim() != "" ) {
							res = res + '{' + tmp.Trim() + '}';
							tmp = "";
						}

						// A space is added only when an operator word directly follows text ending
						// in a letter, as in "a and not b", which gives "{a}AND NOT{b}".
						if( next != "(" && next != ")" && res.Length > 0 && "(){} ".IndexOf( res[ res.Length - 1 ] ) < 0 ) {
							res += " ";
						}

						res += next;
						// This skips the rest of the matched token; the loop increment covers its
						// first character.
						i += next.Length - 1;

					} else {
						// A pattern letter that does not start a standalone operator, such as the
						// 'o' in "dogs", stays part of the current term.
						tmp += str[ i ];
					}

				} else {
					tmp += str[ i ];
				}
			}

			// Trailing text after the last operator or parenthesis becomes the final term.
			if( tmp.Trim() != "" ) res = res + '{' + tmp.Trim() + '}';
			return res;
		}

		public override bool Equals( Object other ) {
			UniversalSearchString cmp = other as UniversalSearchString;

			if( (Object)cmp == null ) return false;

			return cmp.myText == myText;
		}

		public override int GetHashCode() {
			return myText == null ? 0 : myText.GetHashCode();
		}

		public static bool operator == ( UniversalSearchString a, UniversalSearchString b ) {
			return (Object)a == (Object)b || (Object)a != null && a.Equals( (Object)b );
		}

		public static bool operator != ( UniversalSearchString a, UniversalSearchString b ) {
			return ! ( a == b );
		}

		public string[] getTokens() {
			// The pattern matches only braces around word characters, so a term with a space or an
			// escape sequence, such as "{big cats}", is not returned.
			MatchCollection mc = Regex.Matches( myText, @"{\w*}" );
			string[] res = new string[ mc.Count ];
			for( int i = 0; i < mc.Count; ++i ) {
				res[ i ] = mc[ i ].ToString().Replace( "{", "" ).Replace( "}", "" );
			}

			return res;
		}

		//
		// Implementation
		//

		// True when the word is preceded by space, '(', ')' or '}' and followed by space, '(', ')' or '{'
		private bool IsSeparateWord( string text, int pos, int len ) {
			// The ends of the text count as spaces, so "and" at the start qualifies, while
			// "android" does not because 'r' follows.
			if( pos < 0 || pos >= text.Length ) return false;

			char before = ' ';
			char after = ' ';
			if( pos > 0 ) before = text[ pos - 1 ];
			if( pos + len < text.Length ) after = text[ pos + len ];

			if( (
				before == ' ' ||
				before == '(' ||
				before == ')' ||
				before == '}'
			) && (
				after == ' ' ||
				after == '(' ||
				after == ')' ||
				after == '{'
			) ) return true;

			return false;
		}

	}

	//#####################################

	[Serializable]
	public class NewsDateTimeWrap: NewsDateTime {
	
		private DateTime myDateTime;

		//
		// Operations for IDs
		//

		public override bool Equals( Object other ) {
			NewsDateTimeWrap cmp = other as NewsDateTimeWrap;

			if( (Object)cmp == null ) return false;

			return cmp.myDateTime.Equals( myDateTime );
		}

		public override int GetHashCode() {
			return myDateTime.GetHashCode();
		}

		public static bool operator == ( NewsDateTimeWrap a, NewsDateTimeWrap b ) {
			return (Object)a == (Object)b || (Object)a != null && a.Equals( (Object)b );
		}

		public static bool operator != ( NewsDateTimeWrap a, NewsDateTimeWrap b ) {
			return ! ( a == b );
		}

		//
		// String conversion
		//

		public override string ToString() {
			// The cast truncates to whole seconds, and the DateTime kind is not considered. For
			// example, 1970-01-02 00:00 gives "86400".
			long ticks = (long)( myDateTime - new DateTime( 1970, 1, 1 ) ).TotalSeconds;
			return ticks.ToString();
		}

		public static NewsDateTimeWrap Parse( string str ) {
			// long.MaxValue serves as the failure marker, so the text "9223372036854775807" also
			// yields null.
			long ticks = long.MaxValue;
			try {
				ticks = long.Parse( str );
			} catch( Exception ) {}

			if( ticks == long.MaxValue ) return null;

			NewsDateTimeWrap res = new NewsDateTimeWrap();
			// There are 10,000,000 ticks per second, so "86400" yields 1970-01-02 00:00.
			res.myDateTime = new DateTime( 1970, 1, 1 ) + new TimeSpan( ticks * 10000000 ); //seconds to ticks and count from 1970-01-01
			return res;
		}

		//
		// Properties
		//

		public DateTime DateTime { get { return myDateTime; } set { myDateTime = value; } }

	}

	//#####################################

	[Serializable]
	public class StandardNewsService : NewsService {

		public StandardNewsService( string name, string description, string[] categories ) {
			Param.Check( name != null );
			Param.Check( description != null );
			Param.Check( categories != null );
			// Description may be any non-null text and takes no part in equality or hashing.
			Param.Check( categories.Length > 0 ); //Also it ensures that a service has at least one standard category name

			myName = name;
			myDescription = description;
			myCategories = categories;
		}

		//
		// Properties
		//

		public string Name { get{ return myName; } }
		public string Description { get{ return myDescription; } }
		public string[] Categories { get{ return myCategories; } }
		
		//
		// Operations for IDs
		//

		public override bool Equals( Object other ) {
			StandardNewsService cmp = other as StandardNewsService;

			if( (Object)cmp == null ) return false;

			// case insensitive and ignore leading and trailing spaces
			if( cmp.myName.ToUpper().Trim() != myName.ToUpper().Trim() ) return false;
			if( cmp.myCategories == null || myCategories == null ) return false;
			if( cmp.myCategories.Length != myCategories.Length ) return false;

			// Categories compare case-sensitively, unlike the name. Hashtable.Add throws on a
			// duplicate key, so a repeated category in this instance makes Equals throw.
			Hashtable tmp = new Hashtable();
			foreach( string suf in myCategories ) tmp.Add( suf, null );

			foreach( string suf in cmp.myCategories ) {
				if( ! tmp.Contains( suf ) ) return false;
			}
			return true;
		}

		public override int GetHashCode() {
			// This uses the same upper-cased, trimmed name as Equals, plus the category count, so
			// category order does not affect the hash.
			return ( myName == null ? 0 : myName.ToUpper().Trim().GetHashCode() )
				+ ( myCategories == null ? 0 : myCategories.Length );
		}

		public static bool operator == ( StandardNewsService a, StandardNewsService b ) {
			return (Object)a == (Object)b || (Object)a != null && a.Equals( (Object)b );
		}

		public static bool operator != ( StandardNewsService a, StandardNewsService b ) {
			return ! ( a == b );
		}

		public override string ToString() {
			// For example, name "Wire" with {"world","sport"} gives "Wire:world|sport".
			return myName + ( myCategories == null ? "" : ":" + string.Join( "|", myCategories ) );
		}

		//
		// Implementation
		//

		private string myName;
		private string myDescription;
		private string[] myCategories;
	}

	//#####################################

	[Serializable]
	public class UniqueNewsStoryID: NewsStoryID, IComparable {
		public UniqueNewsStoryID( ulong realID ) {
			// Zero is rejected, so every instance holds a nonzero ID.
			Param.Check( realID != 0 );
			myRealID = realID;
		}

		//
		// Operations for IDs
		//

		public override bool Equals( Object other ) {
			UniqueNewsStoryID cmp = other as UniqueNewsStoryID;

			if( (Object)cmp == null ) return false;

			return cmp.myRealID == myRealID;
		}

		public override int GetHashCode() {
			return myRealID.GetHashCode();
		}

		public static bool operator == ( UniqueNewsStoryID a, UniqueNewsStoryID b ) {
			return (Object)a == (Object)b || (Object)a != null && a.Equals( (Object)b );
		}

		public static bool operator != ( UniqueNewsStoryID a, UniqueNewsStoryID b ) {
			return ! ( a == b );
		}

		//
		// String conversion
		//

		public override string ToString() {
			return myRealID.ToString();
		}
		
		//
		// Implementation
		//

		private ulong myRealID;

		//
		// IComparable implementation
		//

		public int CompareTo( object obj )
		{
			UniqueNewsStoryID cmp = obj as UniqueNewsStoryID;
			// Any object that is not a UniqueNewsStoryID, including null, sorts before this one.
			if( cmp == null )
				return 1;
			
			return myRealID.CompareTo( cmp.myRealID );
		}

	}

	//#####################################

	[Serializable]
	public class ServiceAndNumberID: NewsStoryID, IComparable, ServiceAndNumber  {

		public ServiceAndNumberID( string service, uint number ) {
			Param.Check( service != null );
			// The service must contain a non-space character; any uint number is allowed here,
			// though Parse never produces uint.MaxValue.
			Param.Check( service.Trim().Length != 0 );

			myService = service;
			myNumber = number;
		}

		//
		// Operations for IDs
		//

		public override bool Equals( Object other ) {
			ServiceAndNumberID cmp = other as ServiceAndNumberID;

			if( (Object)cmp == null ) return false;

			// Service names compare exactly, case and spaces included, unlike StandardNewsService
			// names.
			return cmp.myService == myService && cmp.myNumber == myNumber;
		}

		public override int GetHashCode() {
			int serviceHashCode = ( myService == null ? 0 : myService.GetHashCode() );
			// The uint is reinterpreted as an int, so values above int.MaxValue become negative
			// before the sum.
			int numberHashCode = (int)myNumber;
			return serviceHashCode + numberHashCode;
		}

		public static bool operator == ( ServiceAndNumberID a, ServiceAndNumberID b ) {
			return (Object)a == (Object)b || (Object)a != null && a.Equals( (Object)b );
		}

		public static bool operator != ( ServiceAndNumberID a, ServiceAndNumberID b ) {
			return ! ( a == b );
		}

		//
		// Properties
		//

		public string Service { get{ return myService; } }
		public uint Number { get{ return myNumber; } }

		//
		// String conversion
		//

		public override string ToString() {
			return myService + "#" + myNumber;
		}
		
		/// <summary>
		/// The text is split at the first '#'. For example, "wire#42" gives ("wire", 42), while
		/// "#42", "wire#x", "a#b#1" and "wire#4294967295" all give null.
		/// </summary>
		public static ServiceAndNumberID Parse( string str ) {
			if( str == null ) return null;
			int sharpPos = str.IndexOf( '#' );
			if( sharpPos <= 0 ) return null;

			uint number = uint.MaxValue;
			try {
				number = uint.Parse( str.Substring( sharpPos + 1 ) );
			} catch {}
			if( number == uint.MaxValue ) return null;

			return new ServiceAndNumberID( str.Substring( 0, sharpPos ), number );
		}
		
		//
		// IComparable implementation
		//

		public int CompareTo( object obj ) {
			ServiceAndNumberID cmp = obj as ServiceAndNumberID;

			// The order is by service name using string.CompareTo, then by number within the same
			// service.
			int result = myService.CompareTo( cmp.myService );
			if ( result == 0 )
				result = myNumber.CompareTo( cmp.myNumber );
			
			return result;
		}		

		//
		// Implementation
		//

		private string myService;
		private uint myNumber;
	}
	
}
