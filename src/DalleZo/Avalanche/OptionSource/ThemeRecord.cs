/*
 * Holds the styling for a grid theme, with one slot for each cell type: alternate, default, title
 * and header. FontRecord keeps fonts, BorderKitRecord keeps border kits, and BorderKitRecord2
 * pairs a normal border record with a selected one. ThemeRecord combines these with alignment,
 * grid lines, scroll bars, direction, colour pairs, simulation settings and option settings. The
 * border, border-pair and font setters clone what they are given and dispose what they replace, so
 * callers keep ownership of their own objects. Each Load reads its members in exactly the order
 * the matching Save writes them, and ThemeRecord turns the records into CellKit objects for each
 * cell type and selection state.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// One UniFont per cell type. Each slot starts as a new UniFont rather than null, so Get has an
	/// object to return before anything is loaded.
	/// </summary>
	public class FontRecord : IDisposable, ILoadSave
	{
		private UniFont myAlternate = new UniFont();
		private UniFont myDefault = new UniFont();
		private UniFont myTitle = new UniFont();
		private UniFont myHeader = new UniFont();
		
		public FontRecord()
		{
		}

		/// <summary>
		/// The clone keeps its own UniFont objects and takes only the settings, through SetFont, so
		/// disposing this record does not dispose the clone's font objects.
		/// </summary>
		public FontRecord Clone()
		{
			FontRecord clone = new FontRecord();
			clone.Alternate.SetFont(this.Alternate);
			clone.Default.SetFont(this.Default);
			clone.Title.SetFont(this.Title);
			clone.Header.SetFont(this.Header);
			return clone;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myAlternate != null) myAlternate.Dispose();
			if (myDefault != null) myDefault.Dispose();
			if (myTitle != null) myTitle.Dispose();
			if (myHeader != null) myHeader.Dispose();
		}

		#endregion

		public UniFont Alternate { get { return myAlternate; } }
		public UniFont Default { get { return myDefault; } }
		public UniFont Title { get { return myTitle; } }
		public UniFont Header { get { return myHeader; } }

		/// <summary>
		/// Any cell type outside the four named ones falls back to the Default font.
		/// </summary>
		internal UniFont Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate: return Alternate;
				case ECellType.Default: return Default;
				case ECellType.Title: return Title;
				case ECellType.Header: return Header;
				default: return Default;
			}
		}
		
		/// <summary>
		/// The value is copied into the existing font object rather than stored. A cell type
		/// outside the four named ones is ignored without error.
		/// </summary>
		internal void Set(ECellType cellType, UniFont val)
		{
			switch (cellType)
			{
				case ECellType.Alternate: Alternate.SetFont(val); break;
				case ECellType.Default: Default.SetFont(val); break;
				case ECellType.Title: Title.SetFont(val); break;
				case ECellType.Header: Header.SetFont(val); break;
			}
		}

		#region ILoadSave Members

		/// <summary>
		/// Two stream layouts are accepted. If the next object is a NamedValues, the font comes
		/// from its FamilyName, Size and Style entries. Otherwise that object must be the family
		/// name, followed by two more objects: a float em size and an int style. For example, a
		/// string "Arial" consumes two further objects, such as 9f and 1, giving Arial 9pt with
		/// style value 1.
		/// </summary>
		private UniFont loadFont(IFormatter formatter, Stream stream)
		{
			object o = formatter.Deserialize(stream);
			var namedValues = o as NamedValues;
			if (namedValues == null)
			{
				string name = (string) o;
				float emSize = (float) formatter.Deserialize(stream);
				int style = (int) formatter.Deserialize(stream);
				return new UniFont(name, emSize, (FontStyle) style);
			}
			else
			{
				string familyName = namedValues.GetString("FamilyName");
				float size = namedValues.GetFloat("Size");
				var style = (FontStyle)namedValues["Style"];
				return new UniFont(familyName, size, style);
			}
		}

		/// <summary>
		/// Only the NamedValues layout is written, so a record read from the three-value layout is
		/// stored in named form the next time it is saved.
		/// </summary>
		private void saveFont(IFormatter formatter, Stream stream, UniFont font)
		{
			var namedValues = new NamedValues("FontInfo");
			namedValues["FamilyName"] = font.FamilyName;
			namedValues["Size"] = font.Size;
			namedValues["Style"] = font.Style;
			formatter.Serialize(stream, namedValues);
		}

		/// <summary>
		/// The slot order must match Save. Each old font is disposed before its replacement is
		/// read.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			if (myAlternate != null) myAlternate.Dispose();
			myAlternate = loadFont(formatter, stream);

			if (myDefault != null) myDefault.Dispose();
			myDefault = loadFont(formatter, stream);

			if (myTitle != null) myTitle.Dispose();
			myTitle = loadFont(formatter, stream);

			if (myHeader != null) myHeader.Dispose();
			myHeader = loadFont(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			saveFont(formatter, stream, this.Alternate);
			saveFont(formatter, stream, this.Default);
			saveFont(formatter, stream, this.Title);
			saveFont(formatter, stream, this.Header);
		}

		#endregion
	}

	/// <summary>
	/// Unlike FontRecord, the slots start null, so Get can return null until a kit is set or
	/// loaded.
	/// </summary>
	public class BorderKitRecord : IDisposable, ILoadSave
	{
		private IBorderKit myAlternate = null;
		private IBorderKit myDefault = null;
		private IBorderKit myTitle = null;
		private IBorderKit myHeader = null;
		
		public BorderKitRecord()
		{
		}

		/// <summary>
		/// Works through the setters, so each border kit is cloned. Slots that are still null stay
		/// null in the clone.
		/// </summary>
		public BorderKitRecord Clone()
		{
			BorderKitRecord clone = new BorderKitRecord();
			if (this.Alternate != null) clone.Alternate = this.Alternate;
			if (this.Default != null) clone.Default = this.Default;
			if (this.Title != null) clone.Title = this.Title;
			if (this.Header != null) clone.Header = this.Header;
			return clone;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myAlternate != null) myAlternate.Dispose();
			if (myDefault != null) myDefault.Dispose();
			if (myTitle != null) myTitle.Dispose();
			if (myHeader != null) myHeader.Dispose();
		}

		#endregion

		/// <summary>
		/// Rejects null and stores a clone, so the caller's kit is never held by this record. The
		/// previous kit is disposed before it is replaced.
		/// </summary>
		public IBorderKit Alternate
		{
			get	{ return myAlternate; }
			set
			{
				Param.NotNull(value);
				if (myAlternate != null) myAlternate.Dispose();
				myAlternate = value.Clone();
			}
		}

		public IBorderKit Default
		{
			get	{ return myDefault; }
			set
			{
				Param.NotNull(value);
				if (myDefault != null) myDefault.Dispose();
				myDefault = value.Clone();
			}
		}
		
		public IBorderKit Title
		{
			get	{ return myTitle; }
			set
			{
				Param.NotNull(value);
				if (myTitle != null) myTitle.Dispose();
				myTitle = value.Clone();
			}
		}

		public IBorderKit Header
		{
			get	{ return myHeader; }
			set
			{
				Param.NotNull(value);
				if (myHeader != null) myHeader.Dispose();
				myHeader = value.Clone();
			}
		}

		/// <summary>
		/// Any cell type outside the four named ones falls back to the Default kit, which may still
		/// be null.
		/// </summary>
		internal IBorderKit Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate: return Alternate;
				case ECellType.Default: return Default;
				case ECellType.Title: return Title;
				case ECellType.Header: return Header;
				default: return Default;
			}
		}
		
		/// <summary>
		/// Goes through the property setters, so val is cloned and must not be null.
		/// </summary>
		internal void Set(ECellType cellType, IBorderKit val)
		{
			switch (cellType)
			{
				case ECellType.Alternate: Alternate = val; break;
				case ECellType.Default: Default = val; break;
				case ECellType.Title: Title = val; break;
				case ECellType.Header: Header = val; break;
			}
		}

		#region ILoadSave Members

		/// <summary>
		/// Reads the four kits in the same order Save writes them, through one LoadSaveSerializer
		/// on the shared stream. Each loaded object is cast to IBorderKit, so an entry of another
		/// type throws InvalidCastException.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			using (LoadSaveSerializer serializer = new LoadSaveSerializer(formatter, stream))
			{
				if (myAlternate != null) myAlternate.Dispose();
				myAlternate = (IBorderKit) serializer.Load();
				
				if (myDefault != null) myDefault.Dispose();
				myDefault = (IBorderKit) serializer.Load();
				
				if (myTitle != null) myTitle.Dispose();
				myTitle = (IBorderKit) serializer.Load();

				if (myHeader != null) myHeader.Dispose();
				myHeader = (IBorderKit) serializer.Load();
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			using (LoadSaveSerializer serializer = new LoadSaveSerializer(formatter, stream))
			{
				serializer.Save(this.Alternate);
				serializer.Save(this.Default);
				serializer.Save(this.Title);
				serializer.Save(this.Header);
			}
		}

		#endregion
	}

	/// <summary>
	/// Holds border kits for normal and selected cells. Both records are created empty in the
	/// constructor, so Load can fill them in place.
	/// </summary>
	public class BorderKitRecord2 : IDisposable, ILoadSave
	{
		private BorderKitRecord myNormal;
		private BorderKitRecord mySelected;
		
		public BorderKitRecord2()
		{
			myNormal = new BorderKitRecord();
			mySelected = new BorderKitRecord();
		}

		/// <summary>
		/// The new instance's empty records are disposed by the setters and replaced with clones of
		/// this instance's records.
		/// </summary>
		public BorderKitRecord2 Clone()
		{
			BorderKitRecord2 clone = new BorderKitRecord2();
			clone.Normal = this.Normal;
			clone.Selected = this.Selected;
			return clone;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myNormal != null) myNormal.Dispose();
			if (mySelected != null) mySelected.Dispose();
		}

		#endregion

		public BorderKitRecord Normal
		{
			get	{ return myNormal; }
			set
			{
				Param.NotNull(value);
				if (myNormal != null) myNormal.Dispose();
				myNormal = value.Clone();
			}
		}

		public BorderKitRecord Selected
		{
			get	{ return mySelected; }
			set
			{
				Param.NotNull(value);
				if (mySelected != null) mySelected.Dispose();
				mySelected = value.Clone();
			}
		}

		/// <summary>
		/// True selects the Selected record; false selects the Normal record.
		/// </summary>
		internal BorderKitRecord Get(bool isSelected)
		{
			if (isSelected)
				return Selected;
			else
				return Normal;
		}
		
		internal void Set(bool isSelected, BorderKitRecord val)
		{
			if (isSelected)
				Selected = val;
			else
				Normal = val;
		}

		#region ILoadSave Members

		/// <summary>
		/// Normal is read before Selected, matching Save.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			myNormal.Load(formatter, stream);
			mySelected.Load(formatter, stream);
			// Only the normal header's type is checked. When it is a BorderKitGradient, both
			// header kits are replaced: the normal one with BorderKitHeader(false) and the
			// selected one with BorderKitHeader(true).
			if (myNormal.Header is BorderKitGradient)
			{
				myNormal.Header.Dispose();
				myNormal.Header = new BorderKitHeader(false);
				mySelected.Header.Dispose();
				mySelected.Header = new BorderKitHeader(true);
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			myNormal.Save(formatter, stream);
			mySelected.Save(formatter, stream);
		}

		#endregion
	}

	/// <summary>
	/// Alignment, grid lines, scroll bars, direction and colour pairs are public fields that are
	/// loaded and saved in place. Fonts, borders, simulation settings and option settings sit
	/// behind setters that manage disposal.
	/// </summary>
	public class ThemeRecord : IDisposable, INamedLoadSave, ILoadSave
	{
		public SAlignmentRecord Alignment;
		public SGridLinesRecord GridLines;
		public SScrollBarsRecord ScrollBars;
		public SDirectionRecord Direction;
		public SColorPairRecord2 ColorPairs;
		/// <summary>
		/// Starting values are two trailing empty rows and an AltCount of -1. Load overwrites both.
		/// </summary>
		private int myTrailingEmptyRowsCount = 2;
		private int myAltCount = -1;
		private FontRecord myFonts;
		private BorderKitRecord2 myBorders;

		/// <summary>
		/// UseEditableCellBgColor and ZeroLine start true. EditableCellBgColor stays at the default
		/// Color until it is loaded or set.
		/// </summary>
		public ThemeRecord()
		{
			Alignment = SAlignmentRecord.CreateDefault();
			GridLines = SGridLinesRecord.CreateDefault();
			ScrollBars = SScrollBarsRecord.CreateDefault();
			Direction = SDirectionRecord.CreateDefault();
			myFonts = new FontRecord();
			myBorders = new BorderKitRecord2();
			mySimulationGrid = GridProperties.CreateDefault();
			mySimulationChart = ChartProperties.CreateDefault();
			OSOptions = new OSOptions();
			myUseEditableCellBgColor = true;
			myZeroLine = true;
		}

		/// <summary>
		/// Font and border records are cloned through their setters, and the simulation grid and
		/// chart are cloned here, so each theme owns its own fonts. The setters for these two also
		/// dereference the current field, which is still null here.
		/// </summary>
		public ThemeRecord(ThemeRecord other)
		{
			Alignment = other.Alignment;
			GridLines = other.GridLines;
			ScrollBars = other.ScrollBars;
			Direction = other.Direction;
			ColorPairs = other.ColorPairs;
			TrailingEmptyRowsCount = other.TrailingEmptyRowsCount;
			AltCount = other.AltCount;
			Fonts = other.Fonts;
			Borders = other.Borders;
			SimulationGrid = other.SimulationGrid.Clone();
			SimulationChart = other.SimulationChart.Clone();
			// OSOptions is built through its copy constructor, so the copy has its own instance to
			// dispose.
			OSOptions = new OSOptions(other.OSOptions);
			EditableCellBgColor = other.EditableCellBgColor;
			UseEditableCellBgColor = other.UseEditableCellBgColor;
			ZeroLine = other.ZeroLine;
			Name = other.Name;
		}

		public ThemeRecord Clone()
		{
			return new ThemeRecord(this);
		}

		#region IDisposable Members

		/// <summary>
		/// Simulation grid and chart are disposed without a null check because both constructors
		/// assign them.
		/// </summary>
		public void Dispose()
		{
			if (myFonts != null) myFonts.Dispose();
			if (myBorders != null) myBorders.Dispose();
			mySimulationGrid.Dispose();
			mySimulationChart.Dispose();
            if (myOSOptions != null) myOSOptions.Dispose();
		}

		#endregion

		public int TrailingEmptyRowsCount
		{
			get	{ return myTrailingEmptyRowsCount; }
			set	{ myTrailingEmptyRowsCount = value; }
		}

		public int AltCount
		{
			get	{ return myAltCount; }
			set { myAltCount = value; }
		}

		/// <summary>
		/// The clone is taken before the current record is disposed. Assigning Fonts from this same
		/// theme therefore copies live fonts and only then releases the old ones.
		/// </summary>
		public FontRecord Fonts
		{
			get	{ return myFonts; }
			set
			{
				Param.NotNull(value);
				var clone = value.Clone();
				if (myFonts != null) myFonts.Dispose();
				myFonts = clone;
			}
		}

		public BorderKitRecord2 Borders
		{
			get	{ return myBorders; }
			set
			{
				Param.NotNull(value);
				if (myBorders != null) myBorders.Dispose();
				myBorders = value.Clone();
			}
		}

		
		#region ILoadSave Members

		/// <summary>
		/// The read order must mirror Save: five field records, two counts, fonts, borders, the
		/// simulation page, OS options, then the editable-cell colour and two flags. Fonts and
		/// borders load into the existing records rather than new ones.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			Alignment.Load(formatter, stream);
			GridLines.Load(formatter, stream);
			ScrollBars.Load(formatter, stream);
			Direction.Load(formatter, stream);
			ColorPairs.Load(formatter, stream);
			
			// The two counts are read through the adapter that matches HierarchicalWriteAdapter in
			// Save, not straight from the formatter.
			var adapter = new HierarchicalReadAdapter(formatter, stream);
			TrailingEmptyRowsCount = (int)adapter.Deserialize();
			AltCount = (int)adapter.Deserialize();
			
			Fonts.Load(formatter, stream);
			Borders.Load(formatter, stream);

			// Grid and chart arrive together in one NamedValues keyed SimulationGrid and
			// SimulationChart. The setters dispose the current objects unless Equals reports them
			// equal.
			NamedValues simulationPage = (NamedValues) formatter.Deserialize(stream);
			SimulationGrid = (GridProperties) simulationPage.Get("SimulationGrid");
			SimulationChart = (ChartProperties) simulationPage.Get("SimulationChart");

            // If reading the option settings throws any exception, a default OSOptions is used
            // instead.
            try
            {
                OSOptions = new OSOptions(formatter, stream);
            }
            catch (Exception)
            {
                OSOptions = new OSOptions();
            }

			// If any of the last three values fails to read, all three take defaults. For example,
			// if the colour reads but ZeroLine throws, the colour is still reset to ARGB
			// 245,245,245 and both flags become true.
			try
			{
				EditableCellBgColor = (Color) formatter.Deserialize(stream);
				UseEditableCellBgColor = (bool) formatter.Deserialize(stream);
				ZeroLine = (bool) formatter.Deserialize(stream);
			}
			catch (Exception)
			{
				EditableCellBgColor = Color.FromArgb(245, 245, 245);
				UseEditableCellBgColor = true;
				ZeroLine = true;
			}
            // Runs after every load, so saved header colours are always replaced by system
            // colours.
            FixValues();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Alignment.Save(formatter, stream);
			GridLines.Save(formatter, stream);
			ScrollBars.Save(formatter, stream);
			Direction.Save(formatter, stream);
			ColorPairs.Save(formatter, stream);
			
			// Flush finishes the adapter's output before the fonts are written to the same stream,
			// keeping it aligned with the read side.
			var adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(TrailingEmptyRowsCount, "TrailingEmptyRowCount");
			adapter.Serialize(AltCount, "AltCount");
			adapter.Flush();
			
			Fonts.Save(formatter, stream);
			Borders.Save(formatter, stream);

			NamedValues simulationPage = new NamedValues("SimulationPage");
			simulationPage.Add("SimulationGrid", mySimulationGrid);
			simulationPage.Add("SimulationChart", mySimulationChart);
			formatter.Serialize(stream, simulationPage);
            this.OSOptions.Serialize(formatter, stream);
		    formatter.Serialize(stream, myEditableCellBgColor);
			formatter.Serialize(stream, myUseEditableCellBgColor);
			formatter.Serialize(stream, myZeroLine);
		}
		#endregion

		/// <summary>
		/// The font comes by cell type. Colours and border come first by selection state, then by
		/// cell type. Alignment comes by cell type alone, and spacing is fixed at 2 by 0.
		/// </summary>
		public CellKit CreateCellKit(ECellType cellType, bool isSelected)
		{
			CellKit kit = new CellKit();
			kit.UniFont = this.Fonts.Get(cellType);
			kit.ForeColor = this.ColorPairs.Get(isSelected).Get(cellType).Fg;
			kit.BackColor = this.ColorPairs.Get(isSelected).Get(cellType).Bg;
			kit.Border = this.Borders.Get(isSelected).Get(cellType);
			kit.HorizontalAlignment = this.Alignment.Get(cellType).HorAlign;
			kit.VerticalAlignment = this.Alignment.Get(cellType).VerAlign;
			kit.Spacing = new Size(2, 0);

			return kit;
		}

		/// <summary>
		/// Builds the unselected and selected kits, wraps them in a CellKitPair, then disposes the
		/// two temporary kits.
		/// </summary>
		public CellKitPair CreateCellKitPair(ECellType cellType)
		{
			CellKit normal = CreateCellKit(cellType, false);
			CellKit selected = CreateCellKit(cellType, true);
			CellKitPair pair = new CellKitPair(normal, selected);
			normal.Dispose();
			selected.Dispose();
			return pair;
		}

		/// <summary>
		/// When the flag is off this is the same as CreateCellKit. When it is on, only unselected
		/// cells get EditableCellBgColor as background; selected cells keep the colour-pair
		/// background. For example, with the flag true and isSelected false, BackColor is
		/// EditableCellBgColor.
		/// </summary>
		public CellKit CreateEditableCellKit(ECellType cellType, bool isSelected)
		{
			if (!myUseEditableCellBgColor)
			{
			    return CreateCellKit(cellType, isSelected);
			}
			CellKit kit = new CellKit();
			kit.UniFont = this.Fonts.Get(cellType);
			kit.ForeColor = this.ColorPairs.Get(isSelected).Get(cellType).Fg;
			kit.BackColor = isSelected
			                	? this.ColorPairs.Get(isSelected).Get(cellType).Bg
			                	: myEditableCellBgColor;
			kit.Border = this.Borders.Get(isSelected).Get(cellType);
			kit.HorizontalAlignment = this.Alignment.Get(cellType).HorAlign;
			kit.VerticalAlignment = this.Alignment.Get(cellType).VerAlign;
			kit.Spacing = new Size(2, 0);

			return kit;
		}

		/// <summary>
		/// Same as CreateCellKitPair, but built from the editable-cell kits.
		/// </summary>
		public CellKitPair CreateEditableCellKitPair(ECellType cellType)
		{
			CellKit normal = CreateEditableCellKit(cellType, false);
			CellKit selected = CreateEditableCellKit(cellType, true);
			CellKitPair pair = new CellKitPair(normal, selected);
			normal.Dispose();
			selected.Dispose();
			return pair;
		}

		#region INamedLoadSave Members
		
		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}

		private string myName = "";
		#endregion

		/// <summary>
		/// Header colours are the only values adjusted here.
		/// </summary>
		public void FixValues()
		{
			AdjustHeaderColorScheme();
		}

		/// <summary>
		/// Normal and selected headers both get the system control background and control text
		/// colours, whatever the theme or the stream held.
		/// </summary>
		private void AdjustHeaderColorScheme()
		{
			this.ColorPairs.Selected.Header.Bg = this.ColorPairs.Normal.Header.Bg
				= System.Drawing.SystemColors.Control;

			this.ColorPairs.Selected.Header.Fg = this.ColorPairs.Normal.Header.Fg
				= System.Drawing.SystemColors.ControlText;
		}

		#region Simulation page parameters

		private GridProperties mySimulationGrid;
		public GridProperties SimulationGrid
		{
			get	{ return mySimulationGrid; }
			set
			{
				// When Equals reports the value equal to the current grid, nothing is disposed or
				// replaced. Otherwise the old grid is disposed and the value is stored without
				// cloning, so this theme takes ownership of it.
				if (mySimulationGrid.Equals(value)) return;
				mySimulationGrid.Dispose();
				mySimulationGrid = value;
			}
		}

		private ChartProperties mySimulationChart;
		public ChartProperties SimulationChart
		{
			get	{ return mySimulationChart; }
			set
			{
				// Same rule as SimulationGrid: an equal value is ignored, and otherwise the old
				// chart is disposed and the value is owned from then on.
				if (mySimulationChart.Equals(value)) return;
				mySimulationChart.Dispose();
				mySimulationChart = value;
			}
		}

		private bool myZeroLine;
		public bool ZeroLine
		{
			get	{ return myZeroLine; }
			set	{ myZeroLine = value; }
		}
        
		#endregion

		#region Option source page parameters

		private OSOptions myOSOptions;
		public OSOptions OSOptions
		{
			get	{ return myOSOptions; }
			set
			{
				// The null check lets the constructors make the first assignment. Later an equal
				// value is ignored, and otherwise the old options are disposed and the value is
				// stored uncloned.
				if (myOSOptions != null)
				{
					if (myOSOptions.Equals(value)) return;
					myOSOptions.Dispose();
				}
				myOSOptions = value;
            }
		}

		private Color myEditableCellBgColor;
		public Color EditableCellBgColor
		{
			get	{ return myEditableCellBgColor; }
			set { myEditableCellBgColor = value; }
		}

		private bool myUseEditableCellBgColor;
		public bool UseEditableCellBgColor
		{
			get	{ return myUseEditableCellBgColor; }
			set { myUseEditableCellBgColor = value; }
		}

		#endregion
	}
}
