/*
 * Builds and owns the drawing resources for the RSS item list: one font from the theme, a plain
 * cell border, a header border, and four cell-kit pairs for the header, unread, read and flagged
 * rows. init creates them in the order font, borders, pairs, because the pairs read the font and
 * border fields. deinit releases them in reverse order. Setting Theme or calling Dispose tears
 * everything down. The getters return whatever pairs currently exist, which is null after Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using UGDI = DalleZo.Avalanche.UniversalGDI;
using DRK = DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for RssItemListCellKitFactory.
	/// </summary>
	public class RssItemListCellKitFactory : IDisposable
	{
		private RssItemListTheme myTheme;
		private UGDI.UniFont myFont = null;
		/// <summary>
		/// Both borders are shared by every cell kit built in initCellKitPairs. Item rows use the
		/// no-border kit and the header row uses the header border.
		/// </summary>
		DRK.IBorderKit myCellBorder = null; DRK.IBorderKit myHeaderBorder = null;
		private DRK.CellKitPair myHeader = null, myUnread = null, myRead = null, myFlagged = null;

		#region Constructors
		public RssItemListCellKitFactory() : this(new RssItemListTheme())
		{
		}
		public RssItemListCellKitFactory(RssItemListTheme theme)
		{
			myTheme = theme;
			init();
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			deinit();
		}

		#endregion

		#region Properties
		public RssItemListTheme Theme
		{
			get { return myTheme; }
			// Rebuilds every resource from the new theme. Only this setter triggers a rebuild, so
			// changing the records of the current theme in place does not update kits already
			// built.
			set
			{
				myTheme = value;
				deinit();
				init();
			}
		}
		#endregion

		#region Exposed Methods
		public DRK.CellKitPair GetHeader() { return myHeader; }
		public DRK.CellKitPair GetUnread() { return myUnread; }
		public DRK.CellKitPair GetRead() { return myRead; }
		public DRK.CellKitPair GetFlagged() { return myFlagged; }

		#endregion

		#region Creation And Cleanup
		private UGDI.UniFont createUniFont(RssFontRecord fontRecord)
		{
			return new UGDI.UniFont(fontRecord.FamilyName, fontRecord.FontSize, fontRecord.FontStyle);
		}
		private void initFont()
		{
			// Releases any previous font first, so a repeated init does not leave the old font
			// undisposed.
			deinitFont();
			myFont = createUniFont(myTheme.Font);
		}
		private void deinitFont()
		{
			if (myFont != null)
			{
				myFont.Dispose();
				myFont = null;
			}
		}

		private void initBorder()
		{
			deinitBorder();
			this.myCellBorder = new DRK.BorderKitNone();
			myHeaderBorder = new DRK.BorderKitHeader(false);
		}
		private void deinitBorder()
		{
			if (myCellBorder != null)
			{
				myCellBorder.Dispose();
				myCellBorder = null;
			}
			if (myHeaderBorder != null)
			{
				myHeaderBorder.Dispose();
				myHeaderBorder = null;
			}
		}

		private RssColorPairRecord getHeaderColorPair() { return new RssColorPairRecord(System.Drawing.SystemColors.ControlText, System.Drawing.SystemColors.Control); }
		private RssColorPairRecord getSelectionColorPair() { return new RssColorPairRecord(System.Drawing.SystemColors.HighlightText, System.Drawing.SystemColors.Highlight); }

		private DRK.CellKit createCellKit(RssColorPairRecord colorPair, DRK.IBorderKit border)
		{
			DRK.CellKit ck = new DRK.CellKit();
			ck.UniFont = myFont;
			ck.ForeColor = colorPair.Fg;
			ck.BackColor = colorPair.Bg;
			ck.Border = border;
			ck.HorizontalAlignment = DRK.EHorAlign.Left;
			ck.VerticalAlignment = DRK.EVerAlign.Center;
			ck.Spacing = new Size(2, 0);
			return ck;
		}
		/// <summary>
		/// Builds an unselected kit from colorPair. The selected kit uses the system highlight
		/// colours, or the same colorPair when useSelection is false; the header passes false, so
		/// its selected state looks identical to its normal one. Both kits are disposed here once
		/// the pair has been constructed.
		/// </summary>
		private DRK.CellKitPair createCellKitPair(RssColorPairRecord colorPair, bool useSelection, DRK.IBorderKit border)
		{
			DRK.CellKit unselected = createCellKit(colorPair, border);
			RssColorPairRecord selectionPair = useSelection ? getSelectionColorPair() : colorPair;
			DRK.CellKit selected = createCellKit(selectionPair, border);
			DRK.CellKitPair pair = new DRK.CellKitPair(unselected, selected);
			unselected.Dispose();
			selected.Dispose();
			return pair;
		}

		private void initCellKitPairs()
		{
			deinitCellKitPairs();

			myHeader = createCellKitPair(getHeaderColorPair(), false, myHeaderBorder);
			myUnread = createCellKitPair(myTheme.UnreadItem, true, myCellBorder);
			myRead = createCellKitPair(myTheme.ReadItem, true, myCellBorder);
			myFlagged = createCellKitPair(myTheme.FlaggedItem, true, myCellBorder);
		}
		private void deinitCellKitPairs()
		{
			if (myHeader != null)
			{
				myHeader.Dispose();
				myHeader = null;
			}
			if (myUnread != null)
			{
				myUnread.Dispose();
				myUnread = null;
			}
			if (myRead != null)
			{
				myRead.Dispose();
				myRead = null;
			}
			if (myFlagged != null)
			{
				myFlagged.Dispose();
				myFlagged = null;
			}
		}

		private void init()
		{
			initFont();
			initBorder();
			initCellKitPairs();
		}
		private void deinit()
		{
			// Pairs are released first because they were built from the font and borders released
			// next.
			deinitCellKitPairs();
			deinitBorder();
			deinitFont();
		}
		#endregion

		private void initIfNeeded()
		{
			// myFlagged is the last pair that init creates, so null here means no complete set of
			// resources exists.
			if (myFlagged == null)
				init();
		}
	}
}
