/*
 * Holds one named expression macro with a category, a description, two masking flags and a source
 * tag, and converts single macros and macro lists to and from XML. Name and Expression are
 * uppercased with the invariant culture whenever they pass through their setters. The constructor
 * and ArrayFromXml use those setters, but the Xml setter does not. Null Category and Description
 * read back as empty strings, and empty ones are left out of the XML.
 */
using System;
using System.Collections;
using System.Globalization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public class MacroRecord
	{
		private string myName;
		private string myExpression;
		private string myCategory;
		private string myDescription;
	
		public MacroRecord(string name, string expression, string category, string description)
		{
			Name = name;
			Expression = expression;
			Category = category;
			Description = description;
		}

		public MacroRecord(string xml)
		{Xml = xml;}
		
		/// <summary>
		/// Copies only the four texts. The masking flags and the source start at their defaults,
		/// and a null category comes back as an empty string.
		/// </summary>
		public MacroRecord Clone()
		{return new MacroRecord(Name, Expression, Category, Description);}
		
		public string Xml
		{
			get
			{
				EasyXmlWriter w = new EasyXmlWriter("Macro");
					w.AddNode("Name", myName);
					w.AddNode("Expression", myExpression);
					w.AddNodeIfNotEmpty("Category", myCategory);
					w.AddNodeIfNotEmpty("Description", myDescription);
				return w.Xml;
			}
			set
			{
				// Writes the fields directly, so text read here keeps its case; a missing Category
				// or Description stays null.
				EasyXmlReader r = EasyXmlReader.FromXml(value);
				r.BeginReadNode("Macro");
					myName = r.ReadNode("Name");
					myExpression = r.ReadNode("Expression");
					myCategory = r.SafeReadNode("Category", null);
					myDescription = r.SafeReadNode("Description", null);
			}
		}
		
		public string Name
		{
			get{return myName;}
			// For example "ma1" becomes "MA1" under any current culture; a null value throws
			// NullReferenceException.
			set{myName = value.ToUpper(CultureInfo.InvariantCulture);}
		}

		public string Expression
		{
			get{return myExpression;}
			set{myExpression = value.ToUpper(CultureInfo.InvariantCulture);}
		}

		public string Category
		{
			get
			{
				if ( myCategory == null )
					return "";
				else
					return myCategory;
			}
			set{myCategory = value;}
		}
		
		public string Description
		{
			get
			{
				if ( myDescription == null )
					return "";
				else
					return myDescription;
			}
			set{myDescription = value;}
		}

		private bool myIsMasked;
		public bool IsMasked
		{
			get{return myIsMasked;}
			set{myIsMasked = value;}
		}
		
		private bool myMasksOther;
		public bool MasksOther
		{
			get{return myMasksOther;}
			set{myMasksOther = value;}
		}
		
		private string mySource;
		public string Source
		{get{return mySource;}}
		
		/// <summary>
		/// mySource holds one of three tags. Setting any of these three properties replaces the
		/// tag, and while it is null all three read false.
		/// </summary>
		public bool IsUserMacro
		{
			get{return mySource == "Usr";}
			set{mySource = "Usr";}
		}
		
		public bool IsSystemMacro
		{
			get{return mySource == "Sys";}
			set{mySource = "Sys";}
		}
		
		public bool IsWorkspaceMacro
		{
			get{return mySource == "Wks";}
			set{mySource = "Wks";}
		}
		
		/// <summary>
		/// Compares through the getters, so a null and an empty category count as equal; the flags
		/// and the source are ignored.
		/// </summary>
		public bool IsIdenticalTo(MacroRecord other)
		{
			return Name == other.Name && Expression == other.Expression &&
				Category == other.Category && Description == other.Description;
		}
		
		public static readonly IComparer NameComparer = new MacroRecordNameComparer();
		
		private class MacroRecordNameComparer : IComparer
		{
			#region ImplementIComparer
			/// <summary>
			/// Both arguments must be MacroRecords, otherwise the as casts give null and reading
			/// Name throws.
			/// </summary>
			public int Compare(Object x, Object y)
			{
				MacroRecord xMacro = x as MacroRecord;
				MacroRecord yMacro = y as MacroRecord;
				String xName = xMacro.Name;
				String yName = yMacro.Name;
				return String.Compare(xName, yName);
			}
			#endregion
		}

		/// <summary>
		/// Returns the display headers corresponding to the DispValues property.
		/// </summary>
		public static string[] DispHeaders
		{get{return new string[]{" ","Name", "Src", "Category", "Description", "Expression"};}}

		/// <summary>
		/// Returns the string representations of this record that are fit for display in
		/// a UI.  This must be used in conjunction with the DispHeaders property.
		/// </summary>
		public string[] DispValues
		{get{return new string[]{this.MasksOther?"+":"", Name, Source, Category, Description, Expression};}}

		#region iForeignMacroCollection
		/// <summary>
		/// Walks each Macro element under Macros until NextNode finds no more. Each macro goes
		/// through the constructor, so names and expressions are uppercased, and an empty list
		/// gives an empty array.
		/// </summary>
		public static MacroRecord[] ArrayFromXml(string xml)
		{
			ArrayList l = new ArrayList();
			EasyXmlReader r = EasyXmlReader.FromXml(xml);
			r.BeginReadNode("Macros");
			bool haveMacro = r.BeginReadNode("Macro");
			while ( haveMacro )
			{
				string name = r.ReadNode("Name");
				string expression = r.ReadNode("Expression");
				string category = r.SafeReadNode("Category", null);
				string description = r.SafeReadNode("Description", null);
				MacroRecord macro = new MacroRecord(name, expression, category, description);
				l.Add(macro);
				haveMacro = r.NextNode("Macro");
			}
			return (MacroRecord[])l.ToArray(typeof(MacroRecord));
		}
		
		public static string XmlFromArray(MacroRecord[] items)
		{return XmlFromCollection(items);}
		
		/// <summary>
		/// Every item must be a MacroRecord or the foreach cast throws. The layout matches what
		/// ArrayFromXml reads, and the flags and source are not written.
		/// </summary>
		internal static string XmlFromCollection (ICollection items)
		{
			EasyXmlWriter writer = new EasyXmlWriter("Macros");
			
			foreach ( MacroRecord macro in items )
			{
				writer.BeginWriteNode("Macro");
					writer.AddNode("Name", macro.Name);
					writer.AddNode("Expression", macro.Expression);
					writer.AddNodeIfNotEmpty("Category", macro.Category);
					writer.AddNodeIfNotEmpty("Description", macro.Description);
				writer.EndWriteNode();
			}

			writer.EndWriteNode();//Macros
			
			return writer.Xml;
		}
		#endregion
	}
}
