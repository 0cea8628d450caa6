/*
 * Shows one control's total record as a selectable, expandable summary row, and builds item rows
 * on demand from that control's record set. A structure change in the record set switches to the
 * set's current total record and raises TotalRecordChangedEvent. A position-quantity change throws
 * away the cached item rows, with BeforeItemRowsChanged and AfterItemRowsChanged raised around the
 * swap. Selecting the row adds it to the parent's grand total row and deselecting removes it; the
 * grand total row listens to TotalRecordChangedEvent and AfterItemRowsChanged to rebuild its sum
 * and announce changes.
 */
namespace DalleZo.Avalanche.OptionSource
{
	using System;
	using System.Collections;
	using System.Drawing;

	using DalleZo.Avalanche.DrawingResourceKit;
	using DalleZo.Avalanche.Grid;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.UniversalGDI;


	/// <summary>
	/// Contains all Total and Item rows.
	/// </summary>
	public class OSSingleTotalRow : IOSSummaryRow, IDisposable
	{
		/// <summary>
		/// Backing delegates for the events below; they are invoked directly and are null while
		/// nothing is subscribed.
		/// </summary>
		private OSSingleTotalRowEventHandler BeforeItemRowsChangedEvent;
		private OSSingleTotalRowEventHandler AfterItemRowsChangedEvent;
		/// <summary>
		/// Cached item rows: null until ItemRows first builds them, and null again after
		/// invalidateItemRows disposes them.
		/// </summary>
		private OSSingleItemRow[]                myItemRows = null;
		private OSSingleTotalRowEventHandler myTotalRecordChangedHandler;

		private OSSummaryDataSource  myParent;
		private OSControl            myOSControl;
		private IOSRecordSet         myRecordSet;
		private OSTotalRecord        myTotalRecord;
		private GridControlRow       myGUIProxy;
		private bool                 myIsSelected;
		private bool                 myIsExpanded;



		public OSSingleTotalRow(OSSummaryDataSource parent, OSControl osControl, bool isSelected, bool isExpanded)
		{
			myParent       = parent;
			myOSControl    = osControl;
			myIsSelected   = isSelected;
			myIsExpanded   = isExpanded;

			// With no record set, no handlers are hooked and the total record stays null, so reads
			// fall back to undefined values or empty text.
			myRecordSet    = myOSControl.DataSource.RecordSet;
			if ( myRecordSet != null )
			{
				myRecordSet.StructureChanged         += new OSRecordSetEventHandler(myRecordSet_StructureChanged);
				myRecordSet.PositionQuantityChangedEvent += new OSRecordSetEventHandler(myRecordSet_PositionQuantityChangedEvent);
				// The total record is cached and its DataChanged hooked so that a visible row
				// repaints when the totals change.
				myTotalRecord  = myRecordSet.TotalRecord;
				if ( myTotalRecord != null )
				{
					myTotalRecord.DataChanged += new OSRecordEventHandler(myTotalRecord_DataChanged);
				}
			}
			else
			{
				myTotalRecord = null;
			}
		}



		/// <summary>
		/// Removes the handlers hooked in the constructor or by a later structure change and drops
		/// both references, so the record set and total record no longer hold this row through
		/// their events.
		/// </summary>
		public void Dispose()
		{
			if ( myTotalRecord != null )
			{
				myTotalRecord.DataChanged -= new OSRecordEventHandler(myTotalRecord_DataChanged);
				myTotalRecord = null;
			}
			if ( myRecordSet != null )
			{
				myRecordSet.StructureChanged         -= new OSRecordSetEventHandler(myRecordSet_StructureChanged);
				myRecordSet.PositionQuantityChangedEvent -= new OSRecordSetEventHandler(myRecordSet_PositionQuantityChangedEvent);
				myRecordSet = null;
			}
		}



		public long TotalRecordId
		{
			get
			{
				// Returns 0 when there is no total record.
				if ( myTotalRecord == null ) return 0;
				return myTotalRecord.RecordId;
			}
		}

		// IOSSummaryRow


		#region IOSSummaryRow Members

		// IOSSummaryRow
		public bool IsSelectable
		{
			get
			{
				return true;
			}
		}

		// IOSSummaryRow
		public bool IsSelected
		{
			get
			{
				return myIsSelected;
			}

			set
			{
				// The early return keeps an unchanged value from repainting or touching the grand
				// total; Add and Remove also ignore duplicates.
				if ( myIsSelected == value ) return;
				myIsSelected = value;
				if ( GUIProxy != null ) GUIProxy.RowHeaderChanged();
				// Selection decides membership in the grand total: selecting adds this row's total
				// record to the sum, deselecting takes it out.
				var grandTotalRow = myParent.GrandTotalRow;
				if ( grandTotalRow != null )
				{
					if ( myIsSelected ) grandTotalRow.Add(this);
					else grandTotalRow.Remove(this);
				}
			}
		}

