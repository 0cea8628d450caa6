/*
 * Typed list of ToolbarLine objects built on CollectionBase. Its First and Last accessors return
 * null on an empty list instead of throwing.
 */
using System;
using System.Collections;

namespace LorleZo
{

	internal class ToolbarLineCollection : CollectionBase 
	{
		public void Add(ToolbarLine line) 
		{ 
			List.Add(line); 
		} 
		public void Insert(int lineIndex, ToolbarLine line) 
		{ 
			List.Insert(lineIndex, line); 
		}

		public void Remove(ToolbarLine line) 
		{
			List.Remove(line); 
		} 

		public int IndexOf(ToolbarLine line) 
		{
			return List.IndexOf(line); 
		} 

		public bool Contains(ToolbarLine line) 
		{ 
			return List.Contains(line); 
		}

		public ToolbarLine this[int index] 
		{ 
			// The as cast yields null rather than throwing if an element is not a ToolbarLine.
			get { return (List[index] as ToolbarLine ); } 
		}

        public ToolbarLine First
        {
            get
            {
                if (this.Count == 0)
                    return null;
                return this[0];
            }
        }

        public ToolbarLine Last
        {
            get
            {
                if (this.Count == 0)
                    return null;
                // With three lines, Count - 1 is 2, the last index.
                return this[Count - 1];
            }
        }
	}
}
