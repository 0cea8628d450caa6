/*
 * Keeps, for each action name, a CharSet of the characters bound to that action, held in the
 * DictionaryBase hashtable. Add and Replace create the set on first use through
 * getOrCreateCharSet. Removing a set's last character drops the action name altogether. The
 * indexer returns the set as an array and accepts null to unbind.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.KeyboardMapper {
    public class ActionNameToCharMap: DictionaryBase {    
        public void Add(string actionName, char ch) {
            CharSet set = this.getOrCreateCharSet(actionName);            
            set.Add(ch);
        }
        public void Add(string actionName, char[] ch) {
            CharSet set = this.getOrCreateCharSet(actionName);            
            set.AddRange(ch);
        }
        public void Remove(string actionName) {
            this.Dictionary.Remove(actionName);
        }
        public void Remove(string actionName, char ch) {
            // A name with no entry is ignored here rather than created.
            CharSet set = this.getCharSet(actionName);
            if (set == null) {
                return;
            }
            set.Remove(ch);
            // Drops the emptied set so Contains reports false for an action left with no
            // characters.
            if (set.Count == 0) {
                this.Remove(actionName);
            }
        }
        
        public void Replace(string actionName, char ch) {
            CharSet set = this.getOrCreateCharSet(actionName);
            set.Clear();
            set.Add(ch);
        }

        public void Replace(string actionName, char[] ch) {
            // Null or empty input removes the action, so assigning null through the indexer
            // unbinds it.
            if (ch == null || ch.Length == 0) {
                this.Remove(actionName);
                return;
            }            
            CharSet set = this.getOrCreateCharSet(actionName);
            set.Clear();
            set.AddRange(ch);
        }

        public bool Contains(string actionName) {
            return this.Dictionary.Contains(actionName);
        }

        public char[] this[string actionName] {
            get {
                CharSet set = this.getCharSet(actionName);
                if (set == null) {
                    // Null here means the action has no entry, as distinct from an entry with
                    // characters.
                    return null;
                }
                return set.ToArray();
            }
            set {
                this.Replace(actionName, value);
            }
        }
        private CharSet getCharSet(string actionName) {
            // The hashtable indexer yields null for a missing key, which every caller tests for.
            return (CharSet)Dictionary[actionName]; 
        }
        private CharSet getOrCreateCharSet(string actionName) {
            CharSet set = (CharSet)Dictionary[actionName]; 
            if (set == null) {
                set = new CharSet();
                Dictionary.Add(actionName,set);
            }
            return set;
        }
    }
}
