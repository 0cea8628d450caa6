/*
 * Holds chart and grid display options as value types, and moves them between storage and live
 * settings objects. ChartProperties copies its colors, styles and three fonts to and from a
 * ChartSettings object and compares two snapshots by value. It persists through ISerializable with
 * a version number, so data that lacks the title fields still loads. The grid records implement
 * ILoadSave: each container record loads and saves its parts in a fixed order on one shared
 * stream, so reads must mirror writes. SDirectionRecord and SAlignment detect older stream layouts
 * by peeking at the next node name before reading.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Windows.UsefulFunctions;
using System.Windows.Forms;
using System.IO;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Charts
	/// </summary>
	[Serializable]
	public struct ChartProperties : ISerializable,IDisposable
	{
		public Color ForegroundColor;
		public Color BackgroundColor;
		public Color AlternateBackgroundColor;
		public Color SelectedObjectHighlightColor;
		public Color SelectedPanelHighlightColor;
		public Color ComponentDividerColor;
		public Color TitleForegroundColor;
		public Color TitleBackgroundColor;
		public Color GridColor;
		public DashStyle GridStyle;
		public EChartGridStyle GridLineStyle;
		public EAxisTitlesStyle AxisTitleStyle;
		/// <summary>
		/// Palette of colors; CreateDefault fills it with eight entries, and GetFromChartSettings
		/// always rebuilds it at eight.
		/// </summary>
		public Color[] AutoAssignColors;
		public bool DrawSelectionRectangles;
		public Color CrosshairsColor;
		public Color MarkerColor;

		/// <summary>
		/// The fonts are left out of automatic serialization. GetObjectData and the serialization
		/// constructor store each one as name, size and style instead.
		/// </summary>
		[NonSerialized]
		private Font myTextFont;
		[NonSerialized]
		private Font myDataViewFont;
		[NonSerialized]
		private Font myTitleFont;

		/// <summary>
		/// Builds the stock look: white backgrounds, black text, eight dark palette colors and a
		/// dotted light-gray grid on both axes. The title font is 1.5 times the 8.25-point text
		/// size, so 12.375, the same ratio the deserializer uses for data without a title font.
		/// </summary>
		public static ChartProperties CreateDefault()
		{
			ChartProperties p=new ChartProperties();
			p.BackgroundColor=Color.White;
			p.ForegroundColor=Color.Black;
			p.AlternateBackgroundColor=Color.FromArgb(250,250,255);
			p.SelectedObjectHighlightColor=Color.FromArgb(193,210,238);
			p.SelectedPanelHighlightColor=Color.FromArgb(140,162,223);
			p.ComponentDividerColor=Color.Silver;
			p.CrosshairsColor=Color.Black;
			p.MarkerColor=Color.Silver;
			p.TitleBackgroundColor=Color.White;
			p.TitleForegroundColor=Color.Navy;
			p.AutoAssignColors=new Color[]{Color.Black, 
											  Color.DarkBlue,
											  Color.DarkRed,
											  Color.DarkGreen, 
											  Color.DarkMagenta,
											  Color.DarkSlateBlue,
											  Color.DarkViolet,
											  Color.DarkTurquoise};
			p.GridColor=Color.FromArgb(211,211,211);
			p.GridStyle=DashStyle.Dot;
			p.GridLineStyle=EChartGridStyle.Both;
			p.AxisTitleStyle=EAxisTitlesStyle.TitleFooter;
			p.TextFont=new Font("Tahoma", 8.25f);
			p.DataViewFont=new Font("Tahoma", 8.25f);
			p.TitleFont=new Font("Tahoma", 12.375f);
			p.DrawSelectionRectangles=true;
			return p;
		}

		/// <summary>
		/// Gets from chart settings
		/// </summary>
		/// <param name="cs">Chart settings</param>
		public void GetFromChartSettings(ChartSettings cs)
		{
			// Some ChartSettings values fan out from one value here. The divider color is read
			// only from the X axis line, and the grid color and dash style only from the
			// horizontal grid line. SetToChartSettings writes each of them to both axes and both
			// grid line directions.
			this.ForegroundColor=cs.ForegroundColor;
			this.BackgroundColor=cs.BackgroundColor;
			this.AlternateBackgroundColor=cs.GridSettings.AlternativeColor;
			this.SelectedObjectHighlightColor=cs.SelectedObjectHighlightColor;
			this.SelectedPanelHighlightColor=cs.SelectedPanelHighlightColor;
			this.ComponentDividerColor=cs.XAxisSettings.Line.Color;
			this.CrosshairsColor=cs.CrosshairsColor;
			this.MarkerColor=cs.MarkerColor;
			this.TitleForegroundColor=cs.TitleForegroundColor;
			this.TitleBackgroundColor=cs.TitleBackgroundColor;
			this.GridColor=cs.GridSettings.HorizontalLine.Color;
			this.GridStyle=cs.GridSettings.HorizontalLine.DashStyle;
			this.GridLineStyle=cs.GridSettings.GridStyle;
			this.AxisTitleStyle=cs.AxisTitleStyle;
			// The font setters copy name, size and style into new Font objects, so this value does
			// not hold the settings' own Font instances.
			this.TextFont=cs.Font;
			this.DataViewFont=cs.DataViewFont;
			this.TitleFont=cs.TitleFont;
			this.DrawSelectionRectangles = cs.DrawSelectionRectangles;
			// The palette is always rebuilt at eight entries. With five source colors, indices 0
			// to 4 are copied and 5 to 7 stay default(Color); with ten, the last two are dropped.
			this.AutoAssignColors=new Color[8];
			for(int i=0; i<Math.Min(cs.AutoAssignColors.Length, 8); i++)
				this.AutoAssignColors[i]=cs.AutoAssignColors[i];
		}

		/// <summary>
		/// Sets to chart settings
		/// </summary>
		/// <param name="cs">Chart settings</param>
		public void SetToChartSettings(ChartSettings cs)
		{
			// BeginUpdate and EndUpdate bracket every assignment, and the finally block keeps them
			// paired even when a setter throws partway through.
			cs.BeginUpdate();
			try
			{
				cs.ForegroundColor=this.ForegroundColor;
				cs.BackgroundColor=this.BackgroundColor;
				cs.GridSettings.AlternativeColor=this.AlternateBackgroundColor;
				cs.SelectedObjectHighlightColor=this.SelectedObjectHighlightColor;
				cs.SelectedPanelHighlightColor=this.SelectedPanelHighlightColor;
				// One divider color drives both the X and Y axis lines.
				cs.XAxisSettings.Line.Color=this.ComponentDividerColor;
				cs.YAxisSettings.Line.Color=this.ComponentDividerColor;
				cs.CrosshairsColor=this.CrosshairsColor;
				cs.MarkerColor=this.MarkerColor;
				cs.TitleForegroundColor=this.TitleForegroundColor;
				cs.TitleBackgroundColor=this.TitleBackgroundColor;
				// Grid color and dash style go to both the horizontal and the vertical grid lines.
				cs.GridSettings.HorizontalLine.Color=this.GridColor;
				cs.GridSettings.HorizontalLine.DashStyle=this.GridStyle;
				cs.GridSettings.VerticalLine.Color=this.GridColor;
				cs.GridSettings.VerticalLine.DashStyle=this.GridStyle;
				cs.GridSettings.GridStyle=this.GridLineStyle;
				cs.AxisTitleStyle=this.AxisTitleStyle;
				cs.Font=this.TextFont;
				cs.DataViewFont = this.DataViewFont;
				cs.TitleFont = this.TitleFont;
				// The palette is cloned, so later edits to this value's array do not change the
				// settings object's array, and the reverse holds too.
				cs.AutoAssignColors = (Color[])this.AutoAssignColors.Clone();
				cs.DrawSelectionRectangles = this.DrawSelectionRectangles;
			}
			finally
			{
				cs.EndUpdate();
			}
		} // SetToChartSettings

		/// <summary>
		/// Text Font
		/// </summary>
		public Font TextFont
		{
			get { return myTextFont; }
			// Rejects null, disposes the font this value held, then stores a fresh Font built from
			// the given name, size and style. The caller keeps ownership of the Font it passed in.
			set 
			{
				if (value == null)
					throw new ArgumentNullException();
				if (myTextFont!=null) 
					myTextFont.Dispose();
				myTextFont=new Font(value.Name, value.Size, value.Style);
			} 
		}

		/// <summary>
		/// Data View Font
		/// </summary>
		public Font DataViewFont
		{
			get { return myDataViewFont; }
			// Same null check and copy-and-dispose pattern as TextFont.
			set 
			{
				if (value == null)
					throw new ArgumentNullException();
				if (myDataViewFont!=null) 
					myDataViewFont.Dispose();
				myDataViewFont=new Font(value.Name, value.Size, value.Style);
			} 
		}

		/// <summary>
		/// Title Font
		/// </summary>
		public Font TitleFont 
		{ 
			get { return myTitleFont; }
			// Same null check and copy-and-dispose pattern as TextFont.
			set 
			{
				if (value == null)
					throw new ArgumentNullException();
				if (myTitleFont != null) 
					myTitleFont.Dispose();
				myTitleFont=new Font(value.Name, value.Size, value.Style);
			}
		}
	
		/// <summary>
		/// Clone
		/// </summary>
		/// <returns></returns>
		public ChartProperties Clone()
		{
			// The object initializer runs the font setters on a new value whose font fields are
			// still null. The clone therefore gets its own three Font objects, and nothing is
			// disposed. The palette array reference is assigned as is, so the clone and this value
			// share one array.
			return new ChartProperties 
			{ 
				ForegroundColor = this.ForegroundColor,
				BackgroundColor = this.BackgroundColor,
				AlternateBackgroundColor = this.AlternateBackgroundColor,
				SelectedObjectHighlightColor = this.SelectedObjectHighlightColor,
				SelectedPanelHighlightColor = this.SelectedPanelHighlightColor,
				ComponentDividerColor = this.ComponentDividerColor,
				CrosshairsColor = this.CrosshairsColor,
				MarkerColor = this.MarkerColor,
				TitleForegroundColor = this.TitleForegroundColor,
				TitleBackgroundColor = this.TitleBackgroundColor,
				GridColor = this.GridColor,
				GridStyle = this.GridStyle,
				GridLineStyle = this.GridLineStyle,
				AxisTitleStyle = this.AxisTitleStyle,
				TextFont = this.myTextFont,
				DataViewFont = this.myDataViewFont,
				TitleFont = this.myTitleFont,
				AutoAssignColors = this.AutoAssignColors,
				DrawSelectionRectangles = this.DrawSelectionRectangles
			};
		}

		/// <summary>
		/// Compares every setting by value. Colors go through ToArgb, so Color.White equals
		/// Color.FromArgb(255,255,255), which Color's own equality treats as different because it
		/// also compares names. Fonts compare by name, size and style rather than by reference, and
		/// palettes must match in length and in order. All three fonts must be set on both values.
		/// </summary>
		public bool Equals(ChartProperties other)
		{
			if( this.ForegroundColor.ToArgb() != other.ForegroundColor.ToArgb() ) return false;
			if( this.BackgroundColor.ToArgb() != other.BackgroundColor.ToArgb() ) return false;
			if( this.AlternateBackgroundColor.ToArgb() != other.AlternateBackgroundColor.ToArgb() ) return false;
			if( this.SelectedObjectHighlightColor.ToArgb() != other.SelectedObjectHighlightColor.ToArgb() ) return false;
			if( this.SelectedPanelHighlightColor.ToArgb() != other.SelectedPanelHighlightColor.ToArgb() ) return false;
			if( this.ComponentDividerColor.ToArgb() != other.ComponentDividerColor.ToArgb() ) return false;
			if( this.CrosshairsColor.ToArgb() != other.CrosshairsColor.ToArgb() ) return false;
			if( this.MarkerColor.ToArgb() != other.MarkerColor.ToArgb() ) return false;
			if( this.TitleForegroundColor.ToArgb() != other.TitleForegroundColor.ToArgb() ) return false;
			if( this.TitleBackgroundColor.ToArgb() != other.TitleBackgroundColor.ToArgb() ) return false;
			if( this.GridColor.ToArgb() != other.GridColor.ToArgb() ) return false;
			if( this.GridStyle != other.GridStyle ) return false;
			if( this.GridLineStyle != other.GridLineStyle ) return false;
			if( this.AxisTitleStyle != other.AxisTitleStyle ) return false;

			if( other.TextFont.Name != this.myTextFont.Name) return false;
			if( other.TextFont.Size != this.myTextFont.Size ) return false;
			if( other.TextFont.Style != this.myTextFont.Style ) return false;
			if( other.DataViewFont.Name != this.myDataViewFont.Name) return false;
			if( other.DataViewFont.Size != this.myDataViewFont.Size ) return false;
			if( other.DataViewFont.Style != this.myDataViewFont.Style ) return false;
			if( other.TitleFont.Name != this.myTitleFont.Name) return false;
			if( other.TitleFont.Size != this.myTitleFont.Size ) return false;
			if( other.TitleFont.Style != this.myTitleFont.Style ) return false;

			if( this.AutoAssignColors.Length != other.AutoAssignColors.Length ) return false;
			for( int i=0; i < this.AutoAssignColors.Length; i++ )
			{
				if( this.AutoAssignColors[i].ToArgb() != other.AutoAssignColors[i].ToArgb() ) return false;
			}
			
			if( this.DrawSelectionRectangles != other.DrawSelectionRectangles) return false;

			return true; // if we got here, they must be equal!
		}

		#region ISerializable implementation

		/// <summary>
		/// Writes every field under a fixed key, splitting each font into name, size and style. It
		/// stamps Version 2 so the reader knows the title entries are present. These keys must stay
		/// in step with the serialization constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ForegroundColor", ForegroundColor);
			info.AddValue("BackgroundColor", BackgroundColor);
			info.AddValue("AlternateBackgroundColor", this.AlternateBackgroundColor);
			info.AddValue("SelectedObjectHighlightColor", this.SelectedObjectHighlightColor);
			info.AddValue("SelectedPanelHighlightColor", this.SelectedPanelHighlightColor);
			info.AddValue("ComponentDividerColor", this.ComponentDividerColor);
			info.AddValue("CrosshairsColor", this.CrosshairsColor);
			info.AddValue("MarkerColor", this.MarkerColor);
			info.AddValue("TitleForegroundColor", this.TitleForegroundColor);
			info.AddValue("TitleBackgroundColor", this.TitleBackgroundColor);
			info.AddValue("GridColor", this.GridColor);
			info.AddValue("GridStyle", this.GridStyle);
			info.AddValue("GridLineStyle", this.GridLineStyle);
			info.AddValue("AxisTitleStyle", this.AxisTitleStyle);
			// The text font uses the unprefixed Font keys; the other two fonts add a DataView or
			// Title prefix.
			info.AddValue("FontName", this.myTextFont.Name);
			info.AddValue("FontSize", this.myTextFont.Size);
			info.AddValue("FontStyle", this.myTextFont.Style);
			info.AddValue("DataViewFontName", this.myDataViewFont.Name);
			info.AddValue("DataViewFontSize", this.myDataViewFont.Size);
			info.AddValue("DataViewFontStyle", this.myDataViewFont.Style);
			info.AddValue("TitleFontName", this.myTitleFont.Name);
			info.AddValue("TitleFontSize", this.myTitleFont.Size);
			info.AddValue("TitleFontStyle", this.myTitleFont.Style);
			info.AddValue("AutoAssignColors", this.AutoAssignColors);
			info.AddValue("DrawSelectionRectangles",this.DrawSelectionRectangles);
			info.AddValue("Version", 2);
		}

		/// <summary>
		/// Rebuilds the value from the keys GetObjectData writes. Fields common to both layouts are
		/// read first. The version then decides whether the title colors, axis title style and
		/// title font come from the data or from defaults.
		/// </summary>
		public ChartProperties(SerializationInfo info, StreamingContext context)
		{
			ForegroundColor = (Color)info.GetValue("ForegroundColor", typeof(Color));
			BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
			AlternateBackgroundColor = (Color)info.GetValue("AlternateBackgroundColor", typeof(Color));
			SelectedObjectHighlightColor = (Color)info.GetValue("SelectedObjectHighlightColor", typeof(Color));
			SelectedPanelHighlightColor = (Color)info.GetValue("SelectedPanelHighlightColor", typeof(Color));
			ComponentDividerColor = (Color)info.GetValue("ComponentDividerColor", typeof(Color));
			CrosshairsColor = (Color)info.GetValue("CrosshairsColor", typeof(Color));
			MarkerColor = (Color)info.GetValue("MarkerColor", typeof(Color));
			GridColor = (Color)info.GetValue("GridColor", typeof(Color));
			GridStyle = (DashStyle)info.GetValue("GridStyle", typeof(DashStyle));
			GridLineStyle = (EChartGridStyle)info.GetValue("GridLineStyle", typeof(EChartGridStyle));
			
			string fontName = (string)info.GetValue("FontName", typeof(string));
			float fontSize = (float)info.GetValue("FontSize", typeof(float));
			FontStyle fontStyle = (FontStyle)info.GetValue("FontStyle", typeof(FontStyle));
			// Fonts are assigned to the backing fields directly, bypassing the setters' null check
			// and dispose step.
			myTextFont = new Font(fontName, fontSize, fontStyle);

			fontName = (string)info.GetValue("DataViewFontName", typeof(string));
			fontSize = (float)info.GetValue("DataViewFontSize", typeof(float));
			fontStyle = (FontStyle)info.GetValue("DataViewFontStyle", typeof(FontStyle));
			myDataViewFont = new Font(fontName, fontSize, fontStyle);

			AutoAssignColors = (Color[])info.GetValue("AutoAssignColors", typeof(Color[]));
			DrawSelectionRectangles = (bool)info.GetValue("DrawSelectionRectangles", typeof(bool));

			// Data without a Version entry counts as version 1. GetValue throws for a missing key,
			// and the empty catch leaves this default in place.
			int infoVersion=1;
			try
			{
				infoVersion=(int)info.GetValue("Version", typeof(int));
			}
			catch(Exception)
			{
			}

			// Version 2 and later carry the title colors, axis title style and title font.
			if(infoVersion>1)
			{
				// deserialize version 2 aditional infos
				TitleForegroundColor = (Color)info.GetValue("TitleForegroundColor", typeof(Color));
				TitleBackgroundColor = (Color)info.GetValue("TitleBackgroundColor", typeof(Color));
				AxisTitleStyle = (EAxisTitlesStyle)info.GetValue("AxisTitleStyle", typeof(EAxisTitlesStyle));

				fontName = (string)info.GetValue("TitleFontName", typeof(string));
				fontSize = (float)info.GetValue("TitleFontSize", typeof(float));
				fontStyle = (FontStyle)info.GetValue("TitleFontStyle", typeof(FontStyle));
				myTitleFont = new Font(fontName, fontSize, fontStyle);

			}
			else
			{
				// fill with default values
				TitleBackgroundColor=Color.White;
				TitleForegroundColor=Color.Navy;
				AxisTitleStyle=EAxisTitlesStyle.TitleFooter;
				// Version 1 data has no title font, so it is derived from the text font. A stored
				// 8.25-point text font gives a 12.375-point Tahoma title, which matches
				// CreateDefault.
				myTitleFont = new Font("Tahoma", (float) (myTextFont.Size * 1.5));
			}
		}

		#endregion

		/// <summary>
		/// Releases the text font held by this value.
		/// </summary>
		public void Dispose()
		{
			if (myTextFont != null)
				myTextFont.Dispose();
		}
	}

	#region Option Source Grid Settings

	#region OptionSource KEYS_COLORS

	/// <summary>
	/// A line's color and width. Load reads Color then Width, the same order Save writes them, so
	/// the two methods must change together.
	/// </summary>
	public struct SLineRecord:ILoadSave
	{
		public Color Color;
		public int Width;

		public static SLineRecord CreateDefault()
		{
			// The default is a one-unit light-gray line.
			SLineRecord r=new SLineRecord();
			r.Color=Color.LightGray;
			r.Width=1;
			return r;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			// Each call wraps the shared stream in its own adapter, and Save flushes its adapter
			// before returning.
			HierarchicalReadAdapter adapter=new HierarchicalReadAdapter(formatter, stream);
			Color=(Color)adapter.Deserialize();
			Width=(int)adapter.Deserialize();
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalWriteAdapter adapter=new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(Color, "Color");
			adapter.Serialize(Width, "Width");
			adapter.Flush();
		}
	}
	/// <summary>
	/// Loads and saves the horizontal line, then the vertical one, back to back on the same stream.
	/// Changing the order on one side only would read each line's data into the other.
	/// </summary>
	public struct SGridLinesRecord:ILoadSave
	{
		public SLineRecord Horizontal;
		public SLineRecord Vertical;

		public static SGridLinesRecord CreateDefault()
		{
			SGridLinesRecord r=new SGridLinesRecord();
			r.Horizontal=SLineRecord.CreateDefault();
			r.Vertical=SLineRecord.CreateDefault();
			return r;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Horizontal.Load(formatter, stream);
			Vertical.Load(formatter, stream);
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Horizontal.Save(formatter, stream);
			Vertical.Save(formatter, stream);
		}
	}
	/// <summary>
	/// Both scroll bars are shown by default. Load reads HideHorizontal then HideVertical,
	/// mirroring Save.
	/// </summary>
	public struct SScrollBarsRecord:ILoadSave
	{
		public bool HideHorizontal;
		public bool HideVertical;

		public static SScrollBarsRecord CreateDefault()
		{
			SScrollBarsRecord r=new SScrollBarsRecord();
			r.HideHorizontal=false;
			r.HideVertical=false;
			return r;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalReadAdapter adapter=new HierarchicalReadAdapter(formatter, stream);
			HideHorizontal=(bool)adapter.Deserialize();
			HideVertical=(bool)adapter.Deserialize();
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalWriteAdapter adapter=new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(HideHorizontal, "HideHorizontal");
			adapter.Serialize(HideVertical, "HideVertical");
			adapter.Flush();
		}
	}

	/// <summary>
	/// Colors for value changes (up, down, zero, undefined, high, low) plus three cell names.
	/// </summary>
	public struct SDirectionRecord:ILoadSave
	{
		public string PaintCellName;
		public string FlashCellName;
		public string NewHLCellName;
		public Color ChangeUp, ChangeDown, ChangeZero, ChangeUndefined, ChangeHigh, ChangeLow;

		public static SDirectionRecord CreateDefault()
		{
			SDirectionRecord r=new SDirectionRecord();
			r.PaintCellName="All cells";
			r.FlashCellName="Symbol";
			r.NewHLCellName = "(none)";
			r.ChangeUp=Color.Green;
			r.ChangeDown=Color.Red;
			r.ChangeZero=Color.Black;
			r.ChangeUndefined=Color.Black;
			// High and low start as the up and down colors: green and red.
			r.ChangeHigh = r.ChangeUp;
			r.ChangeLow = r.ChangeDown;
			return r;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalReadAdapter adapter=new HierarchicalReadAdapter(formatter, stream);
			// Two layouts are accepted. If the next node is named PaintCellName, the values were
			// written one by one in an older layout. Otherwise a single NamedValues node is
			// expected, which is what Save writes.
			if (adapter.PeekNodeName() == "PaintCellName") // older version
			{
				PaintCellName=(string)adapter.Deserialize();
				FlashCellName=(string)adapter.Deserialize();
				// In the older layout the third name may be absent. Peeking first keeps the colors
				// that follow from being read into it, and an absent name defaults to "(none)".
				if (adapter.PeekNodeName() == "NewHLCellName") // introduced later
				{
					NewHLCellName = (string)adapter.Deserialize();
				}
				else
				{
					NewHLCellName ="(none)";
				}

				ChangeUp=(Color)adapter.Deserialize();
				ChangeDown=(Color)adapter.Deserialize();
				ChangeZero=(Color)adapter.Deserialize();
				ChangeUndefined=(Color)adapter.Deserialize();
				// The older layout has no high and low colors, so they copy the up and down
				// colors.
				ChangeHigh=ChangeUp;
				ChangeLow=ChangeDown;
			}
			else
			{
				NamedValues nV=(NamedValues)adapter.Deserialize();
				PaintCellName=(string)nV.Get("PaintCellName");
				FlashCellName=(string)nV.Get("FlashCellName");
				// NewHLCellName is optional in this layout too, while ChangeHigh and ChangeLow are
				// read unconditionally.
				if (nV.Contains("NewHLCellName")) // introduced later
				{
					NewHLCellName = (string)nV.Get("NewHLCellName");
				}
				else
				{
					NewHLCellName ="(none)";
				}

				ChangeUp=(Color)nV.Get("ChangeUp");
				ChangeDown=(Color)nV.Get("ChangeDown");
				ChangeZero=(Color)nV.Get("ChangeZero");
				ChangeUndefined=(Color)nV.Get("ChangeUndefined");
				ChangeHigh = (Color)nV.Get("ChangeHigh");
				ChangeLow = (Color)nV.Get("ChangeLow");
			}
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalWriteAdapter adapter=new HierarchicalWriteAdapter(formatter, stream);
			// All nine values go into one NamedValues node, so reloading takes the keyed branch of
			// Load.
			NamedValues nV=new NamedValues("Direction");
			nV.Add("PaintCellName", this.PaintCellName);
			nV.Add("FlashCellName", this.FlashCellName);
			nV.Add("NewHLCellName", this.NewHLCellName);
			nV.Add("ChangeUp", ChangeUp);
			nV.Add("ChangeDown", ChangeDown);
			nV.Add("ChangeZero", ChangeZero);
			nV.Add("ChangeUndefined", ChangeUndefined);
			nV.Add("ChangeHigh", ChangeHigh);
			nV.Add("ChangeLow", ChangeLow);
			adapter.Serialize(nV, "Direction");
			adapter.Flush();
		}
	}

	#endregion

	#region OptionSource KEYS_TEXT

	public struct SAlignment:ILoadSave
	{
		public EHorAlign HorAlign;
		public EVerAlign VerAlign;
		
		public SAlignment(EHorAlign horAlign, EVerAlign verAlign)
		{
			HorAlign=horAlign;
			VerAlign=verAlign;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalReadAdapter adapter=new HierarchicalReadAdapter(formatter, stream);
			// A first node not named HorAlign marks the older layout, where both alignments were
			// stored as plain ints and are cast to the enums here.
			if (adapter.PeekNodeName() != "HorAlign") // older version
			{
				int a=(int)adapter.Deserialize();
				int b=(int)adapter.Deserialize();
				HorAlign=(EHorAlign)a;
				VerAlign=(EVerAlign)b;
			}
			else
			{
				// The newer layout stores the enum values themselves under named nodes, matching
				// Save.
				HorAlign=(EHorAlign)adapter.Deserialize();
				VerAlign=(EVerAlign)adapter.Deserialize();
			}
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalWriteAdapter adapter=new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(HorAlign, "HorAlign");
			adapter.Serialize(VerAlign, "VerAlign");
			adapter.Flush();
		}
	}

	/// <summary>
	/// Alignment for each cell type. The four entries load and save in the order Alternate,
	/// Default, Title, Header, on one stream.
	/// </summary>
	public struct SAlignmentRecord:ILoadSave
	{
		public SAlignment Alternate;
		public SAlignment Default;
		public SAlignment Title;
		public SAlignment Header;

		public static SAlignmentRecord CreateDefault()
		{
			SAlignmentRecord rec=new SAlignmentRecord();
			rec.Alternate=new SAlignment(EHorAlign.Left, EVerAlign.Center);
			rec.Default=new SAlignment(EHorAlign.Left, EVerAlign.Center);
			rec.Title=new SAlignment(EHorAlign.Left, EVerAlign.Center);
			// Only headers default to right alignment; every entry is vertically centered.
			rec.Header=new SAlignment(EHorAlign.Right, EVerAlign.Center);
			return rec;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Alternate.Load(formatter, stream);
			Default.Load(formatter, stream);
			Title.Load(formatter, stream);
			Header.Load(formatter, stream);
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Alternate.Save(formatter, stream);
			Default.Save(formatter, stream);
			Title.Save(formatter, stream);
			Header.Save(formatter, stream);
		}

		/// <summary>
		/// Any cell type other than the four listed falls back to Default. Set, by contrast,
		/// ignores such types and changes nothing.
		/// </summary>
		internal SAlignment Get(ECellType cellType)
		{
			switch(cellType)
			{
				case ECellType.Alternate:	return Alternate;
				case ECellType.Default:		return  Default;
				case ECellType.Title:		return  Title;
				case ECellType.Header:		return Header;
				default:					return  Default;
			}
		}
		internal void Set(ECellType cellType, SAlignment val)
		{
			switch(cellType)
			{
				case ECellType.Alternate:	Alternate = val;	break;
				case ECellType.Default:		Default = val;		break;
				case ECellType.Title:		Title = val;		break;
				case ECellType.Header:		Header = val;		break;
			}
		}
	}

	#endregion

	#region OptionSource KEYS_COLORS

	/// <summary>
	/// Foreground and background pair. Load reads Fg then Bg, as Save writes them.
	/// </summary>
	public struct SColorPair:ILoadSave
	{
		public Color Fg;
		public Color Bg;
		
		public SColorPair(Color fgColor, Color bgColor)
		{
			Fg=fgColor;
			Bg=bgColor;
		}
		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalReadAdapter adapter=new HierarchicalReadAdapter(formatter, stream);
			Fg=(Color)adapter.Deserialize();
			Bg=(Color)adapter.Deserialize();
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			HierarchicalWriteAdapter adapter=new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(Fg, "Fg");
			adapter.Serialize(Bg, "Bg");
			adapter.Flush();
		}
	}
	/// <summary>
	/// Same four-way layout and fixed load and save order as SAlignmentRecord. It has no
	/// CreateDefault, so a new value holds default(Color) in every slot.
	/// </summary>
	public struct SColorPairRecord:ILoadSave
	{
		public SColorPair Alternate;
		public SColorPair Default;
		public SColorPair Title;
		public SColorPair Header;

		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Alternate.Load(formatter, stream);
			Default.Load(formatter, stream);
			Title.Load(formatter, stream);
			Header.Load(formatter, stream);
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Alternate.Save(formatter, stream);
			Default.Save(formatter, stream);
			Title.Save(formatter, stream);
			Header.Save(formatter, stream);
		}

		/// <summary>
		/// Unlisted cell types read Default here and are ignored by Set.
		/// </summary>
		internal SColorPair Get(ECellType cellType)
		{
			switch(cellType)
			{
				case ECellType.Alternate:	return Alternate;
				case ECellType.Default:		return  Default;
				case ECellType.Title:		return  Title;
				case ECellType.Header:		return Header;
				default:					return  Default;
			}
		}
		internal void Set(ECellType cellType, SColorPair val)
		{
			switch(cellType)
			{
				case ECellType.Alternate:	Alternate = val;	break;
				case ECellType.Default:		Default = val;		break;
				case ECellType.Title:		Title = val;		break;
				case ECellType.Header:		Header = val;		break;
			}
		}
	}

	/// <summary>
	/// Pairs the normal and selected color sets. Normal is always loaded and saved before Selected.
	/// </summary>
	public struct SColorPairRecord2:ILoadSave
	{
		public SColorPairRecord Normal;
		public SColorPairRecord Selected;

		public void Load(System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Normal.Load(formatter, stream);
			Selected.Load(formatter, stream);
		}
		public void Save( System.Runtime.Serialization.IFormatter formatter,
			System.IO.Stream stream)
		{
			Normal.Save(formatter, stream);
			Selected.Save(formatter, stream);
		}
		/// <summary>
		/// In both Get and Set, false selects Normal and true selects Selected.
		/// </summary>
		internal SColorPairRecord Get(bool isSelected)
		{
			if(!isSelected)	return Normal;
			else			return  Selected;
		}
		internal void Set(bool isSelected, SColorPairRecord val)
		{
			if(isSelected)	Selected = val;
			else			Normal = val;
		}
	}

	#endregion

	#endregion
}