		// IOSSummaryRow
		public bool IsExpandable
		{
			get
			{
				return true;
			}
		}

		// IOSSummaryRow
		public bool IsExpanded
		{
			get
			{
				return myIsExpanded;
			}

			set
			{
				if ( myIsExpanded == value ) return;
				myIsExpanded = value;

				if ( GUIProxy != null ) GUIProxy.RowHeaderChanged();
				// Expanding or collapsing changes which rows the parent shows, so the parent
				// refreshes its controls.
				myParent.RefreshOSControls();
			}
		}


		// IOSSummaryRow: IDrawableRow
		//To indicate the row draw style of the row, default is single.
		public ERowDrawStyle GetRowDrawStyle()
		{
			return ERowDrawStyle.Doublewide;
		}

		// IOSSummaryRow: IDrawableRow
		//To indicate the height of the row.
		public System.Drawing.Size MeasureRow(SRowDrawInfo rdInfo)
		{
			return new Size(0,0);
		}

		// IOSSummaryRow: IDrawableRow
		//To draw 'row-wide' like Doublewide.
		public void DrawRow(SRowDrawInfo rdInfo)
		{
		}

		// IOSSummaryRow: IDrawableRow
		// Calculate and return the height of the row, faster than Measure, used for scroll bar estimation.
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio)
		{
			// Height comes from the title kit of row 0 measuring empty text, so the estimate does
			// not depend on any cell's contents.
			CellKitPair filler = myParent.ThemeKitCollection.GetTitle(0);
			filler.FontResizeRatio = fontResizeRatio;
			return filler.Measure(g, "").Height;
		}
		
		// IOSSummaryRow: IDrawableRow
		//To indicate the size of each cell
		public System.Drawing.Size MeasureCell(SCellDrawInfo cdInfo)
		{
			CellKitPair filler = myParent.ThemeKitCollection.GetTitle(cdInfo.rowIndex);
			filler.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			String text = getData(cdInfo.extColId);
			return filler.Measure(cdInfo.g, text);
		}

		// IOSSummaryRow: IDrawableRow
		//To draw the contents of cell.
		public void DrawCell(SCellDrawInfo cdInfo)
		{
		CellKitPair filler = myParent.ThemeKitCollection.GetTitle(cdInfo.rowIndex);
			filler.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			filler.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
			String text = getData(cdInfo.extColId);
			filler.Draw(cdInfo.g, cdInfo.drawRect, text, cdInfo.isSelected);
		}



