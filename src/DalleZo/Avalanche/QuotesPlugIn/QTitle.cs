/*
 * Represents a title row in the quotes grid that shows one line of user text across all columns.
 * The grid may draw it as a merged row or cell by cell. The cell path converts cell draw info into
 * row draw info, draws only from column 0 and measures zero width, so the title never widens a
 * column. The text is serialized as a single named value and edited in place with the title
 * theme's font. While the parent prints a page, the copy stored by CreateSnapshot is drawn
 * instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization;

using DalleZo.Utility.Serialization;

using DalleZo.Avalanche.Utility;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Grid;

using DalleZo.Avalanche.KitSupport;

using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class QTitle: IQRow, IDisposable
	{
		private QDataSource myParent;

		private string myText;
		private string mySnapshotText;

		private GridControlRow myGUIProxy = null;
		
		// constructors
		public QTitle(QDataSource aParent, string aText)
		{
			myParent = aParent;
			myText = aText;
			myGUIProxy = null;
		}

		#region serialization constructor

		/// <summary>
		/// Reads the single NamedValue that Serialize writes.
		/// </summary>
		public QTitle(QDataSource aParent, IFormatter formatter, Stream stream)
		{
			myParent = aParent;
			NamedValue tmpVal = (NamedValue)formatter.Deserialize(stream);
			myText = (string)tmpVal.Value;
			myGUIProxy = null;
		}


		public void Serialize(IFormatter formatter, Stream stream)
		{
			formatter.Serialize(stream, new NamedValue("Text", myText));
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Clears and disposes the attached grid row and drops the reference, so a second call does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if(myGUIProxy != null)
			{
				myGUIProxy.Clear();
				myGUIProxy.Dispose();
				myGUIProxy = null;
			}
		}

		#endregion

		#region IQRow methods

		#region horizontal drawing

		#region IQRow Members

		public GridControlRow GUIProxy
		{
			get{ return myGUIProxy; }
			set{ myGUIProxy = value; }
		}


		public ERowDrawStyle GetRowDrawStyle()
		{
			return ERowDrawStyle.ROW_MERGED;
		}

		public Size MeasureRow(SRowDrawInfo rdInfo)
		{
			CellKitPair resKit = getResKit(rdInfo);
			return resKit.Measure(rdInfo.g, GetTextToDraw());
		}

		public void DrawRow(SRowDrawInfo rdInfo)
        {
            // A row scrolled left of the origin is clipped to start at 0. For example, X = -30
            // with Width = 500 becomes X = 0 with Width = 470, so the text is laid out in the
            // visible part.
            if(rdInfo.drawRect.Left < 0)
            {
                rdInfo.drawRect.Width += rdInfo.drawRect.X;
                rdInfo.drawRect.X = 0;
            }

            CellKitPair resKit = getResKit(rdInfo);
			resKit.Draw(rdInfo.g, rdInfo.drawRect, GetTextToDraw(), rdInfo.isSelected);
		}

		/// <summary>
		/// The row rectangle keeps the cell's position but takes the clip rectangle's width, so the
		/// title is laid out across the visible grid area rather than one column.
		/// </summary>
		private SRowDrawInfo CellToRowInfo(SCellDrawInfo cdInfo)
		{
			SRowDrawInfo rdInfo = new SRowDrawInfo();
			rdInfo.clipRect = cdInfo.clipRect;
			rdInfo.drawRect = cdInfo.drawRect;
			rdInfo.drawRect.Width = cdInfo.clipRect.Width;
			rdInfo.extRowId = cdInfo.extRowId;
			rdInfo.g = cdInfo.g;
			rdInfo.grid = cdInfo.grid;
			rdInfo.isSelected = cdInfo.isSelected;
			rdInfo.rowIndex = cdInfo.rowIndex;
			return rdInfo;
		}
		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			Size hintSz = MeasureRow(CellToRowInfo(cdInfo));
			hintSz.Width = 0; // this is due to quote title must span on all grid columns
			return hintSz;
		}

		public void DrawCell(SCellDrawInfo cdInfo)
		{
			// Only the first column draws the spanning title; the other cells stay empty.
			if(cdInfo.colIndex != 0) return;
			DrawRow(CellToRowInfo(cdInfo));
		}

		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			// The title never shrinks its font to fit a column.
			return 1.00f;
		}

		#endregion

		#endregion // horizontal drawing

		#region text conversions

		public string GetCellContentAsString(object colExtId)
		{
			if(colExtId == null) return "";
			if(((SQColumn)colExtId).IsSymbol())
			{
				return Text;
			}
			else
			{
				return "";
			}
		}

		public string GetCellContentAsLink(object colExtId)
		{
			if(colExtId == null) return "";
			if(((SQColumn)colExtId).IsSymbol())
			{
				return ValueLinkSource.GetConstantValueLinkString(this.Text);
			}
			else
			{
				return "";
			}
		}

		public string GetCellContentAsRtdLink(object colExtId, bool isSnapshot)
		{
			if(colExtId == null) return "";
			if(((SQColumn)colExtId).IsSymbol())
			{
				return Text; // RTD linking does not support Title rows right now
			}
			else
			{
				return "";
			}
		}
		#endregion // text conversions

		#region vertical drawing

		public int QuickRowHeight(UniGraphics g, float fontResizeRatio)
		{
			// Measures an empty string with the first row's title kit, so the height is
			// independent of the title text.
			CellKitPair resKit = myParent.ThemeKitCollection.GetTitle(0);
			resKit.FontResizeRatio = fontResizeRatio;
			return resKit.Measure(g, "").Height;
		}

		#endregion // vertical drawing

		#region editability methods

		public SQRowEditInfo GetEditInfo(SQColumn extColId)
		{
			SQRowEditInfo editInfo = new SQRowEditInfo();

			editInfo.isEditable = true;
			editInfo.isUpdatable = true;
			editInfo.initEditCtx = myText;
			// Long titles are shortened for the menu the same way as expressions: more than 10
			// characters become the first 7 plus "...".
			string symbolText = editInfo.initEditCtx.Length > 10 ? editInfo.initEditCtx.Substring(0, 7) + "..." : editInfo.initEditCtx;
			editInfo.editActionTitle = "&Title '" + symbolText + "'";

			CellKitPair resKit = myParent.ThemeKitCollection.GetTitle(0);
			resKit.FontResizeRatio = myParent.FontResizeRatio;
			// The editor font is resized with the parent's current ratio, so in-place editing
			// matches the drawn title.
			editInfo.editFont = resKit.Normal.ResizedFont;

			return editInfo;
		}

		public bool ShouldRemoveAfterIPE(bool isCanceled)
		{
			// if there was no imput and operation is canceled - remove this Title
			if(isCanceled && myText.Trim().Length == 0) return true;
			else return false;
		}

		public bool SetEditText(object extColId, string editCtx)
		{
			myText = editCtx;
			myGUIProxy.RowChanged();
			return true; // update was successful
		}
		#endregion // editability methods

		#endregion // IQRow methods

		public string Text
		{
			get{ return myText; }
			set
			{
				myText = value;
				myGUIProxy.RowChanged();
			}
		}

		#region road to existence methods

		public void CreateSnapshot()
		{
			mySnapshotText = myText;
		}

		public void DropSnapshot()
		{
			mySnapshotText = null;
		}

		private string GetTextToDraw()
		{
			// mySnapshotText is null before CreateSnapshot and after DropSnapshot.
			return myParent.InPrintPage ? mySnapshotText : myText;
		}

		private CellKitPair getResKit(SRowDrawInfo rdInfo)
		{
			// The kit is chosen by row index and resized to the grid's current font ratio before
			// every measure or draw.
			CellKitPair resKit = myParent.ThemeKitCollection.GetTitle(rdInfo.rowIndex);
			resKit.FontResizeRatio = rdInfo.grid.FontResizeRatio;
			return resKit;
		}
		#endregion // road to existence methods

		#region IQRowStatusRoad for title

		public bool IsSymbolRow()
		{
			return false;
		}

		public bool IsSymbolOrExpressionRow()
		{
			return false;
		}

		public string GetSymbol()
		{
			return "";
		}

		/// <summary>
		/// Always reports -1, and assignments are ignored.
		/// </summary>
		public int PrevRowCount
		{
			get{ return -1; }
			set{}
		}

		#endregion

		#region road to existance methods

		public string GetCellToolTip(SQColumn extColId)
		{
			return "";
		}

		#endregion

	} // class QTitle
} // namespace DalleZo.Avalanche.QuotesPlugIn
