/*
 * Keeps an ordered list of action name strings on top of CollectionBase, with every operation
 * passing through its inner List. ToArray copies the current items into a new array sized to
 * Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalleZo.Avalanche.KeyboardMapper
{
    public class ActionNameSet : CollectionBase
    {
        public void Add(string actionName)
        {
            this.List.Add(actionName);
        }

        public void AddRange(string[] actionNames)
        {
            // Names are added one at a time in array order, and duplicates are kept.
            foreach (string name in actionNames)
                Add(name);
        }

        public void Remove(string actionName)
        {
            // Only the first matching name is removed.
            this.List.Remove(actionName);
        }

        public bool Contains(string actionName)
        {
            return this.List.Contains(actionName);
        }

        public string this[int index]
        {
            get
            {
                return ((string)(this.List[index]));
            }
        }

        public void CopyTo(Array array, int index)
        {
            this.List.CopyTo(array, index);
        }

        public string[] ToArray()
        {
            string[] names = new string[Count];
            CopyTo(names, 0);
            return names;
        }

    }
}
