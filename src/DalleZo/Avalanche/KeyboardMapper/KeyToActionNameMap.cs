/*
 * Three dictionary wrappers link keyboard input and action names: one maps a Keys value to an
 * action name, one maps a character to an action name, and one maps an action name back to a
 * KeySet of keys. The first two forward every call to the underlying Hashtable. Add throws on a
 * key that is already present, the indexer setter overwrites it, and the getter returns null for
 * an unknown key. The reverse map creates a KeySet the first time an action is used. Its Remove
 * and Replace methods delete the action's entry when no keys would be left.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DalleZo.Avalanche.KeyboardMapper
{
	/// <summary>
	/// Maps a Keys value to one action name. Because the dictionary uses the Keys value itself as
	/// the key, a shortcut such as Ctrl+S is a different entry from plain S.
	/// </summary>
	public class KeyToActionNameMap: DictionaryBase      
    {
		public void Add( Keys key, string actionName )      
		{
			Dictionary.Add(key, actionName);  
		}      

		public void Remove( Keys key )      
		{          
			Dictionary.Remove(key);      
		}      

		public bool Contains( Keys key )      
		{          
			return Dictionary.Contains(key);      
		}      

		public string this[Keys key] 
		{          
			get
			{              
				return (string)Dictionary[key];          
			}
			set
			{              
				Dictionary[key] = value;          
			}
		}
	}      

	public class CharToActionNameMap: DictionaryBase      
	{
		public void Add( char ch, string actionName )      
		{
			Dictionary.Add(ch, actionName);  
		}      

		public void Remove( char ch )      
		{          
			Dictionary.Remove(ch);      
		}      

		public bool Contains( char ch )      
		{          
			return Dictionary.Contains(ch);      
		}      

		public string this[char ch] 
		{          
			get
			{              
				return (string)Dictionary[ch];          
			}
			set
			{              
				Dictionary[ch] = value;          
			}
		}
	}   
    
    
    /// <summary>
    /// Maps each action name to its KeySet, so one action can have several keys bound to it.
    /// </summary>
    public class ActionNameToKeyMap: DictionaryBase      
    {

		public void Add(string actionName, Keys key)      
		{
		    KeySet keySet = getOrCreateKeySet(actionName);

            keySet.Add(key);
		}      

		/// <summary>
		/// An empty array still creates an entry for the action, holding an empty set.
		/// </summary>
		public void Add(string actionName, Keys[] key)      
		{
            KeySet keySet = getOrCreateKeySet(actionName);

            keySet.AddRange(key);
		}      

		/// <summary>
		/// Drops the whole set of keys for the action. An unknown name does nothing.
		/// </summary>
		public void Remove( string actionName )      
		{          
			Dictionary.Remove(actionName);      
		}      

		public void Remove( string actionName, Keys key )      
		{          
			KeySet keySet = getKeySet(actionName);
			if(keySet == null)
			{
				return;
			}
			
			keySet.Remove(key);

			// Removing the last key deletes the action's entry, so Contains(actionName) becomes
			// false again.
			if(keySet.Count == 0)
			{
                Remove(actionName);
			}          
		}      

		public void Replace( string actionName, Keys key )      
		{          
            KeySet keySet = getOrCreateKeySet(actionName);
            keySet.Clear();
			keySet.Add(key);
		}      

		public void Replace(string actionName, Keys[] key)      
		{          
			// A null or empty array means "no keys". The entry is removed rather than kept empty,
			// which also lets the indexer setter be used to unbind an action.
			if(key == null || key.Length == 0)
			{
                Remove(actionName);
				return;
			}

            KeySet keySet = getOrCreateKeySet(actionName);
            keySet.Clear();
            keySet.AddRange(key);
		}      

		public bool Contains(string actionName)      
		{          
			return Dictionary.Contains(actionName);      
		}      

		public Keys[] this[string actionName] 
		{          
			get
			{              
				KeySet kc = getKeySet(actionName);
				// Returns null for an unknown action; otherwise returns a fresh array built from
				// the set.
				return (kc==null)?null: kc.ToArray();          
			}
			set
			{              
				Replace(actionName, value);          
			}
		}                  

		private KeySet getKeySet(string actionName)
		{
			return (KeySet)Dictionary[actionName];
		}

		private KeySet getOrCreateKeySet(string actionName)
		{
            // This relies on the Hashtable indexer returning null for a missing key rather than
            // throwing.
            KeySet kc = (KeySet)Dictionary[actionName];
            if (kc == null)
            {
                kc = new KeySet();
                Dictionary.Add(actionName, kc);
            }
			return kc;
		}

    }
}
