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
	/// Provides the capability to create a single row from a collection
	/// of rows.
	/// As a decendant of IOSSummaryRow, it can be placed right into the
	/// Summary.
	/// </summary>
	public class OSGrandTotalRow: IOSSummaryRow, IDisposable
	{
		/// <summary>
		/// Set by the add and remove accessors of StructureChanged below.
		/// </summary>
		private OSGrandTotalRowEventHandler StructureChangedEvent;
	
		private GridControlRow              myGUIProxy;
		private OSSummaryDataSource         myParent;
		private OSInstrumentSource          myRecordSource;
		private OSGrandTotalRecord          myRecord;
		private ArrayList                   mySingleTotalRows = new ArrayList();

		/// <summary>
		/// Creates a GrandTotalRow with no underlying rows.
		/// </summary>
		public OSGrandTotalRow(OSSummaryDataSource parent, OSInstrumentSource instrumentSource)
		{
			myParent           = parent;
			myRecordSource  = instrumentSource;
			// The grand-total record is owned here and disposed in Dispose.
			myRecord           = new OSGrandTotalRecord(myRecordSource);
			myRecord.DataChanged += new OSRecordEventHandler(myRecord_DataChanged);
		}



		public void Dispose()
		{
			// Clear unsubscribes from every underlying row before the record is released.
			Clear();
			if ( myRecord != null )
			{
				myRecord.DataChanged -= new OSRecordEventHandler(myRecord_DataChanged);
				myRecord.Dispose();
				myRecord = null;
			}
		}

		// IOSSummaryRow: IClickableRow
		public bool IsSelectable
		{
			get
			{
				return false;
			}
		}

		// IOSSummaryRow: IClickableRow
		public bool IsSelected
		{
			// The grand total can never be selected or expanded; the setters discard any value
			// they are given.
			get { return false; }
			set {}
		}

		// IOSSummaryRow: IClickableRow
		public bool IsExpandable
		{
			get
			{
				return false;
			}
		}

		// IOSSummaryRow: IClickableRow
		public bool IsExpanded
		{
			get { return false; }
			set {}
		}

		/// <summary>
		/// Adds the underlying row.
		/// </summary>
		public void Add(OSSingleTotalRow row)
		{
			// Adding a row that is already present does nothing, so its record is never summed
			// twice.
			if ( mySingleTotalRows.Contains(row) ) return;
			mySingleTotalRows.Add(row);
			row.TotalRecordChangedEvent  += new OSSingleTotalRowEventHandler(row_InnerRecordChangedEvent);
			row.AfterItemRowsChanged     += new OSSingleTotalRowEventHandler(row_AfterItemRowsChanged);
			// A row with no total record is still tracked and subscribed, so its record is picked
			// up when TotalRecordChangedEvent fires.
			if ( row.InnerRecord != null )
			{
				myRecord.AddTotalRecord(row.InnerRecord);
			}
		}

		/// <summary>
		/// Removes the underlying row.
		/// </summary>
		public void Remove(OSSingleTotalRow row)
		{
			if ( !mySingleTotalRows.Contains(row) ) return;
			mySingleTotalRows.Remove(row);
			row.TotalRecordChangedEvent  -= new OSSingleTotalRowEventHandler(row_InnerRecordChangedEvent);
			row.AfterItemRowsChanged     -= new OSSingleTotalRowEventHandler(row_AfterItemRowsChanged);
			if ( row.InnerRecord != null )
			{
				// The row's current inner record is removed. If it changed without this total
				// being told, the record held here may not match it.
				myRecord.RemoveTotalRecord(row.InnerRecord);
			}
		}
		
		/// <summary>
		/// Clears the total records and adds them again from the
		/// underlying rows that have one.
		/// </summary>
		private void row_InnerRecordChangedEvent(OSSingleTotalRow source)
		{
			// Rebuilds from scratch because the event does not say which record was replaced; an
			// old record added earlier could not be found any other way.
			myRecord.ClearTotalRecords();
			foreach ( OSSingleTotalRow row in mySingleTotalRows )
			{
				if ( row.InnerRecord != null )
				{
					myRecord.AddTotalRecord(row.InnerRecord);
				}
			}
			fireStructureChanged();
		}

		private void row_AfterItemRowsChanged(OSSingleTotalRow source)
		{
			fireStructureChanged();
		}

		/// <summary>
		/// Removes all underlying rows.
		/// </summary>
		public void Clear()
		{
			foreach ( OSSingleTotalRow row in mySingleTotalRows )
			{
				row.TotalRecordChangedEvent  -= new OSSingleTotalRowEventHandler(row_InnerRecordChangedEvent);
				row.AfterItemRowsChanged     -= new OSSingleTotalRowEventHandler(row_AfterItemRowsChanged);
			}
			mySingleTotalRows.Clear();
			// Unlike Remove, this does not remove records one by one; every total record is
			// dropped at once.
			myRecord.ClearTotalRecords();
		}

		/// <summary>
		/// Fires when the rows in this total change.
		/// </summary>
		public event OSGrandTotalRowEventHandler StructureChanged
		{
			add    { StructureChangedEvent += value; }
			remove { StructureChangedEvent -= value; }
		}

		private void fireStructureChanged()
		{
			if ( StructureChangedEvent != null ) StructureChangedEvent(this);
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
			// This reads the record directly, so calling it after Dispose, when the record is
			// null, throws.
			return myRecord.ReadFieldValue(fld, myParent.InPrintPage);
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
		public void CreateSnapshot()
		{
			myRecord.CreateSnapshot();
		}

		// IOSSummaryRow
		public void DropSnapshot()
		{
			myRecord.DropSnapshot();
		}

		
		private void myRecord_DataChanged(IOSRecord source)
		{
			if ( myGUIProxy == null || !myGUIProxy.IsVisible() ) return;
			myGUIProxy.RowChanged();
		}

		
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
			if ( fld == StandardRecordFields.SYMBOL )
			{
				// A leading asterisk marks totals whose records do not share one underlying.
				return myRecord.IsCommonUnderlying ? "Position Totals" : "* Position Totals";
			}
			return myRecord.ReadFormattedFieldValue(fld, myParent.InPrintPage);
		}
	}
}
