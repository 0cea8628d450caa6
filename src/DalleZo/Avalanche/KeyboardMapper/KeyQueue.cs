/*
 * Two typed wrappers over CollectionBase keep keyboard Keys values and chars in insertion order,
 * passing each call to the inherited List. Values are boxed on the way in and cast back on read.
 */
using System;
using System.Collections.Generic;

using System.Collections;

using System.Windows.Forms;

namespace DalleZo.Avalanche.KeyboardMapper
{
    // KeySet - inherit from CollectionBase - containing Keys
    public class KeySet : System.Collections.CollectionBase
    {
        /// <summary>
        /// Appends without checking membership, so the same key can be stored twice.
        /// </summary>
        public void Add(Keys key) { List.Add(key); }
        public void AddRange(Keys[] keys)
        {
            foreach (Keys key in keys) Add(key);
        }
        /// <summary>
        /// Removes only the first match; CollectionBase throws ArgumentException if the key is
        /// absent.
        /// </summary>
        public void Remove(Keys key) { List.Remove(key); }
        /// <summary>
        /// Keys values can combine flags, so Keys.A | Keys.Shift does not match a stored Keys.A.
        /// </summary>
        public bool Contains(Keys key) { return List.Contains(key); }

        public Keys this[Int32 index]
        {
            get { return (Keys)List[index]; }
        }

        public void CopyTo(Array array, Int32 index) { List.CopyTo(array, index); }

        public Keys[] ToArray()
        {
            // Sized from Count, so an empty set yields a zero-length array.
            Keys[] keys = new Keys[Count];
            CopyTo(keys, 0);
            return keys;
        }
    }
    // CharSet - inherit from CollectionBase - containing char
    public class CharSet : System.Collections.CollectionBase
    {
        public void Add(char ch) { List.Add(ch); }
        public void AddRange(char[] chs)
        {
            foreach (char ch in chs) Add(ch);
        }
        /// <summary>
        /// As in KeySet, only the first equal char is removed.
        /// </summary>
        public void Remove(char ch) { List.Remove(ch); }
        public bool Contains(char ch) { return List.Contains(ch); }

        public char this[Int32 index]
        {
            get { return (char)List[index]; }
        }

        public void CopyTo(Array array, Int32 index) { List.CopyTo(array, index); }

        public char[] ToArray()
        {
            char[] chs = new char[Count];
            CopyTo(chs, 0);
            return chs;
        }
    }
}
