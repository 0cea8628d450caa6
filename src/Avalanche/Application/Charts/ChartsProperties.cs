/*
 * Holds chart display settings (colours, grid pen, two fonts, auto-assign palettes, annotation
 * toggles, ornament and add options) in a struct that can be persisted, compared and applied to a
 * chart. GetFromChartColors reads them from a ChartColors object and SetToChartColors writes them
 * back, translating between representations: a hatch-brush grid pen becomes a solid colour,
 * selection width becomes a bool, and annotation toggles keyed by type become toggles keyed by
 * plug-in common name. GetObjectData writes every field under a named key with version 15, and the
 * deserializing constructor reads them back, filling defaults for keys an older version lacks. The
 * struct owns its two Font instances: the setters replace them, disposing the old one, and Dispose
 * releases them.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Avalanche.Charts;
using System.Resources;
using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;

namespace Avalanche.Application.Charts
{
    /// <summary>
    /// Serialization goes through GetObjectData and the (info, context) constructor, so every new
    /// field needs a key written in one and read, with a version guard, in the other.
    /// </summary>
    [Serializable]
    public struct ChartsProperties : System.Runtime.Serialization.ISerializable, IDisposable
    {
        // colours and font
        public Color Foreground, Background, SelectedObjectHighlight, SelectedPanelHighlight, ComponentDividerColor,
            GridColor;
        public DashStyle GridStyle;
        /// <summary>
        /// Fonts are not stored as objects; GetObjectData writes each as name, size and style, and
        /// the serialization constructor rebuilds it from those three values.
        /// </summary>
        [NonSerialized]
        private Font myTextFont;
        [NonSerialized]
        private Font myDataViewFont;
        /// <summary>
        /// GetFromChartColors always builds this with six entries, but a deserialized array keeps
        /// whatever length was stored.
        /// </summary>
        public Color[] AutoAssignColors;
        public Color[] AutoAssignAlternateColors;

        // headers
        public bool ShowingHeaders;

        // grid lines
        public int DrawGridLinesOptionsIndex;
        /// <summary>
        /// Derived from the selection rectangle width: true when the width is above 1, and written
        /// back as width 3 or 1.
        /// </summary>
        public bool DrawSelectionRectangles;

        // tabs
        public bool ShowingTabs
        {
            get
            {
                return myShowingTabs;
            }
            set
            {
                myShowingTabs = value;
            }
        }
        /// <summary>
        /// Backing field for ShowingTabs, also set directly by GetFromShowingTabs and the
        /// serialization constructor; data stored before version 14 leaves it true.
        /// </summary>
        private bool myShowingTabs;

        /// <summary>
        /// Not copied to or from ChartColors; it is only serialized and compared, and defaults to
        /// true for data stored before version 15.
        /// </summary>
        public bool ShowSymbolDescriptions;

        public bool SimpleStudyHeaders;

        // annotation stuff
        public Color CrosshairsColor, AlternateTradingPeriodsColor;
        /// <summary>
        /// Keyed by plug-in common name rather than by type; a default-constructed struct leaves it
        /// null until InitObjectNameTogglesIfRequired or GetFromChartColors sets it.
        /// </summary>
        public ObjectNameToggles AnnotationCommonNameToggles;
        public OrnamentType UserEnteredObjectOrnamentType, NonUserEnteredObjectOrnamentType;

        public DefaultAddOption DefaultAddOption;

        /// <summary>
        /// Creates an empty toggle set, which reads every name as on, only when none exists, so
        /// SetToChartColors and Equals can index and compare it without meeting null.
        /// </summary>
        public void InitObjectNameTogglesIfRequired()
        {
            if (this.AnnotationCommonNameToggles == null)
            {
                this.AnnotationCommonNameToggles = new ObjectNameToggles();
            }
        }

        public void GetFromChartColors(ChartColors cc)
        {
            this.Foreground = cc.Foreground;
            this.Background = cc.Background;
            this.SelectedObjectHighlight = cc.SelectedObjectHighlight;
            this.SelectedPanelHighlight = cc.SelectedPanelHighlight;
            this.ComponentDividerColor = cc.ComponentDividerColor;
            // A hatch-brush grid pen keeps only its foreground colour with a solid style, so the
            // hatch pattern is lost; any other pen gives its own colour and dash style.
            if (cc.GridPen.Brush is HatchBrush)
            {
                this.GridColor = ((HatchBrush)cc.GridPen.Brush).ForegroundColor;
                this.GridStyle = DashStyle.Solid;
            }
            else
            {
                this.GridColor = cc.GridPen.Color;
                this.GridStyle = cc.GridPen.DashStyle;
            }
            // The setters build new Font instances, so this struct never holds the ChartColors
            // fonts themselves.
            this.TextFont = cc.Font;
            this.DataViewFont = cc.DataViewFont;
            
            // Always six slots: the first min(length, 6) source colours are copied, and any slots
            // left are filled with the source's first colour, or Black if the source is empty. For
            // example, source [Red, Blue] gives Red, Blue, Red, Red, Red, Red.
            this.AutoAssignColors = new Color[6];
            int i;
            for (i = 0; i < Math.Min(cc.AutoAssignColors.Length, 6); i++)
            {
                this.AutoAssignColors[i] = cc.AutoAssignColors[i];
            }
            Color lastColor = (cc.AutoAssignColors.Length > 0) ? cc.AutoAssignColors[0] : Color.Black;
            // Starts at the source length, so it runs only when the source has fewer than six
            // colours; with more than six the extra source colours are dropped.
            for (int j = cc.AutoAssignColors.Length; j < 6; j++)
            {
                this.AutoAssignColors[j] = lastColor;
            }
            this.ShowingHeaders = cc.ShowingHeaders;            
            this.DrawGridLinesOptionsIndex = cc.DrawGridLinesOptionsIndex;
            // For example, width 3 gives true and width 1 gives false.
            this.DrawSelectionRectangles = cc.SelectionRectanglesWidth > 1;
            this.AlternateTradingPeriodsColor = cc.AlternateTradingPeriodsColor;
            this.CrosshairsColor = cc.CrosshairsColor;
            // A fresh set replaces any earlier toggles; for each common name the plug-in manager
            // lists, the type-keyed toggle from ChartColors is stored under that name, and any
            // name it does not list reads as on.
            this.AnnotationCommonNameToggles = new ObjectNameToggles();
            foreach (string annotationToolCommonName in PlugInManager.Instance.AnnotationToolsCommonNames)
            {
                Type annotationObjectType = PlugInManager.Instance.GetAnnotationObjectTypeFromCommonName(annotationToolCommonName);
                AnnotationCommonNameToggles[annotationToolCommonName] = cc.AnnotationObjectTypeToggles[annotationObjectType];
            }

            // Same six-slot copy and padding as AutoAssignColors above.
            this.AutoAssignAlternateColors = new Color[6];
            for (i = 0; i < Math.Min(cc.AutoAssignAlternateColors.Length, 6); i++)
            {
                this.AutoAssignAlternateColors[i] = cc.AutoAssignAlternateColors[i];
            }
            lastColor = (cc.AutoAssignAlternateColors.Length > 0) ? cc.AutoAssignAlternateColors[0] : Color.Black;
            for (int j = cc.AutoAssignAlternateColors.Length; j < 6; j++)
            {
                this.AutoAssignAlternateColors[j] = lastColor;
            }
            this.UserEnteredObjectOrnamentType = cc.UserEnteredObjectOrnamentType;
            this.NonUserEnteredObjectOrnamentType = cc.NonUserEnteredObjectOrnamentType;

            this.DefaultAddOption = cc.DefaultAddOption;
            this.ShowingTabs = cc.ShowingTabs;
        }

        /// <summary>
        /// Changes only the tab flag, leaving every other setting as it was.
        /// </summary>
        public void GetFromShowingTabs(bool showingTabs)
        {
            this.myShowingTabs = showingTabs;
        }

        public void SetToChartColors(ChartColors cc)
        {
            cc.Foreground = this.Foreground;
            cc.Background = this.Background;
            // The background painter is replaced with a plain colour painter built from
            // Background.
            cc.BackgroundPainter = new ColorBackgroundPainter(this.Background);
            cc.SelectedObjectHighlight = this.SelectedObjectHighlight;
            cc.SelectedPanelHighlight = this.SelectedPanelHighlight;
            cc.ComponentDividerColor = this.ComponentDividerColor;            
            // The grid pen is rebuilt from colour and dash style only, so a hatch-brush pen read
            // earlier comes back as a solid-coloured pen.
            cc.SetGridPen(this.GridColor, this.GridStyle);
            cc.Font = this.TextFont;
            cc.DataViewFont = this.DataViewFont;
            // Copies by index into the existing target array, so this array must not be longer
            // than the target's.
            for (int i = 0; i < this.AutoAssignColors.Length; i++)
            {
                cc.AutoAssignColors[i] = this.AutoAssignColors[i];
            }
            cc.ShowingHeaders = this.ShowingHeaders;            
            cc.DrawGridLinesOptionsIndex = this.DrawGridLinesOptionsIndex;
            // true maps to width 3 and false to width 1, so a width of 2 read by
            // GetFromChartColors comes back as 3.
            cc.SelectionRectanglesWidth = (this.DrawSelectionRectangles) ? 3 : 1;
            cc.AlternateTradingPeriodsColor = this.AlternateTradingPeriodsColor;
            cc.CrosshairsColor = this.CrosshairsColor;
            // Only names the plug-in manager currently lists are written back, each looked up by
            // its type.
            foreach (string annotationToolCommonName in PlugInManager.Instance.AnnotationToolsCommonNames)
            {
                Type annotationObjectType = PlugInManager.Instance.GetAnnotationObjectTypeFromCommonName(annotationToolCommonName);
                cc.AnnotationObjectTypeToggles[annotationObjectType] = this.AnnotationCommonNameToggles[annotationToolCommonName];
            }

            for (int i = 0; i < this.AutoAssignAlternateColors.Length; i++)
            {
                cc.AutoAssignAlternateColors[i] = this.AutoAssignAlternateColors[i];
            }

            cc.UserEnteredObjectOrnamentType = this.UserEnteredObjectOrnamentType;
            cc.NonUserEnteredObjectOrnamentType = this.NonUserEnteredObjectOrnamentType;

            cc.DefaultAddOption = this.DefaultAddOption;
            cc.ShowingTabs = this.ShowingTabs;

        }

        /// <summary>
        /// The setter passes the value to Param.NotNull before use, disposes the current font and
        /// stores a new Font built from the value's name, size and style. Other attributes of the
        /// source font are not carried over, and the caller keeps ownership of the font it passed.
        /// </summary>
        public Font TextFont
        {
            get
            {                
                return myTextFont;
            }
            set
            {
                Param.NotNull(value);
                if (myTextFont != null)
                {
                    myTextFont.Dispose();
                }
                myTextFont = new Font(value.Name, value.Size, value.Style);                
            }
        }

        /// <summary>
        /// Same copy-and-dispose rule as TextFont, for the data view font.
        /// </summary>
        public Font DataViewFont
        {
            get
            {
                return myDataViewFont;
            }
            set
            {
                Param.NotNull(value);
                if (myDataViewFont != null)
                {
                    myDataViewFont.Dispose();
                }
                myDataViewFont = new Font(value.Name, value.Size, value.Style);                
            }
        }

        /// <summary>
        /// Colours are compared by ARGB value, so a named colour and an unnamed colour with the
        /// same value count as equal. Fonts are compared by name, size and style, not by reference.
        /// Arrays must match in length before their entries are compared. Both structs need
        /// non-null fonts and toggle sets.
        /// </summary>
        public bool Equals(ChartsProperties other)
        {
            if (this.Foreground.ToArgb() != other.Foreground.ToArgb()) return false;
            if (this.Background.ToArgb() != other.Background.ToArgb()) return false;
            if (this.SelectedObjectHighlight.ToArgb() != other.SelectedObjectHighlight.ToArgb()) return false;
            if (this.SelectedPanelHighlight.ToArgb() != other.SelectedPanelHighlight.ToArgb()) return false;
            if (this.ComponentDividerColor.ToArgb() != other.ComponentDividerColor.ToArgb()) return false;
            if (this.GridColor.ToArgb() != other.GridColor.ToArgb()) return false;
            if (this.GridStyle != other.GridStyle) return false;
            if (this.AutoAssignColors.Length != other.AutoAssignColors.Length) return false;
            for (int i = 0; i < this.AutoAssignColors.Length; i++)
            {
                if (this.AutoAssignColors[i].ToArgb() != other.AutoAssignColors[i].ToArgb())
                {
                    return false;
                }
            }
            // Name, size and style are exactly what the setters and serialization keep, so a font
            // copied through TextFont compares equal to its source.
            if (other.TextFont.Name != this.myTextFont.Name) return false;
            if (other.TextFont.Size != this.myTextFont.Size) return false;
            if (other.TextFont.Style != this.myTextFont.Style) return false;
            if (other.DataViewFont.Name != this.myDataViewFont.Name) return false;
            if (other.DataViewFont.Size != this.myDataViewFont.Size) return false;
            if (other.DataViewFont.Style != this.myDataViewFont.Style) return false;
            if (other.ShowingHeaders != this.ShowingHeaders) return false;
            if (other.ShowingTabs != this.ShowingTabs) return false;
            if (other.DrawGridLinesOptionsIndex != this.DrawGridLinesOptionsIndex) return false;
            if (other.DrawSelectionRectangles != this.DrawSelectionRectangles) return false;
            if (other.AlternateTradingPeriodsColor.ToArgb() != this.AlternateTradingPeriodsColor.ToArgb()) return false;
            if (other.CrosshairsColor.ToArgb() != this.CrosshairsColor.ToArgb()) return false;
            // Compares the sets of switched-off names regardless of order.
            if (!other.AnnotationCommonNameToggles.Equals(this.AnnotationCommonNameToggles)) return false;
            if (this.AutoAssignAlternateColors.Length != other.AutoAssignAlternateColors.Length) return false;
            for (int i = 0; i < this.AutoAssignAlternateColors.Length; i++)
            {
                if (this.AutoAssignAlternateColors[i].ToArgb() != other.AutoAssignAlternateColors[i].ToArgb())
                {
                    return false;
                }
            }
            if (this.NonUserEnteredObjectOrnamentType != other.NonUserEnteredObjectOrnamentType) return false;
            if (this.UserEnteredObjectOrnamentType != other.UserEnteredObjectOrnamentType) return false;
            if (this.DefaultAddOption != other.DefaultAddOption) return false;
            if (this.ShowSymbolDescriptions != other.ShowSymbolDescriptions) return false;
            if (this.SimpleStudyHeaders != other.SimpleStudyHeaders) return false;

            return true;
        }

        #region ISerializable Members

        /// <summary>
        /// Each font is written as three values, and the ornament and add options are written as
        /// ints. The constructor uses the stored Version to decide which keys exist, so adding a
        /// key means raising this number and guarding its read with it.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Foreground", this.Foreground);
            info.AddValue("Background", this.Background);
            info.AddValue("SelectedObjectHighlight", this.SelectedObjectHighlight);
            info.AddValue("SelectedPanelHighlight", this.SelectedPanelHighlight);
            info.AddValue("ComponentDividerColor", this.ComponentDividerColor);
            info.AddValue("GridColor", this.GridColor);
            info.AddValue("GridStyle", this.GridStyle);
            info.AddValue("FontName", this.myTextFont.Name);
            info.AddValue("FontSize", this.myTextFont.Size);
            info.AddValue("FontStyle", this.myTextFont.Style);
            info.AddValue("DataViewFontName", this.myDataViewFont.Name);
            info.AddValue("DataViewFontSize", this.myDataViewFont.Size);
            info.AddValue("DataViewFontStyle", this.myDataViewFont.Style);
            info.AddValue("AutoAssignColors", this.AutoAssignColors);
            info.AddValue("ShowingHeaders", this.ShowingHeaders);
            info.AddValue("ShowingTabs", this.ShowingTabs);                        
            info.AddValue("DrawGridLinesOptionsIndex", this.DrawGridLinesOptionsIndex);
            info.AddValue("DrawSelectionRectangles", this.DrawSelectionRectangles);            
            // The constructor checks this before reading each later key: ShowingTabs from 14,
            // CrosshairsColor from 2, AlternateTradingPeriodsColor from 3, toggles from 6,
            // alternate colours from 7, ornament types from 11, DefaultAddOption from 13, the last
            // two flags from 15.
            info.AddValue("Version", 15);
            info.AddValue("CrosshairsColor", this.CrosshairsColor);            
            info.AddValue("AlternateTradingPeriodsColor", this.AlternateTradingPeriodsColor);
            info.AddValue("AnnotationCommonNameToggles", this.AnnotationCommonNameToggles);
            info.AddValue("AutoAssignAlternateColors", this.AutoAssignAlternateColors);
            info.AddValue("NonUserEnteredObjectOrnamentType", (int)this.NonUserEnteredObjectOrnamentType);
            info.AddValue("UserEnteredObjectOrnamentType", (int)this.UserEnteredObjectOrnamentType);
            info.AddValue("DefaultAddOption", (int)this.DefaultAddOption);
            info.AddValue("ShowSymbolDescriptions", this.ShowSymbolDescriptions);
            info.AddValue("SimpleStudyHeaders", this.SimpleStudyHeaders);
        }

        /// <summary>
        /// Keys present in every version are read unconditionally; if one is missing, GetValue
        /// throws a SerializationException.
        /// </summary>
        public ChartsProperties(System.Runtime.Serialization.SerializationInfo info,
             System.Runtime.Serialization.StreamingContext context)
        {
            this.Foreground = (Color)info.GetValue("Foreground", typeof(Color));
            this.Background = (Color)info.GetValue("Background", typeof(Color));
            this.SelectedObjectHighlight = (Color)info.GetValue("SelectedObjectHighlight", typeof(Color));
            this.SelectedPanelHighlight = (Color)info.GetValue("SelectedPanelHighlight", typeof(Color));
            this.ComponentDividerColor = (Color)info.GetValue("ComponentDividerColor", typeof(Color));
            this.GridColor = (Color)info.GetValue("GridColor", typeof(Color));
            this.GridStyle = (DashStyle)info.GetValue("GridStyle", typeof(DashStyle));
            string fontName = (string)info.GetValue("FontName", typeof(string));
            float fontSize = (float)info.GetValue("FontSize", typeof(float));
            FontStyle fontStyle = (FontStyle)info.GetValue("FontStyle", typeof(FontStyle));
            this.myTextFont = new Font(fontName, fontSize, fontStyle);
            string dataViewFontName = (string)info.GetValue("DataViewFontName", typeof(string));
            float dataViewFontSize = (float)info.GetValue("DataViewFontSize", typeof(float));
            FontStyle dataViewFontStyle = (FontStyle)info.GetValue("DataViewFontStyle", typeof(FontStyle));
            this.myDataViewFont = new Font(dataViewFontName, dataViewFontSize, dataViewFontStyle);
            this.AutoAssignColors = (Color[])info.GetValue("AutoAssignColors", typeof(Color[]));
            this.ShowingHeaders = (bool)info.GetValue("ShowingHeaders", typeof(bool));
            this.DrawGridLinesOptionsIndex = (int)info.GetValue("DrawGridLinesOptionsIndex", typeof(int));
            this.DrawSelectionRectangles = (bool)info.GetValue("DrawSelectionRectangles", typeof(bool));
            // Data written without a Version key makes GetValue throw; the exception is swallowed
            // and the data is treated as version 1.
            int version = 1;
            try
            {
                version = (int)info.GetValue("Version", typeof(int));
            }
            catch (Exception)
            {
            }

            // For example, data stored at version 13 has no ShowingTabs key, so tabs are shown.
            if (version >= 14)
            {
                this.myShowingTabs = (bool)info.GetValue("ShowingTabs", typeof(bool));
            }
            else
            {
                this.myShowingTabs = true;
            }            
            if (version >= 2)
            {
                this.CrosshairsColor = (Color)info.GetValue("CrosshairsColor", typeof(Color));
            }
            else
            {
                // Versions below 2 reuse the foreground colour for the crosshairs, and versions
                // below 3 reuse the background for alternate trading periods.
                this.CrosshairsColor = this.Foreground;
            }
            if (version >= 3)
            {
                this.AlternateTradingPeriodsColor = (Color)info.GetValue("AlternateTradingPeriodsColor", typeof(Color));
            }
            else
            {
                this.AlternateTradingPeriodsColor = this.Background;
            }
            // Only version 4 data carries these three keys; they are read and their values
            // discarded.
            if (version == 4)
            {
                info.GetValue("LastBarDownColor", typeof(Color));
                info.GetValue("LastBarUpColor", typeof(Color));
                info.GetValue("ColorLastBarUpDown", typeof(bool));
            }
            if (version >= 6)
            {
                this.AnnotationCommonNameToggles = (ObjectNameToggles)info.GetValue("AnnotationCommonNameToggles", typeof(ObjectNameToggles));
            }
            else
            {
                this.AnnotationCommonNameToggles = new ObjectNameToggles();
            }
            // Before version 7, the alternate palette starts as a copy of the main palette, with
            // the same length.
            if (version >= 7)
            {
                this.AutoAssignAlternateColors = (Color[])info.GetValue("AutoAssignAlternateColors", typeof(Color[]));
            }
            else
            {
                this.AutoAssignAlternateColors = new Color[this.AutoAssignColors.Length];
                for (int i = 0; i < this.AutoAssignAlternateColors.Length; i++)
                {
                    AutoAssignAlternateColors[i] = this.AutoAssignColors[i];
                }
            }
            // Version 11 stored booleans, with true mapped to Full and false to None; from version
            // 12 the enum is stored as an int; every earlier version, including 5 to 10, gets Full
            // for both.
            if (version == 11)
            {
                this.NonUserEnteredObjectOrnamentType = info.GetBoolean("ShowNonUserEnteredObjectOrnaments") ?
                    OrnamentType.Full : OrnamentType.None;
                this.UserEnteredObjectOrnamentType = info.GetBoolean("ShowUserEnteredObjectOrnaments") ?
                    OrnamentType.Full : OrnamentType.None;

            }
            else if (version >= 12)
            {
                this.NonUserEnteredObjectOrnamentType = (OrnamentType)info.GetInt32("NonUserEnteredObjectOrnamentType");
                this.UserEnteredObjectOrnamentType = (OrnamentType)info.GetInt32("UserEnteredObjectOrnamentType");
            }
            else
            {
                this.UserEnteredObjectOrnamentType = OrnamentType.Full;
                this.NonUserEnteredObjectOrnamentType = OrnamentType.Full;
            }

            if (version >= 13)
            {
                this.DefaultAddOption = (DefaultAddOption)info.GetInt32("DefaultAddOption");
            }
            else
            {
                // Data stored before version 13 falls back to the drop-down option.
                this.DefaultAddOption = DefaultAddOption.DropDown;
            }

            if (version >= 15)
            {
                ShowSymbolDescriptions = info.GetBoolean("ShowSymbolDescriptions");
                SimpleStudyHeaders = info.GetBoolean("SimpleStudyHeaders");
            }
            else
            {
                ShowSymbolDescriptions = true;
                // Keeping simple headers off keeps backwards compatability
                SimpleStudyHeaders = false;
            }
        }

        #endregion

        /// <summary>
        /// A copy of this struct holds the same Font references, so disposing one copy also
        /// disposes the fonts still held by any other copy.
        /// </summary>
        public void Dispose()
        {
            if (this.myTextFont != null)
            {
                this.myTextFont.Dispose();
            }
            if (this.myDataViewFont != null)
            {
                this.myDataViewFont.Dispose();
            }
        }
    }
}
