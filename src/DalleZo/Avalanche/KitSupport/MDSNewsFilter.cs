/*
 * Holds news filter criteria as a hash table from attribute to an array of values, with typed
 * properties that read and write through the attribute indexer. A bracketed text form, written by
 * ToString and read back by ParseString, carries the whole state for cloning and for
 * serialization, while ToServerString and ToReadableString give variants of it for the server and
 * for display. Every constructor stamps a fresh collection id from a shared static counter, and
 * equality and hashing leave that id out.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Avalanche.News;
using DalleZo.Utility;

// MDSNewsFilter
namespace DalleZo.Avalanche.KitSupport
{
  /// <summary>
  /// NewsFilter encapsulates filter information for news stories. Used by news service
  /// and provider.
  /// </summary>
  [Serializable()]
  public class MDSNewsFilter : NewsFilter, System.Runtime.Serialization.ISerializable
  {
    /// <summary>
    /// Shared by all instances and starts at 0, so the first id handed out is 1.
    /// </summary>
    private static ulong ourGenCollectionID = 0;

    /// <summary>
    /// Generates a unique id that can be assigned to a collection of this filter
    /// </summary>
    /// <returns>Unique collection id</returns>
    public static ulong GenerateUniqueCollectionID()
    {
      // Prefix increment returns the new value, so the ids issued run 1, 2, 3 and so on.
      return ++ourGenCollectionID;
    }

    /// <summary>
    /// Maps NewsAttribute to NewsAttribute value(s).
    /// </summary>
    [NonSerializedAttribute]
    private Hashtable myMap = new Hashtable();

    /// <summary>
    /// Default constructor - sets the unique collection number and default count
    /// </summary>
    public MDSNewsFilter()
    {
      // Every filter gets its collection id and a count of 100 before any other attribute is set.
      CollectionID = GenerateUniqueCollectionID();
      Count = 100;
    }

    /// <summary>
    /// Builds a filter from any NewsFilter. Only the count and the eight attributes copied below
    /// are carried over. The other filter's collection id is not one of them, so the copy gets a
    /// new id.
    /// </summary>
    public MDSNewsFilter(NewsFilter other)
    {
      CollectionID = GenerateUniqueCollectionID();
      Count = 100;
      object[] values = other[StandardNewsAttributes.COUNT];
      if (values != null && values.Length > 0)
      {
        // Only the first value counts. Its text must be a non-negative whole number that fits in a
        // ulong, otherwise ulong.Parse throws; for example "250" gives 250.
        Count = ulong.Parse(values[0].ToString());
      }
      CopyAttributeFromOther(StandardNewsAttributes.BEGIN_TIME, other);
      CopyAttributeFromOther(StandardNewsAttributes.CATEGORY, other);
      CopyAttributeFromOther(StandardNewsAttributes.END_TIME, other);
      CopyAttributeFromOther(StandardNewsAttributes.SEARCH_STRING, other);
      CopyAttributeFromOther(StandardNewsAttributes.SERVICE, other);
      CopyAttributeFromOther(StandardNewsAttributes.SERVICE_EXT, other);
      CopyAttributeFromOther(StandardNewsAttributes.SERVICE_NUM, other);
      CopyAttributeFromOther(StandardNewsAttributes.SYMBOL, other);
    }

    /// <summary>
    /// Absent or empty values are skipped, so the default set here survives. The array found is
    /// stored by reference, so both filters hold the same array object.
    /// </summary>
    private void CopyAttributeFromOther(NewsAttribute attribute, NewsFilter other)
    {
      object[] values = other[attribute];
      if (values != null && values.Length > 0)
      {
        this[attribute] = values;
      }
    }

    /// <summary>
    /// Clones the filter
    /// </summary>
    /// <returns>The cloned filter</returns>
    public MDSNewsFilter Clone()
    {
      // The new constructor consumes a collection id and sets a count of 100. ParseString then
      // replaces those defaults for each attribute found in the string.
      MDSNewsFilter retn = new MDSNewsFilter();
      retn.ParseString(ToString());
      return retn;
    }

    /// <summary>
    /// Field initializers still run here, so myMap starts empty. The collection id is set after
    /// parsing so that it replaces any id read from the string, and the count gets no default here.
    /// </summary>
    protected MDSNewsFilter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      ParseString(info.GetString("filterString"));
      CollectionID = GenerateUniqueCollectionID();
    }

    /// <summary>
    /// Writes the ToString form, the only value the serialization constructor reads back.
    /// </summary>
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("filterString", ToString());
    }

    /// <summary>
    /// Indexer by attribute
    /// </summary>
    public object[] this[NewsAttribute attribute]
    {
      // A missing attribute yields an empty array rather than null, so code that reads element 0
      // of it, like the typed getters below, throws.
      get
      {
        Param.Check(attribute != null);
        object[] retn = (object[])myMap[attribute];
        if (retn != null)
        {
          return retn;
        }
        return new object[0];
      }
      // Stores the caller's array itself. Single-valued attributes must receive exactly one
      // element, while multi-valued ones accept any length, zero included.
      set
      {
        Param.Check(attribute != null);
        Param.Check(value != null);
        object[] newValue = value;
        if (newValue != null)
        {
          Param.Check(attribute.MultipleValue || newValue.Length == 1);
        }
        else
        {
          newValue = new object[] { value };
        }
        myMap[attribute] = newValue;
      }
    }

    /// <summary>
    /// The stored value is unboxed to ulong, so it must be a boxed ulong.
    /// </summary>
    public ulong CollectionID
    {
      get
      {
        return (ulong)this[MDSNewsAttributes.COLLECTION_ID][0];
      }
      set
      {
        this[MDSNewsAttributes.COLLECTION_ID] = new object[] { value };
      }
    }

    public ulong Count
    {
      get
      {
        return (ulong)this[MDSNewsAttributes.COUNT][0];
      }
      set
      {
        this[MDSNewsAttributes.COUNT] = new object[] { value };
      }
    }

    /// <summary>
    /// Checks the key directly, since the indexer returns an empty array rather than reporting
    /// absence.
    /// </summary>
    public bool HasBeginTime
    {
      get
      {
        return myMap.Contains(MDSNewsAttributes.BEGIN_TIME);
      }
    }

    /// <summary>
    /// Reading this without a begin time throws, so check HasBeginTime first. The setter wraps the
    /// value in a NewsDateTimeWrap.
    /// </summary>
    public DateTime BeginTime
    {
      get
      {
        NewsDateTimeWrap date = (NewsDateTimeWrap)this[MDSNewsAttributes.BEGIN_TIME][0];
        return date.DateTime;
      }
      set
      {
        NewsDateTimeWrap date = new NewsDateTimeWrap();
        date.DateTime = value;
        this[MDSNewsAttributes.BEGIN_TIME] = new object[] { date };
      }
    }

    /// <summary>
    /// After removal HasBeginTime is false and the attribute drops out of every string form.
    /// </summary>
    public void ClearBeginTime()
    {
      if (myMap.Contains(MDSNewsAttributes.BEGIN_TIME))
      {
        myMap.Remove(MDSNewsAttributes.BEGIN_TIME);
      }
    }

    public bool HasEndTime
    {
      get
      {
        return myMap.Contains(MDSNewsAttributes.END_TIME);
      }
    }

    public DateTime EndTime
    {
      get
      {
        NewsDateTimeWrap date = (NewsDateTimeWrap)this[MDSNewsAttributes.END_TIME][0];
        return date.DateTime;
      }
      set
      {
        NewsDateTimeWrap date = new NewsDateTimeWrap();
        date.DateTime = value;
        this[MDSNewsAttributes.END_TIME] = new object[] { date };
      }
    }

    /// <summary>
    /// After removal HasEndTime is false and the attribute drops out of every string form.
    /// </summary>
    public void ClearEndTime()
    {
      if (myMap.Contains(MDSNewsAttributes.END_TIME))
      {
        myMap.Remove(MDSNewsAttributes.END_TIME);
      }
    }

    /// <summary>
    /// Unlike the time getters, this returns null when no search string is set. Setting null or an
    /// empty string removes the attribute, so an empty search string is never stored.
    /// </summary>
    public string SearchString
    {
      get
      {
        if (myMap.Contains(MDSNewsAttributes.SEARCH_STRING))
        {
          return (string)this[MDSNewsAttributes.SEARCH_STRING][0];
        }
        else
        {
          return null;
        }
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          if (myMap.Contains(MDSNewsAttributes.SEARCH_STRING))
          {
            myMap.Remove(MDSNewsAttributes.SEARCH_STRING);
          }
        }
        else
        {
          this[MDSNewsAttributes.SEARCH_STRING] = new object[] { value };
        }
      }
    }

    #region Equality Support

    /// <summary>
    /// Key counts are compared with the collection id included, but that id's value is then
    /// skipped, so two filters that differ only in their ids are equal. Values are matched without
    /// regard to order, so [A,B] equals [B,A].
    /// </summary>
    public override bool Equals(object other)
    {
      MDSNewsFilter otherFilter = other as MDSNewsFilter;
      if (otherFilter == null || otherFilter.myMap.Keys.Count != myMap.Keys.Count)
      {
        return false;
      }
      foreach (StandardNewsAttribute key in otherFilter.myMap.Keys)
      {
        if (key.Equals(MDSNewsAttributes.COLLECTION_ID))
        {
          continue;
        }
        // A key present in the other filter but missing here makes the filters unequal.
        object[] values = myMap[key] as object[];
        if (values == null)
        {
          return false;
        }
        object[] otherValues = otherFilter.myMap[key] as object[];
        if (otherValues == null || values.Length != otherValues.Length)
        {
          return false;
        }
        foreach (object value in values)
        {
          bool found = false;
          foreach (object otherValue in otherValues)
          {
            if (otherValue.Equals(value))
            {
              found = true;
              break;
            }
          }
          if (!found)
          {
            return false;
          }
        }
      }
      return true;
    }

    public override int GetHashCode()
    {
      // Built from the keys only, since Equals ignores the collection id and value order.
      int hash = 0;
      // XOR gives the same result for any key order, matching the unordered Hashtable.
      foreach (object key in myMap.Keys)
      {
        if (!key.Equals(MDSNewsAttributes.COLLECTION_ID))
        {
          hash ^= key.GetHashCode();
        }
      }
      return hash;
    }

    /// <summary>
    /// The object casts stop this operator from calling itself. Two nulls are equal, and a null
    /// left side is otherwise unequal.
    /// </summary>
    public static bool operator ==(MDSNewsFilter a, MDSNewsFilter b)
    {
      return (object)a == (object)b || ((object)a != (object)null && a.Equals(b));
    }

    public static bool operator !=(MDSNewsFilter a, MDSNewsFilter b)
    {
      return !(a == b);
    }

    #endregion Equality Support

    /// <summary>
    /// Produces "[name=v1,v2;name=v]" using short names, in the Hashtable's enumeration order,
    /// which is unspecified. Every constructor stores a collection id, so the result is never "[]",
    /// which ParseString would reject.
    /// </summary>
    public override String ToString()
    {
      int index = 0;
      IDictionaryEnumerator enumerator = myMap.GetEnumerator();
      String[] attributes = new String[myMap.Count];
      while (enumerator.MoveNext())
      {
        StandardNewsAttribute attribute = (enumerator.Key as StandardNewsAttribute);
        object[] values = (enumerator.Value as object[]);
        String[] strValues = new String[values.Length];
        for (int i = 0; i < strValues.Length; i++)
        {
          strValues[i] = values[i].ToString();
        }
        attributes[index++] = attribute.ShortName + "=" + String.Join(",", strValues);
      }
      return "[" + String.Join(";", attributes) + "]";
    }

    /// <summary>
    /// Returns human readable string
    /// </summary>
    /// <returns>Readable string</returns>
    public String ToReadableString()
    {
      // Uses full names, "; " separators and no brackets, and leaves out the collection id, so
      // this output is not meant for ParseString.
      int index = 0;
      IDictionaryEnumerator enumerator = myMap.GetEnumerator();
      String[] attributes = new String[myMap.Count];
      while (enumerator.MoveNext())
      {
        StandardNewsAttribute attribute = (enumerator.Key as StandardNewsAttribute);
        if (attribute == MDSNewsAttributes.COLLECTION_ID)
        {
          continue;
        }
        object[] values = (enumerator.Value as object[]);
        String[] strValues = new String[values.Length];
        if (attribute == MDSNewsAttributes.BEGIN_TIME || attribute == MDSNewsAttributes.END_TIME)
        {
          for (int i = 0; i < strValues.Length; i++)
          {
            // Prints month/day/two-digit year with a 24-hour clock, where the / takes the current
            // culture's date separator.
            strValues[i] = ((NewsDateTime)values[i]).DateTime.ToString("MM/dd/yy H:mm:ss");
          }
        }
        else
        {
          for (int i = 0; i < strValues.Length; i++)
          {
            strValues[i] = values[i].ToString();
          }
        }
        attributes[index++] = attribute.Name + "=" + String.Join(",", strValues);
      }
      return String.Join("; ", attributes);
    }

    /// <summary>
    /// Format the filter specially for the server protocol. It handles search strings where
    /// we don't want the quote mark substituted like we do in ToString().
    /// </summary>
    public String ToServerString()
    {
      // Same layout as ToString, except that a search value that is a NewsSearchString is written
      // with its own ToServerString; any other value falls back to ToString.
      int index = 0;
      IDictionaryEnumerator enumerator = myMap.GetEnumerator();
      String[] attributes = new String[myMap.Count];
      while (enumerator.MoveNext())
      {
        StandardNewsAttribute attribute = (enumerator.Key as StandardNewsAttribute);
        object[] values = (enumerator.Value as object[]);
        String[] strValues = new String[values.Length];
        for (int i = 0; i < strValues.Length; i++)
        {
          if (attribute == StandardNewsAttributes.SEARCH_STRING)
          {
            NewsSearchString search = values[i] as NewsSearchString;
            strValues[i] = search != null ? search.ToServerString() : values[i].ToString();
          }
          else
          {
            strValues[i] = values[i].ToString();
          }
        }
        attributes[index++] = attribute.ShortName + "=" + String.Join(",", strValues);
      }
      return "[" + String.Join(";", attributes) + "]";
    }

    /// <summary>
    /// Reverses ToString. It strips the brackets, splits entries on ';', looks up each name, and
    /// stores the converted values, throwing ParsingException on any malformed piece.
    /// </summary>
    private void ParseString(String str)
    {
      if (!str.StartsWith("[") || !str.EndsWith("]"))
      {
        throw new ParsingException("Wrong filter syntax: " + str);
      }
      str = str.Substring(1, str.Length - 2);
      String[] attributes = str.Split(new Char[] { ';' });
      foreach (String attribute in attributes)
      {
        int pos = attribute.IndexOf('=');
        // -1 means the entry has no '='; 0 means the name before it is empty.
        if (pos <= 0)
        {
          throw new ParsingException("Wrong filter syntax: " + str);
        }
        String name = attribute.Substring(0, pos);
        NewsAttribute attr = MDSNewsAttributes.InputToAttribute(name);
        if (attr == null)
        {
          throw new ParsingException("Attribute " + name + " not found");
        }
        ArrayList valuesList = new ArrayList();
        if (attr.MultipleValue)
        {
          // Only multi-valued attributes are split on ','; for example "X=1,2" gives two values
          // when X is multi-valued.
          String[] values = attribute.Substring(pos + 1).Split(new Char[] { ',' });
          foreach (String value in values)
          {
            object convertedValue = MDSNewsAttributes.StringToValue(attr, value);
            if (convertedValue == null)
            {
              throw new ParsingException("Cannot convert value " + value + " for attribute " + attr.Name);
            }
            valuesList.Add(convertedValue);
          }
        }
        else
        {
          // A single-valued attribute passes its whole remainder, commas included, to the
          // converter as one string.
          valuesList.Add(MDSNewsAttributes.StringToValue(attr, attribute.Substring(pos + 1)));
        }
        // If a name appears twice, the later entry replaces the earlier one, and the indexer still
        // enforces the one-value rule.
        this[attr] = valuesList.ToArray();
      }
    }
  }
}
