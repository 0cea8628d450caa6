/*
 * Untyped list of objects built on CollectionBase that adds range operations, a shallow copy and
 * an order-sensitive content comparison. Its own members work through base.List, so
 * CollectionBase's checks and hooks apply.
 */
using System;
using System.Collections;

namespace DalleZo.Utility.CommonCollections
{
	// ObjectCollection.cs - class definition.

//--------------------
// ObjectCollection
//--------------------
/// <summary>
/// Defines a collection of objects
/// </summary>
public class ObjectCollection: CollectionBase
{
    public ObjectCollection()
    {
    }

    /// <summary>
    /// Copies references only, so the new collection shares its items with other.
    /// </summary>
    public ObjectCollection(ObjectCollection other)
    {
        foreach (object obj in other)        
            base.List.Add(obj);            
    }

    public ObjectCollection Clone()
    {
        return new ObjectCollection(this);
    }

	//Indexer
	public object this[int index]
	{
		get{return base.List[index];}	
	}

	public bool Contains(object item)
	{
		return base.List.Contains(item);
	}

	public int IndexOf(object item)
	{
		return base.List.IndexOf(item);
	}

	public int Add(object item) 
    {
		return base.List.Add(item);
    }
    public void AddRange(object[] items) 
    {
        foreach (object str in items)        
            this.Add(str);        
    }
    public void Insert(int index, object item) 
    {
        base.List.Insert(index, item);
    }
    public void InsertRange(int index, object[] items)
    {
        int i = index;
        // Inserts at consecutive positions so the items keep their order: inserting [x,y] into
        // [a,b] at index 1 gives [a,x,y,b].
        foreach (object str in items)
        {
            this.Insert(i, str);
            i++;
        }
    }

	//Remove method
	public void Remove(object item) 
    {
        base.List.Remove(item);
    }
    /// <summary>
    /// CollectionBase throws ArgumentException for an item it does not hold, so a missing item
    /// stops the loop, with earlier removals already done.
    /// </summary>
    public void Remove(object[] items) 
    {
        foreach (object item in items)        
            this.Remove(item);        
    }

    public void RemoveRangeAt(int index, int count) 
    {
        // Removes at the same index each time because later items shift down: [a,b,c,d] with index
        // 1 and count 2 becomes [a,d].
        for (int i=0;i<count;i++)        
            this.RemoveAt(index);        
    }

    public object[] AsArray()
    {
        object[] objArray = new object[base.List.Count];
        for (int i=0;i<base.List.Count;i++)        
            objArray[i] = base.List[i];        
        return objArray;
    }

    public bool IsEqualContent(ObjectCollection other)
    {
        // Items are compared pairwise in order with object.Equals, which accepts nulls.
        if (this.Count != other.Count)        
            return false;

        for (int i=0;i<this.Count;i++)
            if (!object.Equals(this[i], other[i]))
                return false;

        return true;
    }
} // class ObjectCollection 
}
