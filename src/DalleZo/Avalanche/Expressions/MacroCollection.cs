/*
 * Maps macro names to expression text in a ListDictionary under invariant upper-case keys, raising
 * Changed after each edit. Values are upper-cased as well, so this["abs"] = "max(a)" stores key
 * ABS with value MAX(A).
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public class MacroCollection
	{
		private ListDictionary myMacros = new ListDictionary();

		public MacroCollection()
		{}
		
		/// <summary>
		/// Entries are copied as stored, and no event is raised.
		/// </summary>
		public MacroCollection(MacroCollection other)
		{
			Param.NotNull(other);
			IDictionaryEnumerator enumerator = other.GetEnumerator();
			while ( enumerator.MoveNext() )
			{
				myMacros[enumerator.Key] = enumerator.Value;
			}
		}
		
		public void RecreateFrom(MacroCollection other)
		{
			Param.NotNull(other);
			myMacros.Clear();
			IDictionaryEnumerator enumerator = other.GetEnumerator();
			while ( enumerator.MoveNext() )
			{
				myMacros[enumerator.Key] = enumerator.Value;
			}
			FireChanged();
		}
		
		public string this[string macroName]
		{
			get{return(string)myMacros[calcKey(macroName)];}
			set
			{
				Param.NotNull(macroName, value);
				myMacros[calcKey(macroName)] = value.ToUpper(CultureInfo.InvariantCulture);
				FireChanged();
			}
		}
	
		public IDictionaryEnumerator GetEnumerator()
		{return myMacros.GetEnumerator();}

		public bool Contains(string macroName)
		{return myMacros.Contains(calcKey(macroName));}
		
		public void Remove(string macroName)
		{
			// The name must already exist; Param.Check enforces this before removal.
			Param.Check(myMacros.Contains(calcKey(macroName)));
			myMacros.Remove(calcKey(macroName));
			FireChanged();
		}
		
		public void Clear()
		{
			myMacros.Clear();
			FireChanged();
		}
		
		public void Update()
		{Update(new SymbolValidityChecker_Generic());}
		
		public void Update(SymbolValidityChecker svc)
		{
			// A fresh collection is filled because assigning through the indexer while enumerating
			// myMacros.Keys would break the enumeration. RecreateFrom then copies it in and raises
			// one Changed.
			MacroCollection newCol = new MacroCollection();
			
			foreach ( string k in myMacros.Keys )
			{
				newCol[k] = updateValue(this[k], svc);
			}
			
			RecreateFrom(newCol);
		}

		public event MacroCollectionEvent Changed;

		private void FireChanged()
		{
			if(Changed != null)
				Changed(this);
		}

		private string calcKey(string macroName)
		{
			if(macroName == null)
				return null;
			return macroName.ToUpper(CultureInfo.InvariantCulture);
		}

		private string updateValue(string value, SymbolValidityChecker svc)
		{return ExpressionLexer.UpdateExpression(value, svc);}
	}
}
