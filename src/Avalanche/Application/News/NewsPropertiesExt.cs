/*
 * Holds the display settings for a news table and a news story window, and saves and restores them
 * through .NET custom serialization. NewsPropertiesExt wraps a NewsTableProperties2, a
 * NewsStoryWindowProperties and a link Guid, and writes them under fixed keys. On reading, a
 * stored table object may be either NewsTableProperties2 or the legacy NewsTableProperties; the
 * legacy form is converted field by field, with its flash-news settings becoming hot-news
 * settings. Fonts are stored through SerializableFont, which writes only name, size and style and
 * rebuilds the Font when read back.
 */
using System;
using System.Text;
using System.Drawing;
using System.Runtime.Serialization;

namespace Avalanche.Application.News
{
  [Serializable]
  public class NewsPropertiesExt : ISerializable
  {
    private NewsTableProperties2 myNewsTableProperties;
    private NewsStoryWindowProperties myNewsStoryWindowProperties;
    /// <summary>
    /// Defaults to Guid.Empty, and the conversion constructor leaves it that way because the older
    /// settings object supplies no link value.
    /// </summary>
    private Guid myLinkGuid = Guid.Empty;
    public NewsPropertiesExt()
    {
      myNewsTableProperties = new NewsTableProperties2();
      myNewsStoryWindowProperties = new NewsStoryWindowProperties();
    }

    public NewsPropertiesExt(NewsProperties oldProps)
    {
      myNewsTableProperties = oldProps.TableProperties;
      myNewsStoryWindowProperties = oldProps.NewsStoryWindowProperties;
    }

    #region ISerializable Members

    /// <summary>
    /// Deserialization constructor; the key strings here must match those written in GetObjectData,
    /// or GetValue throws for a missing entry.
    /// </summary>
    public NewsPropertiesExt(SerializationInfo info, StreamingContext context)
    {
      // Read as object because the stored entry may be either table-settings type, so its actual
      // type is tested before use.
      object tmp = info.GetValue("NewsTableProperties", typeof(object));
      if (tmp is NewsTableProperties2)
      {
        myNewsTableProperties = tmp as NewsTableProperties2;
      } else 
      {
        // Any value that is not NewsTableProperties2 is cast to the legacy type and converted,
        // which fills the standalone-news settings with defaults.
        myNewsTableProperties = new NewsTableProperties2(tmp as NewsTableProperties);
      }
      myNewsStoryWindowProperties = (NewsStoryWindowProperties)info.GetValue("NewsStoryWindowProperties", typeof(NewsStoryWindowProperties));
      myLinkGuid = (Guid)info.GetValue("LinkGuid", typeof(Guid));
    }

    /// <summary>
    /// Always writes the table settings as NewsTableProperties2, so a legacy entry read once is
    /// saved back in the new form.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("NewsTableProperties", myNewsTableProperties);
      info.AddValue("NewsStoryWindowProperties", myNewsStoryWindowProperties);
      info.AddValue("LinkGuid", myLinkGuid);
    }
    #endregion
        
    public NewsTableProperties2 TableProperties
    {
      get { return myNewsTableProperties; }
    }
    
    public NewsStoryWindowProperties NewsStoryWindowProperties
    {
      get { return myNewsStoryWindowProperties; }
    }

    public Guid LinkGuid
    {
      get { return myLinkGuid; }
      set { myLinkGuid = value; }
    }

