using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.RssReader;
using FontRecord = DalleZo.Avalanche.QuotesPlugIn.FontRecord;
using BorderKitRecord2 = DalleZo.Avalanche.QuotesPlugIn.BorderKitRecord2;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// A named grid theme: colours, fonts, borders, grid lines, direction colouring and row banding.
	/// It owns its font and border records; the struct records are copied by assignment.
	/// </summary>
	public class ThemeRecord : IDisposable, INamedLoadSave
	{
		public SGridLinesRecord GridLines;
		public SDirectionRecord Direction;
		public SColorPairRecord2 ColorPairs;
		private int myTrailingEmptyRowsCount = 2;
		/// <summary>
		/// Rows per band of alternating colours; 0 or less turns banding off.
		/// </summary>
		private int myAltCount = -1;
		private FontRecord myFonts = new FontRecord();
		private BorderKitRecord2 myBorders = new BorderKitRecord2();
		private string myName = "";

		public ThemeRecord()
		{
			GridLines = SGridLinesRecord.CreateDefault();
			Direction = SDirectionRecord.CreateDefault();
		}

		/// <summary>
		/// Fonts and borders are cloned through their setters, so the copy owns its own.
		/// </summary>
		public ThemeRecord(ThemeRecord other)
		{
			GridLines = other.GridLines;
			Direction = other.Direction;
			ColorPairs = other.ColorPairs;
			TrailingEmptyRowsCount = other.TrailingEmptyRowsCount;
			AltCount = other.AltCount;
			Fonts = other.Fonts;
			Borders = other.Borders;
			Name = other.Name;
		}

		public ThemeRecord Clone()
		{
			return new ThemeRecord(this);
		}

		public void Dispose()
		{
			myFonts.Dispose();
			myBorders.Dispose();
		}

		#region Properties
		public int TrailingEmptyRowsCount
		{
			get { return myTrailingEmptyRowsCount; }
			set { myTrailingEmptyRowsCount = value; }
		}

		public int AltCount
		{
			get { return myAltCount; }
			set { myAltCount = value; }
		}

		public FontRecord Fonts
		{
			get { return myFonts; }
			set { Param.NotNull(value); FontRecord clone = value.Clone(); myFonts.Dispose(); myFonts = clone; }
		}

		public BorderKitRecord2 Borders
		{
			get { return myBorders; }
			set { Param.NotNull(value); BorderKitRecord2 clone = value.Clone(); myBorders.Dispose(); myBorders = clone; }
		}

		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}
		#endregion

		#region Cell kits
		/// <summary>
		/// Builds the drawing kit of one cell type in one selection state from the theme's font,
		/// colours and border. The records' cell types list the same members in the same order.
		/// </summary>
		private CellKit CreateCellKit(RssReader.ECellType cellType, bool isSelected)
		{
			QuotesPlugIn.ECellType type = (QuotesPlugIn.ECellType)cellType;
			CellKit kit = new CellKit();
			kit.UniFont = Fonts.Get(type);
			kit.ForeColor = ColorPairs.Get(isSelected).Get(cellType).Fg;
			kit.BackColor = ColorPairs.Get(isSelected).Get(cellType).Bg;
			kit.Border = Borders.Get(isSelected).Get(type);
			kit.Spacing = new Size(2, 0);
			return kit;
		}

		public CellKitPair CreateCellKitPair(ECellType cellType)
		{
			return CreateCellKitPair((RssReader.ECellType)cellType);
		}

		/// <summary>
		/// The pair copies both kits, which are disposed here. The RSS item grid's themes are
		/// records of this class too.
		/// </summary>
		public CellKitPair CreateCellKitPair(RssReader.ECellType cellType)
		{
			CellKit normal = CreateCellKit(cellType, false);
			CellKit selected = CreateCellKit(cellType, true);
			CellKitPair pair = new CellKitPair(normal, selected);
			normal.Dispose();
			selected.Dispose();
			return pair;
		}
		#endregion

		#region ILoadSave Members
		/// <summary>
		/// Reads the items in the order Save writes them. The name is not part of the stream:
		/// LoadSaveSerializer stores it with the record.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			GridLines.Load(formatter, stream);
			Direction.Load(formatter, stream);
			ColorPairs.Load(formatter, stream);
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			TrailingEmptyRowsCount = (int)adapter.Deserialize();
			AltCount = (int)adapter.Deserialize();
			myFonts.Load(formatter, stream);
			myBorders.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			GridLines.Save(formatter, stream);
			Direction.Save(formatter, stream);
			ColorPairs.Save(formatter, stream);
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(TrailingEmptyRowsCount, "TrailingEmptyRowCount");
			adapter.Serialize(AltCount, "AltCount");
			adapter.Flush();
			myFonts.Save(formatter, stream);
			myBorders.Save(formatter, stream);
		}
		#endregion
	}
}
