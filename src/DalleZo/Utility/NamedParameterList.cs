/*
 * Keeps an ordered list of named parameters and converts it to and from a comma-separated string.
 * Each parameter is stored twice: in insertion order in an ArrayList, with its Index set to its
 * position there, and in a Hashtable keyed by its invariant upper-cased name, so name lookups
 * ignore case. ToString writes the values in list order, optionally as name=value pairs. Parse
 * splits on commas and fills each part either by name or by position, where a positional part
 * continues from the slot after the last parameter filled.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;

namespace DalleZo.Utility {
	/// <summary>Named Parameter List</summary>
	/// <remarks>A class for making comma-separated-string param lists which which have some parameters optional</remarks>
	public abstract class NamedParameterList {
		
		/// <summary>
		/// Insertion order; a parameter's Index always equals its slot here, which positional
		/// parsing relies on.
		/// </summary>
		private ArrayList myArray = new ArrayList();
		/// <summary>
		/// Keys are invariant upper-case names, so "Width" and "width" are the same key.
		/// </summary>
		private Hashtable myHash = new Hashtable();

		/// <summary>Add a list of parameters</summary>
		protected void AddParameterList (params NamedParameter[] pList) {
			Param.NotNull (pList);
			foreach (NamedParameter p in pList)
				AddParameter(p);
		}

		/// <summary>Add a parameter</summary>
		protected void AddParameter(NamedParameter parameter) {
			Param.NotNull (parameter);
			if (Contains (parameter.Name))
				throw new NamedParameterException("Parameter name already in use");
			// Set before Add, so the index equals the slot about to be filled.
			parameter.setIndex(myArray.Count);
			myArray.Add(parameter);
			myHash.Add(parameter.Name.ToUpper(CultureInfo.InvariantCulture), parameter);
		}

		/// <summary>Add a parameter</summary>
		protected void AddParameter(string name, NamedParameterType type, object value) {
			Param.NotNull (name, type);
			// This index matches the one AddParameter assigns again.
			NamedParameter p = new NamedParameter(name, myArray.Count, type, value);
			AddParameter (p);
		}

		/// <summary>Tells whether a param of a given name is present in the list</summary>
		public bool Contains (string paramName) {
			Param.NotNull (paramName);
			return myHash.Contains (paramName.ToUpper(CultureInfo.InvariantCulture));
		}
		
		/// <summary>Converts the list to a parameter string</summary>
		public override string ToString() {
			return ToString (false);
		}
		
		/// <summary>Converts the list to a parameter string</summary>
		[ParametersChecked]
		public string ToString(bool listNames) {
			StringBuilder sb = new StringBuilder();
			bool first = true;
			foreach (NamedParameter p in myArray) {
				if (first)
					first = false;
				else
					sb.Append(',');
				if (listNames) {
					sb.Append(p.Name);
					sb.Append('=');
				}
				string strValue = p.StrValue;
				Param.Check (NamedParameterUtility.IsStrValueValid (strValue));
				sb.Append (strValue);
			}
			return sb.ToString();
		}

		/// <summary>Parses a parameter string</summary>
		public void Parse(string strValues) {
			Param.NotNull (strValues);
			int paramIndex = 0;
			// With parameters A, B and C, "B=y,z" sets B to y, then moves on to C and sets it to
			// z.
			string[] strs = strValues.Split(',');
			foreach (string s in strs)
				parsePart(s, ref paramIndex);
		}
		private void parsePart(string s, ref int paramIndex) {
			string name, value;
			extractNameValue (s, out name, out value);
			if (name != null)
				parseNamed (name, value, ref paramIndex);
			else
				parseUnnamed (value, ref paramIndex);
		}
		private void extractNameValue (string s, out string name, out string value) {
			// Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c".
			int i = s.IndexOf ('=');
			if (i >= 0) {
				name = s.Substring (0, i);
				value = s.Substring (i + 1);
			} else {
				name = null;
				value = s;
			}
		}
		private void parseNamed (string name, string value, ref int paramIndex) {
			NamedParameter p = myHash[name.ToUpper(CultureInfo.InvariantCulture)] as NamedParameter;
			p.StrValue = value;
			paramIndex = p.Index + 1;
		}
		private void parseUnnamed (string value, ref int paramIndex) {
			NamedParameter p = myArray[paramIndex] as NamedParameter;
			p.StrValue = value;
			paramIndex = p.Index + 1;
		}
	}
}
