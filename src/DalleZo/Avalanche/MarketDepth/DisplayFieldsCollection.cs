using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketDepth
{
    /// <summary>
    /// Ordered collection of display fields.
    /// </summary>
    public class DisplayFieldsCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Construct new collection of fields
        /// </summary>
        public DisplayFieldsCollection() : base()
        {
        }

        /// <summary>
        /// Construct new collection of fields with list of fields
        /// </summary>
        /// <param name="fields">List of field</param>
        public DisplayFieldsCollection(params DisplayField[] fields)
        {
            Clear();
            // A null array throws here. The array's entries are added in order, including null
            // entries.
            for (int i = 0; i < fields.Length; i++)
            {
                List.Add(fields[i]);
            }
        }

        /// <summary>
        /// Add new field
        /// </summary>
        /// <param name="item">New field</param>
        public void Add(DisplayField item)
        {
            List.Add(item);
        }

        /// <summary>
        /// Add new field at specific index
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="item">New field</param>
        public void AddAt(int index, DisplayField item)
        {
            // The index must be from 0 to Count; CollectionBase throws ArgumentOutOfRangeException
            // otherwise.
            List.Insert(index, item);
        }

        /// <summary>
        /// Remove field from the list
        /// </summary>
        /// <param name="item">Field</param>
        public void Remove(DisplayField item)
        {
            // DisplayField does not override Equals, so this matches by reference. CollectionBase
            // throws ArgumentException when the item is not present.
            List.Remove(item);
        }

        /// <summary>
        /// Remove field from the list
        /// </summary>
        /// <param name="fieldName">Field name</param>
        public void Remove(string fieldName)
        {
            foreach (DisplayField item in List)
            {
                if (item.Name == fieldName)
                {
                    // The break is required because the list is changed during the foreach;
                    // continuing would throw. Only the first field with a matching name is
                    // removed, and no match does nothing.
                    List.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Clear all fields
        /// </summary>
        public new void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Index of a field in the list
        /// </summary>
        /// <param name="item">The field</param>
        /// <returns>Index</returns>
        public int IndexOf(DisplayField item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Test if the field exist in the list
        /// </summary>
        /// <param name="item">The field</param>
        /// <returns>True if contain item</returns>
        public bool Contains(DisplayField item)
        {
            return List.Contains(item);
        }

        /// <summary>
        /// Index operator
        /// </summary>
        public DisplayField this[int index]
        {
            get
            {
                return (DisplayField)List[index];
            }
        }

        /// <summary>
        /// Convert from DisplayFieldsCollection into DisplayField[] array
        /// </summary>
        /// <returns>Array of display fields</returns>
        public DisplayField[] ToArray()
        {
            // A new array is returned, but it holds the same field instances.
            DisplayField[] arr = new DisplayField[List.Count];
            List.CopyTo(arr, 0);
            return arr;
        }


        /// <summary>
        /// Compare two collection
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if they are equal</returns>
        public override bool Equals(object obj)
        {
            DisplayFieldsCollection coll = obj as DisplayFieldsCollection;
            if (coll == null)
                return false;

            // Equality checks only Name, in order. The same fields in a different order are
            // unequal, and display names and record fields are ignored.
            if (List.Count != coll.Count)
                return false;

            for (int i = 0; i < List.Count; i++)
            {
                if (coll[i].Name != ((DisplayField)List[i]).Name)
                    return false;
            }

            return true;
        }
        
        public override int GetHashCode()
        {
 	         return base.GetHashCode();
        }
    }
}
