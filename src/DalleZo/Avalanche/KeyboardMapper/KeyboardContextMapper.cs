/*
 * Holds one KeyboardMapper per context name in a single process-wide instance, created on first
 * use of Instance. It also carries a refresh event, which RaiseRefreshEvent fires on that
 * instance.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace DalleZo.Avalanche.KeyboardMapper {    
    public class KeyboardContextMapper: DictionaryBase {
        private static KeyboardContextMapper ourMapper;
        /// <summary>
        /// Repeated calls with the same context return the same mapper, so every caller of that
        /// context shares its bindings.
        /// </summary>
        public KeyboardMapper GetOrCreateMapper(string context) {
            KeyboardMapper mapper = (KeyboardMapper)Dictionary[context];
            if (mapper == null) {
                mapper = new KeyboardMapper();
                Dictionary.Add(context,mapper);
            }           
            return mapper;
        }
        public string[] GetAllContexts() {
            string[] ret = new string[Dictionary.Count];
            Dictionary.Keys.CopyTo(ret,0);
            return ret;
        }
        
        public static KeyboardContextMapper Instance {
            get {
                if (ourMapper==null) {
                    ourMapper = new KeyboardContextMapper();
                }
                return ourMapper;
            }
        }
        private RefreshKeyboardMapEvent myRefreshEvent;
        public event RefreshKeyboardMapEvent RefreshKeyboardMap {
            add {
                this.myRefreshEvent += value;
            }
            remove {
                this.myRefreshEvent -= value;
            }
        }
        /// <summary>
        /// Only handlers attached to the Instance object are called; handlers added to a separately
        /// constructed KeyboardContextMapper are not reached.
        /// </summary>
        public static void RaiseRefreshEvent() {
            if (KeyboardContextMapper.Instance.myRefreshEvent!=null) {
                KeyboardContextMapper.Instance.myRefreshEvent();
            }
        }
    }
}
