/*
 * Turns a character into a Keys value with modifiers for a given input language. When the platform
 * reports Win32NT, the work goes to user32's VkKeyScanEx with the language's handle. Otherwise
 * UsKeyScan builds the same packed short from fixed tables. CharToKey then unpacks the result into
 * a key code plus Shift, Control and Alt flags.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DalleZo.Avalanche.KeyboardMapper {
    public class KeyboardInputAPI {
        // short VkKeyScanEx(TCHAR ch,HKL dwhkl)
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern short VkKeyScanEx(char chr, int dwHkl);

        public static byte LoByte(short word) {
            return (byte)(word & 0x00ff);
        }
        public static byte HiByte(short word) {
            return (byte)((word & 0xff00) >> 8);
        }

        /// <summary>
        /// Stands in for VkKeyScanEx where Windows (user32) is missing: the key and shift state
        /// that type the character on a US keyboard, in the same form, or -1.
        /// </summary>
        private static short UsKeyScan(char chr) {
            const string plain = "0123456789;=,-./`[\\]'", shifted = ")!@#$%^&*(:+<_>?~{|}\"";
            byte[] oemKeys = { 0xBA, 0xBB, 0xBC, 0xBD, 0xBE, 0xBF, 0xC0, 0xDB, 0xDC, 0xDD, 0xDE };
            if (chr >= 'a' && chr <= 'z' || chr == ' ')
                return (short)char.ToUpperInvariant(chr);
            if (chr >= 'A' && chr <= 'Z')
                return (short)(0x100 | chr);
            // Unshifted characters are looked up first, and only when absent is the shifted table
            // tried with the shift bit set; '%' sits at index 5 of shifted, giving 0x100 | ('0' +
            // 5) = 0x135.
            int i = plain.IndexOf(chr), shift = 0;
            if (i < 0) {
                i = shifted.IndexOf(chr);
                shift = 0x100;
            }
            if (i < 0)
                return -1;
            // Indexes 0 to 9 map to the digit key codes; from index 10 on, the position picks the
            // matching entry of oemKeys, so ';' at index 10 takes its first entry.
            return (short)(shift | (i < 10 ? '0' + i : oemKeys[i - 10]));
        }

        public static Keys CharToKey(char chr)     {
            Keys key = KeyboardInputAPI.CharToKey(chr, InputLanguage.CurrentInputLanguage);
            return key;
        }
        public static Keys CharToKeySysDefault(char chr) {
            return KeyboardInputAPI.CharToKey(chr, InputLanguage.DefaultInputLanguage);
        }
        
        
        public static Keys CharToKey(char chr, InputLanguage inLng) {
            Keys key = Keys.None;
            short retCode = Environment.OSVersion.Platform == PlatformID.Win32NT ? VkKeyScanEx(chr, inLng.Handle.ToInt32()) : UsKeyScan(chr);
            if (retCode != -1) {
                // The high byte carries the shift state, read from its lowest bit: bit 0 for
                // Shift, bit 1 for Control and bit 2 for Alt. For 0x135 only bit 0 is set, giving
                // Keys.Shift | Keys.D5.
                BitArray keyShiftState = new BitArray(new byte[]{HiByte(retCode)});
                Keys shift = Keys.None;
                if (keyShiftState.Get(0)) {
                    shift |= Keys.Shift;
                }

                if (keyShiftState.Get(1)) {
                    shift |= Keys.Control;
                }

                if (keyShiftState.Get(2)) {
                    shift |= Keys.Alt;
                }
                key = shift | (Keys)LoByte(retCode);    
            }
            return key;            
        }
    }
}