		// IOSSummaryRow: IDrawableRow
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			CellKitPair filler = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			String text = getData(cdInfo.extColId);
			return filler.CalcFitWidthFontResizeRatio(cdInfo.g, text, width);
		}

		
		
		// IOSSummaryRow
		// Actual data when available, default if not.
		public object ReadFieldValue(RecordField fld)
		{
			// Without a total record the field type's undefined value is returned instead.
			if ( myTotalRecord == null ) return Value.GetUndefinedFor(fld.FieldType);
			return myTotalRecord.ReadFieldValue(fld, myParent.InPrintPage);
		}

		
		// IOSSummaryRow
		public string GetCellContentAsString(Object colExtId)
		{
			return getData(colExtId);
		}

		
		
		// IOSSummaryRow
		public GridControlRow GUIProxy
		{
			get
			{
				return myGUIProxy;
			}
			set
			{
				myGUIProxy = value;
			}
		}

		// IOSSummaryRow
		internal OSTotalRecord InnerRecord
		{
			get
			{
				return myTotalRecord;
			}
		}

		#endregion

		/// <summary>
		/// A null column id gives empty text; any other id is cast to SOSColumn, and a different
		/// type throws InvalidCastException.
		/// </summary>
		private String getData(Object colExtId)
		{
			if ( colExtId == null ) return "";
			return getFieldData(((SOSColumn)colExtId).fld);
		}

		/// <summary>
		/// Attempts to read the field out of the record, but if we're
		/// a total record for the control, we use it here.
		/// As such, all calls to getFieldData should come here rather
		/// then to totalRecord or activeRecord.
		/// </summary>
		private String getFieldData(RecordField fld)
		{
			// The symbol column shows a page label rather than record data: the owning tab's title
			// when the control sits in an OSTabPage, else the control's own title, so a tab titled
			// Spreads gives "Page Spreads".
			if ( fld == StandardRecordFields.SYMBOL )
			{
				OSTabPage tabPage = myOSControl.Parent as OSTabPage;
				if ( tabPage != null ) return "Page " + tabPage.Title;
				else return "Page " + myOSControl.Title;
			}
			if ( myTotalRecord == null ) return "";
			return myTotalRecord.ReadFormattedFieldValue(fld, myParent.InPrintPage);
		}
			


		/// <summary>
		/// Snapshots are forwarded only when a total record exists; otherwise the call does
		/// nothing.
		/// </summary>
		public void CreateSnapshot()
		{
			if ( myTotalRecord != null ) myTotalRecord.CreateSnapshot();
		}



		public void DropSnapshot()
		{
			if ( myTotalRecord != null ) myTotalRecord.DropSnapshot();
		}

		
		
		private IOSRecord[] ItemRecords
		{
			get
			{
				ArrayList items = new ArrayList();
				if ( myRecordSet != null && myRecordSet.Records != null )
				{
					foreach ( IOSRecord record in myRecordSet.Records )
					{
						// Only OSRecordBase records with a nonzero PositionQuantity become items;
						// records with quantities 5, 0 and -2 give two items.
						if ( record is OSRecordBase &&
							(record as OSRecordBase).PositionQuantity != 0 )
						{
							items.Add(record);
						}
					}
				}
				return (IOSRecord[])items.ToArray(typeof(IOSRecord));
			}
		}

		private OSSingleItemRow[] CreateItemRows()
		{
			IOSRecord[] records = ItemRecords;
			OSSingleItemRow[] rows = new OSSingleItemRow[records.Length];
			// One item row per qualifying record, in the record set's order.
			for ( int i = 0; i < rows.Length; ++i ) rows[i] = new OSSingleItemRow(myParent, records[i]);
			return rows;
		}

		public OSSingleItemRow[] ItemRows
		{
			get
			{
				// Built on first read and cached until a position-quantity change invalidates it.
				if ( myItemRows == null ) myItemRows = CreateItemRows();
				return myItemRows;
			}
		}

		public event OSSingleTotalRowEventHandler BeforeItemRowsChanged
		{
			add    { BeforeItemRowsChangedEvent += value; }
			remove { BeforeItemRowsChangedEvent -= value; }
		}

		public event OSSingleTotalRowEventHandler AfterItemRowsChanged
		{
			add    { AfterItemRowsChangedEvent += value; }
			remove { AfterItemRowsChangedEvent -= value; }
		}

		private void invalidateItemRows()
		{
			// Before fires while the old rows are still intact, then they are disposed and the
			// cache cleared; After fires last, so listeners see the new state and the next
			// ItemRows read rebuilds.
			if ( BeforeItemRowsChangedEvent != null ) BeforeItemRowsChangedEvent(this);
			if ( myItemRows != null ) foreach ( OSSingleItemRow itemRow in myItemRows ) itemRow.Dispose();
			myItemRows = null;
			if ( AfterItemRowsChangedEvent != null ) AfterItemRowsChangedEvent(this);
		}

		public event OSSingleTotalRowEventHandler TotalRecordChangedEvent
		{
			add    { myTotalRecordChangedHandler += value; }
			remove { myTotalRecordChangedHandler -= value; }
		}

		private void myRecordSet_StructureChanged(IOSRecordSet source)
		{
			// A record set other than the current one unhooks itself and is otherwise ignored.
			if ( source != myRecordSet )
			{
				source.StructureChanged -= new OSRecordSetEventHandler(myRecordSet_StructureChanged);
				return;
			}

			// The old total record is unhooked before the swap so its changes no longer repaint
			// this row.
			if ( myTotalRecord != null ) myTotalRecord.DataChanged -= new OSRecordEventHandler(myTotalRecord_DataChanged);
			myTotalRecord = myRecordSet.TotalRecord;
			if ( myTotalRecord != null ) myTotalRecord.DataChanged += new OSRecordEventHandler(myTotalRecord_DataChanged);

			// Listeners such as the grand total row re-read InnerRecord after this fires.
			if ( myTotalRecordChangedHandler != null ) myTotalRecordChangedHandler(this);
		}

		private void myTotalRecord_DataChanged(IOSRecord source)
		{
			// Repainting is skipped unless a GUI proxy exists and is visible.
			if ( myGUIProxy == null || !myGUIProxy.IsVisible() ) return;
			myGUIProxy.RowChanged();
		}

		private void myRecordSet_PositionQuantityChangedEvent(IOSRecordSet source)
		{
			invalidateItemRows();
		}
	}
}
