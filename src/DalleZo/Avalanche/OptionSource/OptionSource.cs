/*
 * Holds grid display settings as a serializable value that can be applied to a GridControl, and
 * defines tab pages that each host one docked OSControl. GridProperties keeps colors, row
 * alternation, grid-line flags and width, plus a font it creates and disposes itself. SetToGrid
 * pushes all of these onto the grid between a suspend and a resume call. OSTabPage builds its
 * control fresh, from a stream, or from import info. It keeps the tab title and the control title
 * in step in both directions, using a shared flag so the two update paths don't bounce off each
 * other.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using UtilityLibrary;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using Crownwood.Magic.Controls;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Windows.UsefulFunctions;
using DalleZo.Avalanche.Grid;

namespace DalleZo.Avalanche.OptionSource
{
  [Serializable]
  public struct GridProperties : ISerializable, IDisposable
  {
    public Color ForegroundColor;
    public Color BackgroundColor;
    public Color AltBackgroundColor;
    public int AlternateEveryRow;
    public Color GridColor;
    public bool ShowHGridLines;
    public bool ShowVGridLines;
    public int GridLinesWidth;
    /// <summary>
    /// The font is not written by the formatter directly: GetObjectData stores its name, size and
    /// style, and the serialization constructor builds a new Font from them.
    /// </summary>
    [NonSerialized]
    private Font myTextFont;


    /// <summary>
    /// Defaults are black text on white, silver alternate rows and lines, both line sets shown 1
    /// pixel wide, and an alternation count of 0.
    /// </summary>
    public static GridProperties CreateDefault()
    {
      GridProperties gp = new GridProperties();
      gp.BackgroundColor = Color.White;
      gp.ForegroundColor = Color.Black;
      gp.AltBackgroundColor = Color.Silver;
      gp.AlternateEveryRow = 0;
      gp.GridColor = Color.Silver;
      gp.ShowHGridLines = true;
      gp.ShowVGridLines = true;
      gp.GridLinesWidth = 1;
      // The assignment goes through the TextFont setter, so the stored font is a fresh copy of
      // this temporary one.
      gp.TextFont = new Font("Tahoma",8.25F);
      return gp;
    }

    /// <summary>
    /// Plain struct assignment would share the same Font reference; Clone instead routes the font
    /// through the setter so the copy owns its own Font, and disposing one leaves the other's font
    /// usable.
    /// </summary>
    public GridProperties Clone()
    {
      GridProperties cloned = new GridProperties();
      cloned.BackgroundColor = BackgroundColor;
      cloned.ForegroundColor = ForegroundColor;
      cloned.AltBackgroundColor = AltBackgroundColor;
      cloned.AlternateEveryRow = AlternateEveryRow;
      cloned.GridColor = GridColor;
      cloned.ShowHGridLines = ShowHGridLines;
      cloned.ShowVGridLines = ShowVGridLines;
      cloned.GridLinesWidth = GridLinesWidth;
      cloned.TextFont = myTextFont;
      return cloned;
    }

    /// <summary>
    /// Changes are made while the grid structure is suspended, and the finally block makes sure
    /// ResumeGridStructure runs even if a setter throws.
    /// </summary>
    public void SetToGrid(GridControl gc)
    {
      gc.SuspendGridStructure();
      try
      {
        gc.DefaultCellKit.ForeColor = ForegroundColor;
        gc.DefaultCellKit.BackColor = BackgroundColor;
        gc.AltCellKit.BackColor = AltBackgroundColor;
        gc.AltCellKit.ForeColor = ForegroundColor;
        gc.AltCount = AlternateEveryRow;
        gc.HGridLinesColor = GridColor;
        gc.VGridLinesColor = GridColor;
        // Hidden lines get width 0, while shown lines are at least 1 pixel: a GridLinesWidth of 0
        // gives 1, and 3 gives 3.
        gc.HGridLinesWidth = ShowHGridLines ? Math.Max(1, GridLinesWidth) : 0;
        gc.VGridLinesWidth = ShowVGridLines ? Math.Max(1, GridLinesWidth) : 0;
        gc.DefaultCellKit.Font = TextFont;
      }
      finally
      {
        gc.ResumeGridStructure();
      }
    }

    public Font TextFont
    {
      get { return myTextFont; }
      // The old font is disposed before it is replaced. The new Font is rebuilt from name, size
      // and style so the struct never holds the caller's instance; a null value throws before
      // anything changes.
      set
      {
        if (value == null)
          throw new ArgumentNullException();
        if (myTextFont != null)
          myTextFont.Dispose();
        myTextFont = new Font(value.Name, value.Size, value.Style);
      }
    }

    /// <summary>
    /// Colors are compared by ARGB value, so a named color and an unnamed color with the same ARGB
    /// count as equal. Fonts are compared by name, size and style rather than by reference.
    /// </summary>
    public bool Equals(GridProperties other)
    {
      if (ForegroundColor.ToArgb() != other.ForegroundColor.ToArgb()) return false;
      if (BackgroundColor.ToArgb() != other.BackgroundColor.ToArgb()) return false;
      if (AltBackgroundColor.ToArgb() != other.AltBackgroundColor.ToArgb()) return false;
      if (AlternateEveryRow != other.AlternateEveryRow) return false;
      if (GridColor.ToArgb() != other.GridColor.ToArgb()) return false;
      if (ShowHGridLines != other.ShowHGridLines) return false;
      if (ShowVGridLines != other.ShowVGridLines) return false;
      if (GridLinesWidth != other.GridLinesWidth) return false;
      if (other.TextFont.Name != myTextFont.Name) return false;
      if (other.TextFont.Size != myTextFont.Size) return false;
      if (other.TextFont.Style != myTextFont.Style) return false;
      return true;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("ForegroundColor", ForegroundColor);
      info.AddValue("BackgroundColor", BackgroundColor);
      info.AddValue("AltBackgroundColor", AltBackgroundColor);
      info.AddValue("AlternateEveryRow", AlternateEveryRow);
      info.AddValue("GridColor", GridColor);
      info.AddValue("ShowHGridLines", ShowHGridLines);
      info.AddValue("ShowVGridLines", ShowVGridLines);
      info.AddValue("GridLinesWidth", GridLinesWidth);
      info.AddValue("FontName", myTextFont.Name);
      info.AddValue("FontSize", myTextFont.Size);
      info.AddValue("FontStyle", myTextFont.Style);
      // Each save is tagged with version 1 next to the field values.
      info.AddValue("Version", 1);
    }

    public GridProperties(SerializationInfo info, StreamingContext context)
    {
      ForegroundColor = (Color)info.GetValue("ForegroundColor", typeof(Color));
      BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
      AltBackgroundColor = (Color)info.GetValue("AltBackgroundColor", typeof(Color));
      AlternateEveryRow = (int)info.GetValue("AlternateEveryRow", typeof(int));
      GridColor = (Color)info.GetValue("GridColor", typeof(Color));
      ShowHGridLines = (bool)info.GetValue("ShowHGridLines", typeof(bool));
      ShowVGridLines = (bool)info.GetValue("ShowVGridLines", typeof(bool));
      GridLinesWidth = (int)info.GetValue("GridLinesWidth", typeof(int));
      string fn = (string)info.GetValue("FontName", typeof(string));
      float fs = (float)info.GetValue("FontSize", typeof(float));
      FontStyle fsty = (FontStyle)info.GetValue("FontStyle", typeof(FontStyle));
      myTextFont = new Font(fn, fs, fsty);
      // Reading Version is wrapped so that data saved without that entry still loads; the
      // exception is swallowed.
      try
      {
        int version = (int)info.GetValue("Version", typeof(int));
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Only the owned font needs releasing; the remaining fields are plain values.
    /// </summary>
    public void Dispose()
    {
      if (myTextFont != null)
        myTextFont.Dispose();
    }
  }

  /// <summary>
  /// Base for tab pages that can save themselves and expose a grid and a hosting control. IsSpecial
  /// defaults to false, and the visibility hook does nothing unless overridden.
  /// </summary>
  public abstract class OSTabPageBase : Crownwood.Magic.Controls.TabPage
  {

    public abstract void Serialize(IFormatter formatter, System.IO.Stream stream);
    public abstract GridControl Grid { get; }
    public abstract Control BaseControl { get; }
    public abstract bool IsSummary { get; }
    public virtual bool IsSpecial { get { return false; } }
    public virtual void OnParentChangingVisibility(bool goingVisible) { }
  }

  public class OSTabPage : OSTabPageBase
  {
    /// <summary>
    /// Set while either title path is running, so a title update triggered from one side is ignored
    /// by the other.
    /// </summary>
    private bool myInTitleChange;
    private OSControl myControl;


    public OSTabPage(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string pageText)
    {
      myControl = new OSControl(kit, toiDelegate, viewSymDelegate, pageText);

      myControl.Parent = this;
      myControl.Dock = DockStyle.Fill;
      myControl.OnTitleChangedEvent += new VoidFunctionString(TitleChange);
      // Copies the control's initial title onto the tab right away, since no change event has
      // fired yet.
      TitleChange(myControl.Title);
      TabStop = false;
    }

    /// <summary>
    /// Same wiring as the first constructor, but the control restores itself from the formatter and
    /// stream.
    /// </summary>
    public OSTabPage(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, IFormatter formatter, System.IO.Stream stream)
    {
      myControl = new OSControl(kit, toiDelegate, viewSymDelegate, formatter, stream);

      myControl.Parent = this;
      myControl.Dock = DockStyle.Fill;
      myControl.OnTitleChangedEvent += new VoidFunctionString(TitleChange);
      TitleChange(myControl.Title);
      TabStop = false;
    }

    /// <summary>
    /// Same wiring again, with the control built from the page text plus import info.
    /// </summary>
    public OSTabPage(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string pageText, OSImportInfo importInfo)
    {
      myControl = new OSControl(kit, toiDelegate, viewSymDelegate, pageText, importInfo);

      myControl.Parent = this;
      myControl.Dock = DockStyle.Fill;
      myControl.OnTitleChangedEvent += new VoidFunctionString(TitleChange);
      TitleChange(myControl.Title);
      TabStop = false;
    }

    public override bool IsSummary { get { return false; } }

    public override void OnPropertyChanged(Property prop, object oldValue)
    {
      base.OnPropertyChanged(prop, oldValue);
      // Only title changes are forwarded to the hosted control; every other property is left to
      // the base class.
      if (prop == Property.Title)
      {
        handleTabControlTitleChanged();
      }
    }

    /// <summary>
    /// Tab-to-control direction. While the flag is set, TitleChange returns immediately, so any
    /// title event raised by assigning UserTitle cannot write Title back onto the tab.
    /// </summary>
    private void handleTabControlTitleChanged()
    {
      if (myInTitleChange) return;
      myInTitleChange = true;
      if (myControl != null)
        myControl.UserTitle = this.Title;
      myInTitleChange = false;
    }

    /// <summary>
    /// Control-to-tab direction, raised by OSControl's title event. Title is assigned only when it
    /// differs, and the flag stops OnPropertyChanged from pushing it back to the control.
    /// </summary>
    private void TitleChange(string newTitle)
    {
      if (myInTitleChange) return;
      myInTitleChange = true;
      if (newTitle != Title)
        Title = newTitle;
      myInTitleChange = false;
    }

    public override void Serialize(IFormatter formatter, System.IO.Stream stream)
    {
      // The tab title is copied into the control before saving, so a title the user edited on the
      // tab is written out.
      myControl.Title = Title;
      myControl.Serialize(formatter, stream);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && myControl != null)
      {
        myControl.Dispose();
        // Clearing the field lets handleTabControlTitleChanged skip the control if a title change
        // arrives after disposal.
        myControl = null;
      }
      base.Dispose(disposing);
    }

    public void PreviewKey(KeyEventArgs e)
    {
      myControl.PreviewKey(e);
    }

    public override GridControl Grid
    {
      get
      {
        return myControl.Grid;
      }
    }

    public OSControl OSControl { get { return myControl; } }

    public override Control BaseControl
    {
      get
      {
        return myControl;
      }
    }
  }
}
