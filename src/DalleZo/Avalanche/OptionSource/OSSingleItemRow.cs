/*
 * Presents one IOSRecord as a non-expandable, always-selectable row of an OSSummaryDataSource
 * grid. The constructor subscribes to the record's DataChanged event and Dispose unsubscribes and
 * drops the record, so Dispose must be called for the record to stop calling back into this row.
 * Cell text comes from the record's formatted field values, read with the parent's InPrintPage
 * flag, and is measured and drawn with the parent's default theme kit. Selection is stored as the
 * record's IsActive flag, and data changes become RowChanged calls on the GUI proxy while it is
 * visible.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.OptionSource {
	/// <summary>
	/// This class provides the summary row interface to the
	/// OSRecord/OSComplexItem classes in the OYtionSource.
	/// </summary>
	public class OSSingleItemRow: IOSSummaryRow, IDisposable {
		private OSSummaryDataSource myParent = null;
		private IOSRecord myRecord = null;
		private GridControlRow myGUIProxy = null;
		
		/// <summary>
		/// Default constructor - requires initialization of main properties.
		/// </summary>
		/// <param name="parent">The summary row data source which is its parent.</param>
		/// <param name="osItemRecord">The record (which subscribes for the notification of changes).</param>
		public OSSingleItemRow(OSSummaryDataSource parent, IOSRecord osItemRecord) {
			myParent = parent;
			myRecord = osItemRecord;
			if (myRecord != null) {
				myRecord.DataChanged += new OSRecordEventHandler(myRecord_DataChanged);
			}
		}
		
		#region IDisposable implementation
		public void Dispose() {
			if (myRecord != null) {
				// Removing a freshly created delegate works because delegates compare equal by
				// target and method. Once myRecord is null, reads return empty text or the field
				// type's undefined value.
				myRecord.DataChanged -= new OSRecordEventHandler(myRecord_DataChanged);
				myRecord = null;
			}
		}

		#endregion
		
		#region IOSSummaryRow implementation
		
		public bool IsSelectable {
			get {
				return true;
			}
		}
		
		public bool IsSelected {
			get {
				if (myRecord == null) {
					return false;
				} 
                return myRecord.IsActive;
			}
			set {
				// Returning early on an unchanged value avoids a needless header refresh.
				if (IsSelected == value) {
					return;
				}
				if (myRecord == null) {
					return;
				}
                myRecord.IsActive = value;
                // The proxy is told the header changed so the selection mark is redrawn.
                myGUIProxy.RowHeaderChanged();
			}
		}
		
		public bool IsExpandable {
			get {
				return false;
			}
		}
		
		public bool IsExpanded {
			get {
				return false;
			}
			set {
			}
		}
		
		public ERowDrawStyle GetRowDrawStyle() {
			return ERowDrawStyle.FullRow;
		}
		
		public Size MeasureRow(SRowDrawInfo rdInfo) {
			return new Size(0, 0);
		}

		public void DrawRow(SRowDrawInfo rdInfo) {
			
		}
		
		public int QuickRowHeight(DalleZo.Avalanche.UniversalGDI.UniGraphics g, float fontResizeRatio) {
            // Uses the kit for row 0 and measures an empty string, so the height depends only on
            // font and resize ratio, not on any cell's content.
            CellKitPair ck = myParent.ThemeKitCollection.GetDefault(0);
			ck.FontResizeRatio = fontResizeRatio;
			return ck.Measure(g, "").Height;
		}

		public Size MeasureCell(SCellDrawInfo cdInfo) {
			// The kit is chosen per row index, and the grid's font ratio is applied before
			// measuring so that size matches what DrawCell renders.
			CellKitPair cp = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			cp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			string text = getData(cdInfo.extColId);
			return cp.Measure(cdInfo.g, text);
		}

		public void DrawCell(SCellDrawInfo cdInfo) {
			CellKitPair cp = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			cp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			cp.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
			cp.Draw(cdInfo.g, cdInfo.drawRect, getData(cdInfo.extColId), cdInfo.isSelected);
		}
		
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width) {
			CellKitPair cp = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			string text = getData(cdInfo.extColId);
			return cp.CalcFitWidthFontResizeRatio(cdInfo.g, text, width);
		}
		
		public Object ReadFieldValue(RecordField fld) {
			if (myRecord == null) {
				// Without a record, an undefined value of the field's own type is returned rather
				// than null.
				return Value.GetUndefinedFor(fld.FieldType); 
			} 
			return myRecord.ReadFieldValue(fld, myParent.InPrintPage);
		}
		
		public string GetCellContentAsString(object colExtId) {
			return getData(colExtId);
		}
		
		public GridControlRow GUIProxy {
			get {
				return myGUIProxy;
			}
			set {
				myGUIProxy = value;
			}
		}
		
		#endregion
		
		internal IOSRecord InnerRecord {
			get {
				return myRecord;
			}
		}
		
		private string getData(object colExtId) {
			if (colExtId == null) {
				return "";
			} 
			// The column's extension id must be an SOSColumn; any other type makes this cast throw
			// InvalidCastException.
			SOSColumn sosc = (SOSColumn)colExtId;
			return getFieldData(sosc.fld);
		}

		private string getFieldData(RecordField fld) {
			if (myRecord == null) {
				return "";
			} 
			return myRecord.ReadFormattedFieldValue(fld, myParent.InPrintPage);
		}
		
		public void CreateSnapshot() {
			if (myRecord != null) {
				myRecord.CreateSnapshot();
			}
		}
		
		public void DropSnapshot() {
			if (myRecord != null) {
				myRecord.DropSnapshot();
			}
		}
		
		private void myRecord_DataChanged(IOSRecord source) {
			// Changes are ignored while the row has no proxy or is not visible.
			if (myGUIProxy == null || !myGUIProxy.IsVisible()) {
				return;
			}
			myGUIProxy.RowChanged();
		}
	}
}
