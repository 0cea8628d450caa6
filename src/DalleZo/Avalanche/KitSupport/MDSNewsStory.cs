using System;
using System.Collections;
using System.Text;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Avalanche.News;
using DalleZo.Utility;
using System.Runtime.Serialization;
using Color = System.Drawing.Color;

namespace DalleZo.Avalanche.KitSupport
{
  /// <summary>
  /// Generic implementation of NewsStory.
  /// </summary>
  [Serializable()]
  public class MDSNewsStory : RefCountedStatusSource, NewsStory, System.Runtime.Serialization.ISerializable
  {
    /// <summary>
    /// Shared by all stories. Entries stay reachable until they are pushed out or disposed.
    /// </summary>
    [NonSerializedAttribute]
    static readonly uint MAX_CACHED_STORIES = 200;
    /// <summary>
    /// Contains and Remove use Equals, so stories with the same news id count as one entry.
    /// </summary>
    [NonSerializedAttribute]
    static ArrayList myCachedStories = new ArrayList();

    /// <summary>
    /// News facet owning this story.
    /// </summary>
    [NonSerializedAttribute]
    private NewsFacet myNewsFacet = null;

    /// <summary>
    /// Story body (null, null if not downloaded)
    /// </summary>
    [NonSerializedAttribute]
    private bool myIsBodyComplete = false;
    [NonSerializedAttribute]
    private MDSNewsBody myBody = null;

    /// <summary>
    /// Maps NewsField to NewsField value.
    /// </summary>
    [NonSerializedAttribute]
    private Hashtable myMap = new Hashtable();

    /// <summary>
    /// Initializes the story for the news kit that owns it
    /// </summary>
    /// <param name="kit"></param>
    public MDSNewsStory(Kit kit)
    {
      // The kit must be a NewsFacet, or the cast throws.
      myNewsFacet = (NewsFacet)kit;

    }


    public string KitPrefix
    {
      get { return "FS"; }
    }






    #region Serialization Support

    /// <summary>
    /// Context.Context must be an IDictionary holding the owning kit under typeof(Kit). Only the
    /// fields are restored; the body starts empty and incomplete.
    /// </summary>
    public MDSNewsStory(SerializationInfo info, StreamingContext context)
      : base(0)
    {
      IDictionary dictionary = (IDictionary)context.Context;
      myNewsFacet = (NewsFacet)(dictionary[typeof(Kit)]);
      ParseString(info.GetString("storyString"));
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Only the fields travel. The body, completeness, owner and subscribers are not serialized.
      string storyString = this.ToString();
      if (storyString == "[&]")
      {
        storyString = this.ToString();
      }
      info.AddValue("storyString", storyString);
    }

    #endregion Serialization Support

    #region Accessors

    /// <summary>
    /// Indexer by field
    /// </summary>
    public object this[NewsField field]
    {
      get
      {
        Param.Check(field != null);
        // The source always reads as the kit prefix, whatever the map holds.
        if (field == StandardNewsFields.SOURCE)
          return "FS";
        // Absent fields read as null.
        return myMap[field];
      }
      set
      {
        Param.Check(field != null);
        Param.Check(value != null);
        // The value's type must match exactly; subclasses are rejected.
        Param.Check(value.GetType() == field.ValueType);
        Param.PartOf(MDSNewsFields.allFields, field);
        myMap[field] = value;
      }
    }

    /// <summary>
    /// The news id of this story
    /// </summary>
    public NewsStoryID ID
    {
      get
      {
        // A new ID object is built on every read.
        object id = myMap[MDSNewsFields.NEWS_ID];
        if (id == null)
        {
          return null;
        }
        return new UniqueNewsStoryID((ulong)id);
      }
    }

    public NewsBody Body
    {
      get
      {
        return myBody;
      }
    }

    public bool IsBodyComplete
    {
      get
      {
        return myIsBodyComplete;
      }
    }

    /// <summary>
    /// News story updated notification. You need to attach your delegate to this event
    /// to receive news updates after sending a catchup command.
    /// </summary>
    public event NewsStoryUpdatedDelegate newsStoryUpdatedEvent;

    #endregion Accessors

    #region Equality Support

    /// <summary>
    /// Identity is the news id only, and any two stories without an id are equal. Set the id before
    /// a story enters the cache or a hashed collection, because Equals and the hash change with it.
    /// </summary>
    public override bool Equals(object obj)
    {
      MDSNewsStory story = obj as MDSNewsStory;
      if (story == null)
      {
        return false;
      }
      if (story.ID == null)
      {
        return this.ID == null;
      }
      return story.ID.Equals(ID);
    }

    public override int GetHashCode()
    {
      if (ID != null)
      {
        return ID.GetHashCode();
      }
      return 0;
    }

    public static bool operator ==(MDSNewsStory a, MDSNewsStory b)
    {
      return ((object)a == (object)b || ((object)a != (object)null && a.Equals(b)));
    }

    public static bool operator !=(MDSNewsStory a, MDSNewsStory b)
    {
      return !(a == b);
    }

    #endregion Equality Support