    /// <summary>
    /// Copies the table and story window settings through their own Clone methods; LinkGuid is not
    /// copied, so the result keeps Guid.Empty.
    /// </summary>
    public NewsPropertiesExt Clone()
    {
      NewsPropertiesExt result = new NewsPropertiesExt();
      result.myNewsTableProperties = (NewsTableProperties2)this.myNewsTableProperties.Clone();
      result.myNewsStoryWindowProperties = (NewsStoryWindowProperties)this.myNewsStoryWindowProperties.Clone();
      return result;
    }
  }

  /// <summary>
  /// Column layout, date and time formats, font, colours and highlight flags for the news list.
  /// </summary>
  [Serializable]
  public class NewsTableProperties2 // Using this class instead of NewsTableProperties because of FS8 deserialize bug!
  {
    private NewsListColumn[] myColumns;
    private string myDateFormat;
    private string myTimeFormat;
    private bool myIsLocalTime;
    private SerializableFont myFont;
    private Color myBackground;
    private Color myForeground;
    private Color myHotNewsBackground;
    private Color myHotNewsForeground;
    private Color myStandaloneNewsBackground;
    private Color myStandaloneNewsForeground;
    private bool myHighlightHotNews;
    private bool myHighlightStandaloneNews;

    public NewsTableProperties2()
    { // For default values, please refer to the NewsConfigForm dialog, which is affected by the values set here!
      // Date and time patterns come from the current culture when the object is built, so defaults
      // differ between machines with different regional settings.
      System.Globalization.DateTimeFormatInfo dateFormat1 = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
      myDateFormat = dateFormat1.ShortDatePattern;
      myTimeFormat = dateFormat1.ShortTimePattern;
      myIsLocalTime = true;
      myFont = new SerializableFont(new Font("Tahoma", 9));
      myBackground = Color.White;
      myForeground = Color.Black;
      myHotNewsBackground = Color.DarkRed;
      myHotNewsForeground = Color.White;
      myHighlightHotNews = true;
      myStandaloneNewsBackground = Color.Brown;
      myStandaloneNewsForeground = Color.White;
      myHighlightStandaloneNews = true;

      // The default widths 20, 80, 60 and 1000 match the Empty, Time, Service and Headline values
      // in NewsListColumn.ColumnWidth.
      myColumns = new NewsListColumn[4];
      myColumns[0] = new NewsListColumn("", 20);
      myColumns[1] = new NewsListColumn("Time", 80);
      myColumns[2] = new NewsListColumn("Service", 60);
      myColumns[3] = new NewsListColumn("Headline", 1000);
    }

    /// <summary>
    /// Converts legacy settings: columns are rebuilt as new objects, the font wrapper is shared,
    /// and the three standalone-news fields, which the legacy type lacks, get the same values as
    /// the default constructor.
    /// </summary>
    public NewsTableProperties2(NewsTableProperties oprops)
    {
      myColumns = new NewsListColumn[oprops.Columns.Length] ;
      for (int i=0;i<oprops.Columns.Length;i++)
      {
        myColumns[i] = new NewsListColumn(oprops.Columns[i].Text, oprops.Columns[i].Width);
      }
      myDateFormat = oprops.DateFormat;
      myTimeFormat = oprops.TimeFormat;
      myIsLocalTime = oprops.IsLocalTime;
      myFont = oprops.myFont;
      myBackground = oprops.Background;
      myForeground = oprops.Foreground;
      // The legacy flash-news colours and flag map onto the hot-news fields.
      myHotNewsBackground = oprops.FlashNewsBackground;
      myHotNewsForeground = oprops.FlashNewsForeground;
      myHighlightHotNews = oprops.HighlightFlashNews;
      myStandaloneNewsBackground = Color.Brown;
      myStandaloneNewsForeground = Color.White;
      myHighlightStandaloneNews = true;
    }

    public NewsListColumn[] Columns
    {
      get { return myColumns; }
      set { myColumns = value; }
    }

    public string DateFormat
    {
      get { return myDateFormat; }
      set { myDateFormat = value; }
    }

    public string TimeFormat
    {
      get { return myTimeFormat; }
      set { myTimeFormat = value; }
    }

    public bool IsLocalTime
    {
      get { return myIsLocalTime; }
      set { myIsLocalTime = value; }
    }

    public Font Font
    {
      get { return myFont.Font; }
      // Wraps the given Font in a new SerializableFont rather than changing the existing wrapper,
      // so objects sharing the old wrapper keep their font.
      set { myFont = new SerializableFont(value); }
    }

    public Color Background
    {
      get { return myBackground; }
      set { myBackground = value; }
    }

    public Color Foreground
    {
      get { return myForeground; }
      set { myForeground = value; }
    }
    
    public Color HotNewsBackground
    {
      get { return myHotNewsBackground; }
      set { myHotNewsBackground = value; }
    }

    public Color HotNewsForeground
    {
      get { return myHotNewsForeground; }
      set { myHotNewsForeground = value; }
    }

    public bool HighlightHotNews
    {
      get { return myHighlightHotNews; }
      set { myHighlightHotNews = value; }
    }

    public Color StandaloneNewsBackground
    {
      get { return myStandaloneNewsBackground; }
      set { myStandaloneNewsBackground = value; }
    }

    public Color StandaloneNewsForeground
    {
      get { return myStandaloneNewsForeground; }
      set { myStandaloneNewsForeground = value; }
    }

    public bool HighlightStandaloneNews
    {
      get { return myHighlightStandaloneNews; }
      set { myHighlightStandaloneNews = value; }
    }

    /// <summary>
    /// Returns the first column whose Text equals the argument by exact, case-sensitive comparison,
    /// or null when none matches; with duplicate titles only the first is found.
    /// </summary>
    public NewsListColumn getNewsListColumnFor(string text)
    {
      foreach (NewsListColumn column in myColumns)
      {
        if (column.Text == text)
        {
          return column;
        }
      }
      return null;
    }

    /// <summary>
    /// Maps a known column title to its width from ColumnWidth, for example "Symbols" gives 100 and
    /// "Story ID" gives 60; any other title, including a differently cased one, gives -1.
    /// </summary>
    public int getDefaultColumnWidthFor(string text)
    {
      switch (text)
      {
        case "":
          return (int)NewsListColumn.ColumnWidth.EmptyColumnWidth;
        case "Date":
          return (int)NewsListColumn.ColumnWidth.DateColumnWidth;
        case "Time":
          return (int)NewsListColumn.ColumnWidth.TimeColumnWidth;
        case "Service":
          return (int)NewsListColumn.ColumnWidth.ServiceColumnWidth;
        case "Story ID":
          return (int)NewsListColumn.ColumnWidth.StoryIDColumnWidth;
        case "Headline":
          return (int)NewsListColumn.ColumnWidth.HeadlineColumnWidth;
        case "Symbols":
          return (int)NewsListColumn.ColumnWidth.SymbolsColumnWidth;
        default:
          return -1;
      }
    }

    /// <summary>
    /// Starts from a default instance and overwrites every field, so the default column array and
    /// culture formats are replaced. Columns are copied into new NewsListColumn objects, so width
    /// changes on the clone do not reach the original. The font wrapper is shared, but the Font
    /// setter swaps in a new wrapper, so setting a font on the clone leaves the original unchanged.
    /// </summary>
    public object Clone()
    {
      NewsTableProperties2 result = new NewsTableProperties2();
      result.myColumns = new NewsListColumn[this.myColumns.Length];
      for (int i = 0; i < this.myColumns.Length; i++)
      {
        result.myColumns[i] = new NewsListColumn(this.myColumns[i].Text, this.myColumns[i].Width);
      }
      result.myDateFormat = this.myDateFormat;
      result.myTimeFormat = this.myTimeFormat;
      result.myIsLocalTime = this.myIsLocalTime;
      result.myFont = this.myFont;
      result.myBackground = this.myBackground;
      result.myForeground = this.myForeground;
      result.myHotNewsBackground = this.myHotNewsBackground;
      result.myHotNewsForeground = this.myHotNewsForeground;
      result.myHighlightHotNews = this.myHighlightHotNews;
      result.myStandaloneNewsBackground = this.myStandaloneNewsBackground;
      result.myStandaloneNewsForeground = this.myStandaloneNewsForeground;
      result.myHighlightStandaloneNews = this.myHighlightStandaloneNews;
      return result;
    }
  }

  // Legacy class
  [Serializable]
  public class NewsTableProperties
  {
    private NewsListColumn[] myColumns;
    private string myDateFormat;
    private string myTimeFormat;
    private bool myIsLocalTime;
    internal SerializableFont myFont;
    private Color myBackground;
    private Color myForeground;
    private Color myFlashNewsBackground;
    private Color myFlashNewsForeground;
    private bool myHighlightFlashNews;

    /// <summary>
    /// The private constructor stops other classes from creating this type with new; in this file
    /// it is only read from, during conversion to NewsTableProperties2.
    /// </summary>
    private NewsTableProperties()
    {
    }

    public NewsListColumn[] Columns
    {
      get { return myColumns; }
      set { myColumns = value; }
    }

    public string DateFormat
    {
      get { return myDateFormat; }
      set { myDateFormat = value; }
    }

    public string TimeFormat
    {
      get { return myTimeFormat; }
      set { myTimeFormat = value; }
    }

    public bool IsLocalTime
    {
      get { return myIsLocalTime; }
      set { myIsLocalTime = value; }
    }

    public Font Font
    {
      get { return myFont.Font; }
      set { myFont = new SerializableFont(value); }
    }

    public Color Background
    {
      get { return myBackground; }
      set { myBackground = value; }
    }

    public Color Foreground
    {
      get { return myForeground; }
      set { myForeground = value; }
    }
    
    public Color FlashNewsBackground
    {
      get { return myFlashNewsBackground; }
      set { myFlashNewsBackground = value; }
    }

    public Color FlashNewsForeground
    {
      get { return myFlashNewsForeground; }
      set { myFlashNewsForeground = value; }
    }

    public bool HighlightFlashNews
    {
      get { return myHighlightFlashNews; }
      set { myHighlightFlashNews = value; }
    }

    /// <summary>
    /// Same first-match-or-null lookup as NewsTableProperties2.getNewsListColumnFor.
    /// </summary>
    public NewsListColumn getNewsListColumnFor(string text)
    {
      foreach (NewsListColumn column in myColumns)
      {
        if (column.Text == text)
        {
          return column;
        }
      }
      return null;
    }
  }

  [Serializable]
  public class NewsListColumn
  {
    private string myText;
    private int myWidth;

    /// <summary>
    /// Stores the title and width as given, with no range check on the width.
    /// </summary>
    public NewsListColumn(string text, int width)
    {
      myText = text;
      myWidth = width;
    }

    public string Text
    {
      get { return myText; }
      set { myText = value; }
    }

    public int Width
    {
      get { return myWidth; }
      set { myWidth = value; }
    }

    /// <summary>
    /// Default pixel widths per column title, read through getDefaultColumnWidthFor; Date and Time
    /// share 80, and Service and Story ID share 60.
    /// </summary>
    public enum ColumnWidth
    {
      EmptyColumnWidth = 20,
      DateColumnWidth = 80,
      TimeColumnWidth = 80,
      ServiceColumnWidth = 60,
      StoryIDColumnWidth = 60,
      HeadlineColumnWidth = 1000,
      SymbolsColumnWidth = 100
    }
  }

  [Serializable]
  public class NewsStoryWindowProperties
  {
    private Color myStoryBackground;
    private Color myStoryForeground;
    private SerializableFont myStoryFont;
    private Color myHeadlineBackground;
    private Color myHeadlineForeground;
    private SerializableFont myHeadlineFont;
    private bool myReuseNewsStoryWindow;
    /// <summary>
    /// Defaults are a white background with black text for both the story body and the headline,
    /// with separate fonts for each, and story window reuse switched off.
    /// </summary>
    public NewsStoryWindowProperties()
    {
      myStoryBackground = Color.White;
      myStoryForeground = Color.Black;
      myStoryFont = new SerializableFont(new Font("Lucida Console", 10));
      myHeadlineBackground = Color.White;
      myHeadlineForeground = Color.Black;
      myHeadlineFont = new SerializableFont(new Font("Verdana", 14));
      myReuseNewsStoryWindow = false;
    }
    public Color StoryBackground
    {
      get { return myStoryBackground; }
      set { myStoryBackground = value; }
    }
    public Color StoryForeground
    {
      get { return myStoryForeground; }
      set { myStoryForeground = value; }
    }
    public Font StoryFont
    {
      get { return myStoryFont.Font; }
      // As with the table font, the setter replaces the wrapper, which lets Clone share wrappers
      // between copies.
      set { myStoryFont = new SerializableFont(value); }
    }
    public Color HeadlineBackground
    {
      get { return myHeadlineBackground; }
      set { myHeadlineBackground = value; }
    }
    public Color HeadlineForeground
    {
      get { return myHeadlineForeground; }
      set { myHeadlineForeground = value; }
    }
    public Font HeadlineFont
    {
      get { return myHeadlineFont.Font; }
      set { myHeadlineFont = new SerializableFont(value); }
    }
    public bool ReuseNewsStoryWindow
    {
      get { return myReuseNewsStoryWindow;}
      set { myReuseNewsStoryWindow = value; }
    }
    /// <summary>
    /// Builds a default instance and copies every field over it; the two font wrappers are shared
    /// with the original, not duplicated.
    /// </summary>
    public object Clone()
    {
      NewsStoryWindowProperties result = new NewsStoryWindowProperties();
      result.myStoryBackground = this.myStoryBackground;
      result.myStoryForeground = this.myStoryForeground;
      result.myStoryFont = this.myStoryFont;
      result.myHeadlineBackground = this.myHeadlineBackground;
      result.myHeadlineForeground = this.myHeadlineForeground;
      result.myHeadlineFont = this.myHeadlineFont;
      result.myReuseNewsStoryWindow = this.myReuseNewsStoryWindow;
      return result;
    }
  }

  /// <summary>
  /// Makes a Font storable by writing only its name, size and style, and building a new Font from
  /// them when read back.
  /// </summary>
  [Serializable]
  public class SerializableFont : ISerializable
  {
    [NonSerialized] string myName;
    [NonSerialized] float mySize;
    [NonSerialized] FontStyleBox myStyleBox;
    [NonSerialized] Font myFont;

    #region ISerializable Members

    /// <summary>
    /// Rebuilds the Font from the three stored values; name, size and style are kept in fields only
    /// on this path, while the Font-taking constructor sets just myFont.
    /// </summary>
    public SerializableFont(SerializationInfo info, StreamingContext context)
    {
      myName = info.GetString("name");
      mySize = info.GetSingle("size");
      myStyleBox = (FontStyleBox)info.GetValue("style", typeof(FontStyleBox));

      myFont = new Font(myName, mySize, myStyleBox.FontStyle);
    }

    /// <summary>
    /// Reads name, size and style from the current Font, so the wrapper must hold a Font when it is
    /// saved.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("name", myFont.Name);
      info.AddValue("size", myFont.Size);
      // The style enum is written inside a FontStyleBox, and the reading constructor expects that
      // same boxed type under the "style" key.
      info.AddValue("style", new FontStyleBox(myFont.Style));
    }
    #endregion

    /// <summary>
    /// Keeps the given Font as is; no copy is made.
    /// </summary>
    public SerializableFont(Font font)
    {
      myFont = font;
    }

    public Font Font
    {
      get { return myFont; }
    }

    //This class is here to circumvent a Serialization problem
    [Serializable]
    class FontStyleBox
    {
      System.Drawing.FontStyle myStyle;

      /// <summary>
      /// Holds one FontStyle value so it is stored as a serializable object rather than a bare
      /// enum.
      /// </summary>
      public FontStyleBox(FontStyle style)
      {
        myStyle = style;
      }

      public FontStyle FontStyle
      {
        get { return myStyle; }
      }
    }
  }
}
