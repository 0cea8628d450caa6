/*
 * Keeps two-way bindings between action names and four kinds of keyboard input: key-up, key-down
 * and key-press Keys values, plus typed characters. Define, Add and Change pass a record's four
 * fields to the matching Set methods. Each Set method first clears the action's old bindings, then
 * writes the forward entry and one reverse entry per input. Lookups by input read the reverse
 * maps, while Read rebuilds a record from the forward maps. The name set decides whether Define
 * skips a record, and its order is the order ReadAll returns.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.KeyboardMapper {
    /// <summary>
    /// Keeps a forward map and a reverse map for each binding kind. Every setter below updates both
    /// so that lookups in either direction agree.
    /// </summary>
    public class KeyboardMapper {
        /// <summary>
        /// Action names in index order. Define tests membership here, and ReadAll walks it by
        /// index.
        /// </summary>
        private ActionNameSet myActionNameSet = new ActionNameSet();
        /// <summary>
        /// Each binding pair has a forward map from action to array and a reverse map from input to
        /// a single name, since the reverse indexer yields one string. So a key belongs to at most
        /// one action, while an action can hold many keys.
        /// </summary>
        private ActionNameToKeyMap myActionNameToKeyUpMap = new ActionNameToKeyMap();
        private KeyToActionNameMap myKeyUpToActionNameMap = new KeyToActionNameMap();
        
        private ActionNameToKeyMap myActionNameToKeyDownMap = new ActionNameToKeyMap();
        private KeyToActionNameMap myKeyDownToActionNameMap = new KeyToActionNameMap();
        
        /// <summary>
        /// Same pairing for typed characters. Char values match exactly, so 'a' and 'A' are
        /// separate bindings.
        /// </summary>
        private ActionNameToCharMap myActionNameToCharMap = new ActionNameToCharMap();
        private CharToActionNameMap myCharToActionNameMap = new CharToActionNameMap();

        private ActionNameToKeyMap myActionNameToKeyPressMap = new ActionNameToKeyMap();
        private KeyToActionNameMap myKeyPressToActionNameMap = new KeyToActionNameMap();

        public KeyboardMapper() {            
        }

        /// <summary>
        /// Define never overwrites an existing action, so user-changed bindings survive repeated
        /// default definitions.
        /// </summary>
        public void Define(KeyboardActionRecord rec) {
            // Names are compared as the set compares them, so a name that differs only in case
            // counts as a new action.
            if (this.myActionNameSet.Contains(rec.Name)) {
                return;
            }            
            this.Add(rec);
        }
        public void DefineRange(KeyboardActionRecord[] recs) {
            foreach (KeyboardActionRecord rec in recs) {
                this.Define(rec);
            }
        }
        /// <summary>
        /// Add goes ahead even if the name already exists, replacing its bindings.
        /// </summary>
        public void Add(KeyboardActionRecord rec) {
            // The name goes in before the bindings are written, so ReadAll lists this action even
            // when all four of its fields are null.
            this.myActionNameSet.Add(rec.Name);            
            this.SetKeysUp(rec.Name,rec.KeyUp);
            this.SetKeysDown(rec.Name,rec.KeyDown);
            // SetChars runs before SetKeyPress, and the record's KeyPress may be derived from
            // Char, so both maps can end up holding the same binding.
            this.SetChars(rec.Name,rec.Char);
            this.SetKeyPress(rec.Name,rec.KeyPress);
        }

        public void AddRange(KeyboardActionRecord[] recs) {
            foreach (KeyboardActionRecord rec in recs) {
                this.Add(rec);
            }
        }
        

        /// <summary>
        /// Change writes the four bindings without touching the name set. Only a name added through
        /// Add or Define shows up in ReadAll.
        /// </summary>
        public void Change(KeyboardActionRecord rec) {
            this.checkAction(rec.Name);            
            // A null or empty field in the record clears that kind of binding instead of keeping
            // the old one.
            this.SetKeysUp(rec.Name,rec.KeyUp);
            this.SetKeysDown(rec.Name,rec.KeyDown);
            this.SetChars(rec.Name,rec.Char);
            this.SetKeyPress(rec.Name,rec.KeyPress);
        }
        public void ChangeRange(KeyboardActionRecord[] recs) {
            foreach (KeyboardActionRecord rec in recs) {
                this.Change(rec);
            }
        }
        /// <summary>
        /// Fields the mapper has no binding for come back as null.
        /// </summary>
        public KeyboardActionRecord Read(string actionName) {
            this.checkAction(actionName);            
            KeyboardActionRecord rec = new KeyboardActionRecord();
            rec.Name    = actionName;
            // The record is rebuilt only from the forward maps, so keys another action has since
            // taken over still appear here.
            rec.KeyUp    = this.myActionNameToKeyUpMap[actionName];
            rec.KeyDown  = this.myActionNameToKeyDownMap[actionName];
            rec.Char    = this.myActionNameToCharMap[actionName];
            rec.KeyPress = myActionNameToKeyPressMap[actionName];
            return rec;
        }
        public KeyboardActionRecord[] ReadAll() {
            // The array is sized from the set's count and filled by index, keeping the set's
            // order.
            KeyboardActionRecord[] recs = new KeyboardActionRecord[myActionNameSet.Count];
            for (int i=0;i<recs.Length;i++) {
                recs[i] = this.Read(myActionNameSet[i]);
            }
            return recs;
        }
        
        /// <summary>
        /// Bindings are cleared before the name is dropped, so the reverse maps keep no stale keys.
        /// </summary>
        public void Remove(string actionName) {
            this.checkAction(actionName);            
            this.ClearKeysUp(actionName);
            this.ClearKeysDown(actionName);
            this.ClearKeysPress(actionName);
            this.ClearChars(actionName);
            this.myActionNameSet.Remove(actionName);
        }
        public void Clear() {
            // Every collection is emptied at once, so no per-action clear is needed to keep the
            // reverse maps consistent.
            this.myActionNameSet.Clear();
            this.myActionNameToKeyUpMap.Clear();
            this.myKeyUpToActionNameMap.Clear();
            this.myActionNameToKeyDownMap.Clear();
            this.myKeyDownToActionNameMap.Clear();
            this.myActionNameToCharMap.Clear();
            this.myCharToActionNameMap.Clear();
            myActionNameToKeyPressMap.Clear();
            myKeyPressToActionNameMap.Clear();
        }
        public void SetKeysUp(string actionName, Keys[] keys) {
            this.checkAction(actionName);            
            // A null or empty array clears the bindings rather than storing an empty list.
            if (keys == null || keys.Length == 0) {
                this.ClearKeysUp(actionName);
                return;
            }

            // Keys already bound to another action are taken over by this one. The old action's
            // forward map still lists them, but a later clear of that action removes only the keys
            // it still holds.
            this.ClearKeysUp(actionName);
            // For example, if "Fire" held [Space] and gets [Enter, Space], the clear drops
            // Space→Fire. Then the new array is stored, and Enter→Fire and Space→Fire are written.
            this.myActionNameToKeyUpMap[actionName] = keys;
            foreach (Keys key in keys) {
                // A key repeated in the array just writes the same name twice.
                this.myKeyUpToActionNameMap[key] = actionName;
            }
        }
        public void ClearKeysUp(string actionName) {
            this.checkAction(actionName);

            Keys[] keys = this.myActionNameToKeyUpMap[actionName];
            if (keys != null) {
                foreach (Keys key in keys) {
                    // The reverse entry is removed only if this action still owns the key. For
                    // example, if "Jump" took Space from "Fire", clearing "Fire" leaves Space→Jump
                    // in place.
                    if (this.myKeyUpToActionNameMap[key] == actionName)
                        this.myKeyUpToActionNameMap.Remove(key);
                }                    
            }
            // The forward entry goes last because the loop above reads the keys to unbind from it.
            this.myActionNameToKeyUpMap.Remove(actionName);
        }
        /// <summary>
        /// Uses the same clear-then-write steps as SetKeysUp, on the key-down pair.
        /// </summary>
        public void SetKeysDown(string actionName, Keys[] keys) {
            this.checkAction(actionName);            
            if (keys == null || keys.Length == 0) {
                this.ClearKeysDown(actionName);
                return;
            }

            this.ClearKeysDown(actionName);
            this.myActionNameToKeyDownMap[actionName] = keys;
            foreach (Keys key in keys) {
                this.myKeyDownToActionNameMap[key] = actionName;
            }
        }
        public void ClearKeysDown(string actionName) {
            this.checkAction(actionName);

            // Runs the same ownership check as ClearKeysUp, so a key taken over by another action
            // keeps that action's binding.
            Keys[] keys = this.myActionNameToKeyDownMap[actionName];
            if (keys != null) {
                foreach (Keys key in keys) {
                    if (this.myKeyDownToActionNameMap[key] == actionName)
                        this.myKeyDownToActionNameMap.Remove(key);
                }                    
            }
            this.myActionNameToKeyDownMap.Remove(actionName);
        }
        /// <summary>
        /// Uses the same steps for characters. A character bound earlier to another action moves to
        /// this one.
        /// </summary>
        public void SetChars(string actionName, char[] chrs) {
            this.checkAction(actionName);            
            if (chrs == null || chrs.Length == 0) {
                this.ClearChars(actionName);
                return;
            }

            this.ClearChars(actionName);
            this.myActionNameToCharMap[actionName] = chrs;
            foreach (char chr in chrs) {
                myCharToActionNameMap[chr] = actionName;
            }
        }
        public void ClearChars(string actionName) {
            this.checkAction(actionName);
            // Characters taken over by another action are skipped by the check below.
            char[] chrs = this.myActionNameToCharMap[actionName];
            if (chrs != null) {
                foreach (char chr in chrs) {
                    if (this.myCharToActionNameMap[chr] == actionName)
                        this.myCharToActionNameMap.Remove(chr);
                }                    
            }
            this.myActionNameToCharMap.Remove(actionName);
        }
        /// <summary>
        /// Uses the same steps on the key-press pair, which is kept apart from the key-down pair,
        /// so one key value can trigger different actions for press and down.
        /// </summary>
        public void SetKeyPress(string actionName, Keys[] keys) {
            this.checkAction(actionName);
            if (keys == null || keys.Length == 0) {
                this.ClearKeysPress(actionName);
                return;
            }

            this.ClearKeysPress(actionName);
            this.myActionNameToKeyPressMap[actionName] = keys;
            foreach (Keys key in keys) {
                this.myKeyPressToActionNameMap[key] = actionName;
            }
        }
        public void ClearKeysPress(string actionName) {
            this.checkAction(actionName);

            // Reads the stored array before removing entries, since the loop needs it to find the
            // reverse keys.
            Keys[] keys = this.myActionNameToKeyPressMap[actionName];
            if (keys != null) {
                foreach (Keys key in keys) {
                    if (this.myKeyPressToActionNameMap[key] == actionName)
                        this.myKeyPressToActionNameMap.Remove(key);
                }
            }
            this.myActionNameToKeyPressMap.Remove(actionName);
        }
        /// <summary>
        /// The key value includes modifiers, so Ctrl+A and A are separate entries.
        /// </summary>
        public bool ContainsKeyUp(Keys key)	{
            return myKeyUpToActionNameMap.Contains(key);
        }
        /// <summary>
        /// Returns null when the key is unbound, and ProcessAction relies on that.
        /// </summary>
        public string GetKeyUpActionName(Keys key)	{            
            return this.myKeyUpToActionNameMap[key]; 
        }
        /// <summary>
        /// Key-down bindings are looked up by the full key value, modifiers included, the same as
        /// key-up.
        /// </summary>
        public bool ContainsKeyDown(Keys key)	{
            return myKeyDownToActionNameMap.Contains(key);
        }
        public string GetKeyDownActionName(Keys key)	{
            string ret = myKeyDownToActionNameMap[key]; 
            return ret;
        }
        /// <summary>
        /// Tests only the reverse character map, so a character whose owning action was cleared is
        /// no longer found.
        /// </summary>
        public bool ContainsChar(char ch) {
            return this.myCharToActionNameMap.Contains(ch); 
        }
        public string GetCharActionName(char ch)	{            
            return myCharToActionNameMap[ch]; 
        }
        
        public bool ContainsKeyPress(Keys key)	{
            return myKeyPressToActionNameMap.Contains(key);
        }
        /// <summary>
        /// Reads the key-press reverse map, so the action that set a key last is the one returned.
        /// </summary>
        public string GetKeyPressActionName(Keys key)	{
            return this.myKeyPressToActionNameMap[key]; 
        }
        
        private void checkAction(string actionName) {
        }        
        
    }
}