    /// <summary>
    /// Applies an update to this story
    /// </summary>
    public virtual void ApplyUpdate(MDSNewsBodyUpdate update)
    {
      Param.Check(update != null);
      Param.Check(update.Text != null);
      Param.Check(update.ID.Equals(this.ID));
      // The first update always creates the body, even an incremental one. A full update replaces
      // it.
      if (myBody == null || !update.IsIncremental)
      {
        myBody = new MDSNewsBody(update.Text);
      }
      else
      {
        myBody.AppendText(update.Text);
      }
      // Completeness is never reset, even when a later full update replaces the body.
      if (update.IsFinal)
      {
        myIsBodyComplete = true;
      }
      // Eviction is by first arrival, not by recent use: once 200 entries are exceeded, the oldest
      // is dropped.
      if (!myCachedStories.Contains(this))
      {
        myCachedStories.Add(this);
        if (myCachedStories.Count > MAX_CACHED_STORIES)
        {
          MDSNewsStory story = (MDSNewsStory)myCachedStories[0];
          myCachedStories.RemoveAt(0);
        }
      }
      // Runs after the body and the cache are updated, so handlers see the new text. They run on
      // the caller's thread.
      NotifySubscribers(update);
    }

    /// <summary>
    /// Checks if this story and the specified story are the same
    /// </summary>
    /// <param name="other">The other story</param>
    /// <returns>true if this story and the specified story are the same</returns>
    public bool SameServiceAndNumber(NewsStory other)
    {
      // Two stories that both lack these fields count as the same.
      return object.Equals(this[MDSNewsFields.SERVICE], other[MDSNewsFields.SERVICE]) && object.Equals(this[MDSNewsFields.STORY_NUM], other[MDSNewsFields.STORY_NUM]);
    }

    /// <summary>
    /// Returns a string representation of this story fields. NewsBody is not included
    /// </summary>
    /// <returns>String representation of this story</returns>
    public override string ToString()
    {
      // Writes "[&short=v&...&headline]", with the headline last so the parser can take the rest
      // of the string as the headline; only the headline may contain '&'. A story without a
      // headline cannot be parsed back.
      int index = 0;
      IDictionaryEnumerator enumerator = myMap.GetEnumerator();
      string[] fields = new String[myMap.Count];
      while (enumerator.MoveNext())
      {
        StandardNewsField field = (enumerator.Key as StandardNewsField);
        string strValue = enumerator.Value.ToString();
        if (enumerator.Value is IFormattable)
        {
          IFormattable val = (IFormattable)enumerator.Value;
          // Invariant culture keeps numbers and dates readable by the parser whatever the current
          // culture is.
          strValue = val.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
        }
        if (field != StandardNewsFields.HEADLINE)
        {
          fields[index++] = field.ShortName + "=" + strValue;
        }
        else
        {
          fields[myMap.Count - 1] = field.ShortName + "=" + strValue;
        }
      }
      return "[&" + String.Join("&", fields) + "]";
    }

    private void NotifySubscribers(MDSNewsBodyUpdate update)
    {
      if (newsStoryUpdatedEvent != null)
      {
        newsStoryUpdatedEvent(this, update);
      }
    }

    /// <summary>
    /// Called when the reference count reaches 0.
    /// </summary>
    protected override void dispose()
    {
      // Leaves the story without fields, so Equals then treats it like any story without an id.
      if (myCachedStories.Contains(this))
      {
        myCachedStories.Remove(this);
      }
      myBody = null;
      myMap.Clear();
    }

    /// <summary>
    /// News story ref counting support.
    /// </summary>
    public override void IncrementRefCount()
    {
      base.IncrementRefCount();
    }

    /// <summary>
    /// News story ref counting support.
    /// </summary>
    public override void DecrementRefCount()
    {
      base.DecrementRefCount();
    }

    private void ParseString(String str)
    {
      // parse big string
      if (!str.StartsWith("[&") || !str.EndsWith("]"))
      {
        throw new ParsingException("Wrong news story syntax: " + str);
      }
      // The body is dropped; only the fields are rebuilt.
      myBody = null;
      // Keeps the leading '&', so prev points at it and each name starts at prev + 1.
      str = str.Substring(1, str.Length - 2);
      int prev = 0;
      int pos = 0;
      bool bHeadline = false;
      while (!bHeadline)
      {
        pos = str.IndexOf('=', prev);
        if (pos < 0)
        {
          throw new ParsingException("Wrong news story syntax: " + str);
        }
        String name = str.Substring(prev + 1, pos - prev - 1);
        String value = null;
        if (name == StandardNewsFields.HEADLINE.ShortName)
        {
          bHeadline = true;
          value = str.Substring(pos + 1);
        }
        else
        {
          // Without another '&', no headline was reached and the text is rejected.
          prev = str.IndexOf('&', pos + 1);
          if (prev < 0)
          {
            throw new ParsingException("Wrong news story syntax: " + str);
          }
          value = str.Substring(pos + 1, prev - pos - 1);
        }
        NewsField field = MDSNewsFields.InputToField(name);
        if (field == null)
        {
          throw new ParsingException("News field " + name + " not found");
        }
        // Conversion errors and the indexer's type and field checks are rethrown as
        // ParsingException, keeping the cause.
        try
        {
          object fieldValue = MDSNewsFields.StringToValue(field, value);
          this[field] = fieldValue;
        }
        catch (Exception e)
        {
          throw new ParsingException("Cannot convert value " + value + " for news field " + field.Name, e);
        }
      }
    }
  }

}
