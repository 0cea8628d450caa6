/*
 * Describes one named action and its bindings for key up, key down and key press, where key press
 * can be given as characters (Char) or as Keys. Constructors fill only the slots they are asked
 * for and leave the rest null. The Is properties test those slots for null. Characters become Keys
 * through KeyboardInputAPI.CharToKey, which uses the current input language, so the same
 * characters can yield different Keys under another layout.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DalleZo.Avalanche.KeyboardMapper {
    /// <summary>
    /// Being a struct, a record is copied on assignment, so setters and ResetKeys change only the
    /// copy they are called on.
    /// </summary>
    public struct KeyboardActionRecord {
        public string Name;
        private Keys[] myKeyUp;
        private Keys[] myKeyDown;
        public char[] Char;
        private Keys[] myKeyPress;
        public KeyboardActionRecord(string name, Keys[] keyUp,Keys[] keyDown, char[] chr) {
            this.Name       =   name;
            this.myKeyUp     =   keyUp;
            this.myKeyDown   =   keyDown;
            this.Char       =   chr;
            this.myKeyPress  =   null; 
        }
        
        public KeyboardActionRecord(string name, Keys[] key, ActionType act) {
            this.Name = name;
            this.myKeyUp = null;
            this.myKeyDown = null;
            this.Char = null;
            this.myKeyPress = null;
            // An ActionType outside these three cases leaves every slot null, so all Is properties
            // read false.
            switch (act) {
                case ActionType.KeyUp:
                    this.myKeyUp = key;
                    break;
                case ActionType.KeyDown:
                    this.myKeyDown = key;
                    break;
                case ActionType.KeyPress:
                    this.myKeyPress = key;
                    break;
            }
        }

        public KeyboardActionRecord(string name, char[] keys, ActionType act) {
            this.Name = name;
            this.myKeyUp = null;
            this.myKeyDown = null;
            this.Char = null;
            this.myKeyPress = null;
            switch (act) {
                case ActionType.KeyUp:
                    // Key up and key down characters are converted once, here, with the input
                    // language current at construction, while key press characters are kept as
                    // characters.
                    this.myKeyUp = CharsToKeys(keys);
                    break;
                case ActionType.KeyDown:
                    this.myKeyDown = CharsToKeys(keys);
                    break;
                case ActionType.KeyPress:
                    this.Char = keys;
                    break;
            }
        }

        [XmlIgnore]
        public bool IsKeyUp {
            get {
                return this.myKeyUp!=null;
            }
        }
        [XmlIgnore]
        public bool IsKeyPress {
            get {
                return Char!=null || this.myKeyPress!=null;
            }
        }
        [XmlIgnore]
        public bool IsKeyDown {
            get {
                return this.myKeyDown!=null;
            }
        }

        /// <summary>
        /// Null in gives null out, and a character with no key in the current layout becomes
        /// Keys.None in its slot.
        /// </summary>
        private Keys[] CharsToKeys(char[] chars) {
            Keys[] keys = null;
            if (chars!=null) {            
                keys = new Keys[chars.Length];
                int i = 0;
                foreach (char chr in chars) {
                    keys[i++] = KeyboardInputAPI.CharToKey(chr);
                }
            }
            return keys;
        }

        public Keys[] KeyUp {
            get {                
                return this.myKeyUp;
            }
            set {
                this.myKeyUp = value;
            }
        }
        public Keys[] KeyDown {
            get {
                return this.myKeyDown;
            }
            set {
                this.myKeyDown = value;
            }
        }

        public Keys[] KeyPress {
            get {
                // When Char is set it wins over myKeyPress and is converted on each read, so a
                // value given to the setter is not returned while Char is non-null.
                if (this.Char!=null) {
                    return this.CharsToKeys(this.Char);
                }
                return this.myKeyPress;
            }
            set {
                this.myKeyPress = value;
            }
        }
        public void ResetKeys() {
            this.KeyUp = null;
            this.KeyDown = null;
            this.Char = null;
            this.myKeyPress = null;
        }
    }
}
