/*
 * Binds action names to handlers for one keyboard context. Key bindings live in the KeyboardMapper
 * shared per context through KeyboardContextMapper.Instance, while each LocalKeyboardMapper keeps
 * its own ActionNameToHandlerMap. Two instances on the same context therefore see the same
 * bindings but run their own handlers. Incoming keys or characters are resolved to an action name
 * by the shared mapper, and ProcessAction then looks up and calls the handler.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DalleZo.Avalanche.KeyboardMapper {
    public class ActionNameToHandlerMap: DictionaryBase {    
        public void Add(string actionName, KeyboardShortcutHandler handler) {
            // Hashtable.Add throws on a name already present, while Replace and the indexer setter
            // overwrite instead.
            this.Dictionary.Add(actionName,handler);
        }
        public void Remove(string actionName) {
            this.Dictionary.Remove(actionName);
        }
        public void Replace(string actionName, KeyboardShortcutHandler handler) {
            this.Dictionary.Remove(actionName);
            this.Dictionary.Add(actionName,handler);            
        }
        public bool Contains(string actionName) {
            return this.Dictionary.Contains(actionName);
        }

        public KeyboardShortcutHandler this[string actionName] {
            get {
                // Yields null when the name is unknown or was stored with a null handler.
                return (KeyboardShortcutHandler)Dictionary[actionName];
            }
            set {
                Dictionary[actionName] = value;
            }
        }
    }

    public class LocalKeyboardMapper {
        private KeyboardMapper myKeyboardMapper;
        private ActionNameToHandlerMap myActionNameToHandlerMap = new ActionNameToHandlerMap();
        
        public LocalKeyboardMapper(string context) {
            // Constructing the mapper registers the context in the shared instance if it is new.
            this.myKeyboardMapper = KeyboardContextMapper.Instance.GetOrCreateMapper(context);
        }

        public void DefineAction(string actionName, KeyboardShortcutHandler handler, Keys[] defaultKeysUp, Keys[] defaultKeysDown, char[] defaultChars) {
            this.myKeyboardMapper.Define(new KeyboardActionRecord(actionName,defaultKeysUp, defaultKeysDown,defaultChars));
            // The indexer is used rather than Add, so redefining an action replaces its handler
            // without throwing.
            this.myActionNameToHandlerMap[actionName] = handler;
        }
        public void DefineAction(KeyboardActionRecord rAction, KeyboardShortcutHandler handler) {
            this.myKeyboardMapper.Define(rAction);
            this.myActionNameToHandlerMap[rAction.Name] = handler;
        }
        public void DefineAction(string actionName,KeyboardShortcutHandler handler) {
            // All three default sets are null, so the action gets a handler but no default keys.
            this.DefineAction(actionName,handler,null,null,null);
        }
        public void DefineKeyUpAction(string actionName,KeyboardShortcutHandler handler,Keys defaultKeyUp) {
            this.DefineAction(actionName,handler,new Keys[]{defaultKeyUp},null,null);
        }
        public void DefineKeyDownAction(string actionName,KeyboardShortcutHandler handler,Keys defaultKeyDown) {
            this.DefineAction(actionName,handler,null,new Keys[]{defaultKeyDown},null);
        }
        public void DefineKeyPressAction(string actionName, KeyboardShortcutHandler handler, char defaultChar) {
            this.DefineAction(actionName,handler,null,null,new char[]{defaultChar});
        }
        public void DefineKeyPressAction(string actionName, KeyboardShortcutHandler handler, Keys defaultKeyPress) {
            // Goes through the ActionType constructor so the key lands in myKeyPress rather than
            // in Char.
            KeyboardActionRecord rCommand = new KeyboardActionRecord(actionName, new Keys[] {defaultKeyPress}, ActionType.KeyPress);
            this.DefineAction(rCommand, handler);
        }

        public void ChangeAction(KeyboardActionRecord rec) {
            this.myKeyboardMapper.Change(rec);
        }

        public bool IsInputKey(Keys keyData)	{
            return (this.myKeyboardMapper.ContainsKeyUp(keyData) 
                    || this.myKeyboardMapper.ContainsKeyDown(keyData)
                    || this.myKeyboardMapper.ContainsKeyPress(keyData)
                );
        }
        public bool IsInputKey(char charCode) {
            // The character is turned into Keys with the current input language, so the answer can
            // differ under another layout.
            return this.IsInputKey(KeyboardInputAPI.CharToKey(charCode)); 
        }
        public bool IsInputChar(char charCode) {
            return myKeyboardMapper.ContainsChar(charCode);
        }
        
        public bool ProcessKeyUp(Keys keyData) {
            return this.ProcessAction(this.myKeyboardMapper.GetKeyUpActionName(keyData));            
        }
        public bool ProcessKeyDown(Keys keyData) {
            return this.ProcessAction(this.myKeyboardMapper.GetKeyDownActionName(keyData));
        }
        public bool ProcessKeyPress(char charCode) {
            // A binding by character is tried first. Only if that runs no handler is the character
            // converted to Keys and joined with the modifiers held right now; Shift held with '%'
            // gives Shift | D5.
            return this.ProcessAction(this.myKeyboardMapper.GetCharActionName(charCode)) ||
            this.ProcessAction(this.myKeyboardMapper.GetKeyPressActionName(Control.ModifierKeys | KeyboardInputAPI.CharToKey(charCode)));
        }

        private bool ProcessAction(string actionName) {
            if (actionName==null) {
                return false;
            }
            // Returns false both for an unknown name and for a name whose handler is null, so the
            // control hooks leave the event unhandled.
            if (this.myActionNameToHandlerMap[actionName]==null) {
                return false;
            } else {
                this.myActionNameToHandlerMap[actionName]();
                return true;
            }            
        }

    }
}
