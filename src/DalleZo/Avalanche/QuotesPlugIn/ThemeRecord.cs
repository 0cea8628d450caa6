/*
 * Gathers every setting of a cell-drawing theme: alignment, grid lines, scroll bars, direction,
 * color pairs, fonts, borders, trailing empty rows, AltCount, a bid/ask color, and splitter width
 * and color. Load and Save stream these sections in one fixed order, and each must mirror the
 * other. The last three values are optional on load, so shorter streams still read. CreateCellKit
 * combines the settings for one cell type and selection state into a CellKit.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;

using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;


namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class ThemeRecord : IDisposable, INamedLoadSave
	{
		private int						myTrailingEmptyRowsCount = 2;
		private int						myAltCount = -1;
		private FontRecord				myFonts;
		private BorderKitRecord2		myBorders;
		private Color					myLessCurrentBidAskColor = Color.Orange;
		private int						mySplitterWidth = 3;
		private Color					mySplitterColor = Color.White;

		/// <summary>
		/// The default constructor fills these four from CreateDefault but leaves ColorPairs at its
		/// default value.
		/// </summary>
		public SAlignmentRecord			Alignment;
		public SGridLinesRecord			GridLines;
		public SScrollBarsRecord		ScrollBars;
		public SDirectionRecord			Direction;
		public SColorPairRecord2		ColorPairs;
		
		public ThemeRecord()
		{
			Alignment = SAlignmentRecord.CreateDefault();
			GridLines = SGridLinesRecord.CreateDefault();
			ScrollBars = SScrollBarsRecord.CreateDefault();
			Direction = SDirectionRecord.CreateDefault();
			myFonts = new FontRecord();
			myBorders = new BorderKitRecord2();
		}

		/// <summary>
		/// Fonts and Borders go through their setters, so the new theme owns its own clones instead
		/// of sharing them with other.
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
			LessCurrentBidAskColor = other.LessCurrentBidAskColor;
			SplitterWidth = other.SplitterWidth;
			SplitterColor = other.SplitterColor;
			Name = other.Name;
		}

		public ThemeRecord Clone()
		{
			return new ThemeRecord(this);
		}

		public void Dispose()
		{
			if (myFonts!=null) myFonts.Dispose();
			if (myBorders!=null) myBorders.Dispose();
		}
		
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
			// The clone is taken before the old fonts are disposed.
			set { Param.NotNull(value); FontRecord cln = value.Clone(); if (myFonts!=null) myFonts.Dispose(); myFonts = cln; }
		}

		public BorderKitRecord2 Borders
		{
			get { return myBorders; }
			set { Param.NotNull(value); if (myBorders!=null) myBorders.Dispose(); myBorders = value.Clone(); }
		}

		public Color LessCurrentBidAskColor
		{
			get { return myLessCurrentBidAskColor; }
			set { myLessCurrentBidAskColor = value; }
		}

		public int SplitterWidth
		{
			get { return mySplitterWidth; }
			set { mySplitterWidth = value; }
		}

		public Color SplitterColor
		{
			get { return mySplitterColor; }
			set { mySplitterColor = value; }
		}

		#region Load and Save
		public void Load(IFormatter formatter, Stream stream)
		{
			Alignment.Load(formatter, stream);
			GridLines.Load(formatter, stream);
			ScrollBars.Load(formatter, stream);
			Direction.Load(formatter, stream);
			ColorPairs.Load(formatter, stream);
			// The two counts are read in the order Save wrote them, after the color pairs and
			// before the fonts.
			HierarchicalReadAdapter rd = new HierarchicalReadAdapter(formatter, stream);
			TrailingEmptyRowsCount = (int)rd.Deserialize();
			AltCount = (int)rd.Deserialize();
			Fonts.Load(formatter, stream);
			Borders.Load(formatter, stream);
			try
			{
				// Defaults are set first, so a stream that ends early, or any read failure
				// swallowed by the catch, leaves these three at orange, 3 and white.
				LessCurrentBidAskColor = Color.Orange;
				SplitterWidth = 3;
				SplitterColor = Color.White;
				LessCurrentBidAskColor = (Color)formatter.Deserialize(stream);
				// Splitter values are read only while bytes remain after the color.
				if (stream.Length>stream.Position)
				{
					SplitterWidth = (int)formatter.Deserialize(stream);
					SplitterColor = (Color)formatter.Deserialize(stream);
				}
			}
			catch
			{
			}
			// Runs after every load, so header colors stored in the stream never survive.
			FixValues();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Alignment.Save(formatter, stream);
			GridLines.Save(formatter, stream);
			ScrollBars.Save(formatter, stream);
			Direction.Save(formatter, stream);
			ColorPairs.Save(formatter, stream);
			HierarchicalWriteAdapter wr = new HierarchicalWriteAdapter(formatter, stream);
			wr.Serialize(TrailingEmptyRowsCount, "TrailingEmptyRowCount");
			wr.Serialize(AltCount, "AltCount");
			// Flushed before Fonts and Borders write straight to the stream, keeping their data
			// after the counts.
			wr.Flush();
			Fonts.Save(formatter, stream);
			Borders.Save(formatter, stream);
			formatter.Serialize(stream, LessCurrentBidAskColor);
			formatter.Serialize(stream, SplitterWidth);
			formatter.Serialize(stream, SplitterColor);
		}
		#endregion
		
		/// <summary>
		/// Font, border, colors and alignment come from the section for cellType, with colors and
		/// border also chosen by isSelected; spacing is fixed at 2 by 0.
		/// </summary>
		public CellKit CreateCellKit(ECellType cellType, bool isSelected)
		{
			CellKit result = new CellKit();
			result.UniFont = Fonts.Get(cellType);
			result.ForeColor = ColorPairs.Get(isSelected).Get(cellType).Fg;
			result.BackColor = ColorPairs.Get(isSelected).Get(cellType).Bg;
			result.Border = Borders.Get(isSelected).Get(cellType);
			result.HorizontalAlignment = Alignment.Get(cellType).HorAlign;
			result.VerticalAlignment = Alignment.Get(cellType).VerAlign;
			result.Spacing = new Size(2, 0);
			return result;
		}

		/// <summary>
		/// Builds both states for one cell type, then disposes the two intermediate kits once
		/// CellKitPair is constructed.
		/// </summary>
		public CellKitPair CreateCellKitPair(ECellType cellType)
		{
			CellKit normal = CreateCellKit(cellType, false);
			CellKit selected = CreateCellKit(cellType, true);
			CellKitPair result = new CellKitPair(normal, selected);
			normal.Dispose();
			selected.Dispose();
			return result;
		}
		
		#region Name Property
		private string myName = "";

		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}
		#endregion
		
		public void FixValues()
		{
			AdjustHeaderColorScheme();
		}
		
		private void AdjustHeaderColorScheme()
		{
			// Both normal and selected headers get the system control colors, whatever the theme
			// or stream held.
			ColorPairs.Selected.Header.Bg = ColorPairs.Normal.Header.Bg = SystemColors.Control;
			ColorPairs.Selected.Header.Fg = ColorPairs.Normal.Header.Fg = SystemColors.ControlText;
		}
	}
}
