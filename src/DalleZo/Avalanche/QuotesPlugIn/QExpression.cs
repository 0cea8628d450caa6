/*
 * Represents one quotes-grid row whose content comes from a record expression. Init normalizes the
 * text through ExpressionConverter and builds a RecordDataSource from it. The record, name, format
 * and time-zone objects taken from that source are reference counted until DeInit releases them.
 * Record status and field change events only ask the grid proxy to repaint. Cell text, links and
 * tooltips are chosen per column by field name; while the parent prints a page, they come from
 * values stored by CreateSnapshot instead of live reads. Editing and symbol replacement rebuild
 * the row by calling DeInit and then Init on the new text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Resources;

using System.Windows.Forms;

using System.IO;

using DalleZo.Avalanche.Utility;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Grid;

using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.SymbolSubstitutionSuite;
using DalleZo.Avalanche.ExpressionFunctions;

using DalleZo.Avalanche.UniversalGDI;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Printing;


namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class QExpression: IQRow, IDisposable, ISymbolEditReplacer
	{
		private RecordDataSource myRecordSource = null;
		private Record myRecord = null;

		private LiveFormatDef myFormatDef = null;
		private ErgonomicName myErgonomicName = null;
		private TimeZoneOffset myTimeZoneOffset = null;

		private string myExpression = null;
		/// <summary>
		/// Set by Init: true when building the record source threw. Most readers then return
		/// myErrorText or StatusCode.Error without touching myRecord, which stays null in that
		/// case.
		/// </summary>
		private bool myIsInvalidExpression;
		private string myErrorText = "";

		private GridControlRow myGUIProxy = null;

		private QDataSource myParent;

		// snapshot's cache data
		private string mySnapshotExpression = "***";
		/// <summary>
		/// Each snapshot field holds "***" until CreateSnapshot fills it and again after
		/// DropSnapshot. GetData, GetLink and curStatusCode read these fields only while the parent
		/// is in print page mode.
		/// </summary>
		private string mySnapshotLast = "***";
		private string mySnapshotOpen = "***";
		private string mySnapshotHigh = "***";
		private string mySnapshotLow = "***";
		private string mySnapshotChange = "***";
		private string mySnapshotRecent = "***";
		private string mySnapshotTime = "***";
		private StatusCode mySnapshotStatus = StatusCode.Error;


		// constructors

		public QExpression(QDataSource aParent, string aExpression)
		{
			myParent = aParent;

			// Init catches its own exceptions, so construction succeeds even for a bad expression;
			// IsValid reports the outcome.
			Init(aExpression, aParent.InstrumentSource.Kit);
		}


		// public constructor used by serialization

		public QExpression(QDataSource aParent, IFormatter formatter, Stream stream)
		{
			myParent = aParent;

			// Reads the single NamedValue that Serialize writes for this row.
			NamedValue expressionValue = (NamedValue)formatter.Deserialize(stream);

			string sInputExpression = (string)expressionValue.Value;
			Init(sInputExpression, aParent.InstrumentSource.Kit);
		}


		// serialization methods

		public void Serialize(IFormatter formatter, Stream stream)
		{
			string sOutputExpression = myExpression;
			// After DeInit the expression is null, so an empty string is written; the
			// deserializing constructor then casts a string value, not null.
			if(sOutputExpression == null) sOutputExpression = "";

			formatter.Serialize(stream, new NamedValue("Expression", sOutputExpression));
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Releases every reference-counted object this row holds; DeInit nulls each field, so
			// a second call does nothing.
			DeInit();
		}

		#endregion

		// init - deinit methods
		private void Init(string expression, Kit kit)
		{
			try
			{
				// The converted text, not the raw input, is what later serialization, links, edit
				// text and ReplaceSymbol comparisons use.
				myExpression = ExpressionConverter.UpdateExpression(expression, kit);
				myRecordSource = RecordExpressionCreator.Create(myExpression, kit, true);

				myRecord = myRecordSource.GetRecord();

				myErgonomicName = myRecordSource.GetErgonomicName();
				myFormatDef = myRecordSource.GetFormatDef();
				myTimeZoneOffset = myRecordSource.GetTimeZoneOffset();

				// These handlers only request a grid repaint. DeInit must remove them before the
				// record is released.
				myRecord.StatusChangedEvent += new StatusChanged(OnStatusChanged);
				myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnFieldsChanged);

				myRecord.ReadField(StandardRecordFields.LAST);

				myIsInvalidExpression = false;
				myErrorText = "";
			}
			catch(Exception e)
			{
				// If the conversion itself threw, the raw input is kept so the symbol cell, the
				// edit box and serialization still have text.
				if(myExpression == null) myExpression = expression;

				myIsInvalidExpression = true;
				myErrorText = e.Message;

				// Only the source is released here. Objects already taken from it stay in their
				// fields and are released later by DeInit.
				if(myRecordSource != null)
				{
					myRecordSource.DecrementRefCount();
					myRecordSource = null;
				}
			}
		}


		private void DeInit()
		{
			// Releases the objects obtained from the record source before the source itself. Each
			// field is nulled so repeated calls, such as Dispose after SetEditText, are harmless.
			if(myTimeZoneOffset != null)
			{
				myTimeZoneOffset.DecrementRefCount();
				myTimeZoneOffset = null;
			}

			if(myErgonomicName != null)
			{
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if(myFormatDef != null)
			{
				myFormatDef.DecrementRefCount();
				myFormatDef = null;
			}

			if(myRecord != null)
			{
				// A freshly created delegate removes the earlier subscription because delegate
				// equality compares the target and the method.
				myRecord.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnFieldsChanged);
				myRecord.DecrementRefCount();
				myRecord = null;
			}

			if(myRecordSource != null)
			{
				myRecordSource.DecrementRefCount();
				myRecordSource = null;
			}

			// Init assigns the expression again, so SetEditText and ReplaceSymbol leave it
			// non-null.
			myExpression = null;
		}

		private void OnContentChanged(object sender, EventArgs e)
		{
			if(myGUIProxy != null) myGUIProxy.RowChanged();
		}

		// OnRecordChanges event handlers and calling mechanism
		#region OnRecordChanges event handlers and mechanism

		protected void OnStatusChanged(StatusSource s)
		{
			if(myGUIProxy != null) myGUIProxy.RowChanged();
		}

		private void OnFieldsChanged(Record record, RecordField[] changedFields)
		{
			if(myGUIProxy != null) myGUIProxy.RowChanged();
		}

		#endregion // OnRecordChanges event handlers and mechanism


		// IQRow methods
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
			return ERowDrawStyle.CELLS;
		}

		public Size MeasureRow(SRowDrawInfo rdInfo)
		{
			return new Size(0, 0);
		}

		public void DrawRow(SRowDrawInfo rdInfo)
		{

		}

		#endregion

		#endregion // horizontal drawing

		#region vertical drawing

		public int QuickRowHeight(UniGraphics g, float fontResizeRatio)
		{
			// Measures an empty string with the first row's expression kit, so the height depends
			// on neither this row's text nor its index.
			CellKitPair resKit = myParent.ThemeKitCollection.GetExpression(0);
			resKit.FontResizeRatio = fontResizeRatio;
			return resKit.Measure(g, "").Height;
		}

		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			CellKitPair resKit = myParent.ThemeKitCollection.GetExpression(cdInfo.rowIndex);
			resKit.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			return resKit.Measure(cdInfo.g, GetData(cdInfo.extColId));
		}

		private StatusCode curStatusCode()
		{
			if(myIsInvalidExpression) return StatusCode.Error; // local invalid expression

			// Checked after the invalid flag because myRecord is null for an invalid expression.
			if(myParent.InPrintPage) return mySnapshotStatus;

			return myRecord.StatusCode;
		}

		/// <summary>
		/// Draws a 5x5 status dot 10 px in from the cell's right edge and 5 px down. For example, a
		/// cell with Right 200 and Top 40 gets the dot at (190, 45): red for Error, orange for
		/// Warning, nothing for Ok.
		/// </summary>
		private void drawStatusHint(SCellDrawInfo cdInfo)
		{
			// hot spot indicator
			int x = cdInfo.drawRect.Right - 10;
			int y = cdInfo.drawRect.Top + 5;
			int width = 5;
			int height = 5;

			UniBrush brush = null;
			switch (curStatusCode())
			{
				case StatusCode.Error:
					brush = new UniBrush (Color.Red);
					cdInfo.g.FillEllipse(brush, x, y, width, height);
					break;
				case StatusCode.Warning:
					brush = new UniBrush (Color.Orange);
					cdInfo.g.FillEllipse(brush, x, y, width, height);
					break;
				case StatusCode.Ok:
					break;
			}
			// Ok leaves the brush null, so only a brush that was created is disposed.
			if (brush != null) brush.Dispose();
		}

		public void DrawCell(SCellDrawInfo cdInfo)
		{
			CellKitPair resKit = myParent.ThemeKitCollection.GetExpression(cdInfo.rowIndex);
			resKit.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			// Alignment comes from the grid column, so the same kit draws left- or right-aligned
			// cells.
			resKit.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
			string sToDraw = GetData(cdInfo.extColId);
			if(sToDraw == null)
			{
				sToDraw = GetData(cdInfo.extColId);
				sToDraw = "";
			}
			resKit.Draw(cdInfo.g, cdInfo.drawRect, sToDraw, cdInfo.isSelected);
			// The status dot is drawn only on the symbol column.
			if(cdInfo.extColId != null)
			{
				if(((SQColumn)cdInfo.extColId).IsSymbol())
				{
					drawStatusHint(cdInfo);
				}
			}
		}

		/// <summary>
		/// The text comes through GetData, so in print mode the fit is computed for the snapshot
		/// values.
		/// </summary>
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			CellKitPair resKit = myParent.ThemeKitCollection.GetExpression(cdInfo.rowIndex);
			string sToDraw = GetData(cdInfo.extColId);
			return resKit.CalcFitWidthFontResizeRatio(cdInfo.g, sToDraw, width);
		}

		#endregion

		#region text conversions

		public string GetCellContentAsString(object extColId)
		{
			return GetData(extColId);
		}

		public string GetCellContentAsLink(object extColId)
		{
			return GetLink(extColId);
		}

		public string GetCellContentAsRtdLink(object extColId, bool isSnapshot)
		{
			return GetRtdLink(extColId, isSnapshot);
		}
		#endregion // text conversions

		/// <summary>
		/// The symbol column shows ErgonomicName, and LAST and TIME are always available. OPEN,
		/// HIGH, LOW, CHANGE, OLDSET and RECENT appear only when extended expressions are enabled;
		/// any other field gives empty text. Field names are compared after ToUpper, so "High" and
		/// "HIGH" both match.
		/// </summary>
		private string GetData(object extColId)
		{
			if(extColId == null) return "";

			SQColumn qColumn = (SQColumn)extColId;
			if(qColumn.IsSymbol())
			{
				if(!myParent.InPrintPage) return ErgonomicName;
				else return mySnapshotExpression;
			}
			else if(qColumn.fld.Name.ToUpper() == "LAST")
			{
				if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
				else return mySnapshotLast;
			}
			else if(qColumn.fld.Name.ToUpper() == "TIME")
			{
				if(!myParent.InPrintPage) return GetTimeAsString();
				else return mySnapshotTime;
			}
			else if(EnablementsHandler.Instance.AllowExtendedExpressions)
			{
				if(qColumn.fld.Name.ToUpper() == "OPEN")
				{
					if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
					else return mySnapshotOpen;
				}
				else if(qColumn.fld.Name.ToUpper() == "HIGH")
				{
					if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
					else return mySnapshotHigh;
				}
				else if(qColumn.fld.Name.ToUpper() == "LOW")
				{
					if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
					else return mySnapshotLow;
				}
				else if(qColumn.fld.Name.ToUpper() == "CHANGE")
				{
					if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
					else return mySnapshotChange;
				}
				else if(qColumn.fld.Name.ToUpper() == "OLDSET")
				{
					if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
					else return mySnapshotChange;
				}
				else if(qColumn.fld.Name.ToUpper() == "RECENT")
				{
					if(!myParent.InPrintPage) return GetFieldAsString(qColumn.fld);
					else return mySnapshotRecent;
				}
				else
				{
					return "";
				}
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Unlike GetData, this does not check the extended-expressions enablement. Field links
		/// wrap the expression; for example "=ABC" with the HIGH column gives "=(ABC).High". In
		/// print mode mySnapshotExpression, which CreateSnapshot fills from ErgonomicName, is
		/// passed for every column.
		/// </summary>
		private string GetLink(object extColId)
		{
			if(extColId == null) return "";

			SQColumn qColumn = (SQColumn)extColId;
			if(qColumn.IsSymbol())
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionAsString(false);
				return ValueLinkSource.GetConstantValueLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "LAST")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionAsString(false);
				return ValueLinkSource.GetRecordExpressionValueLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "OPEN")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionFieldAsString("Open", false);
				return ValueLinkSource.GetRecordExpressionValueLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "HIGH")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionFieldAsString("High", false);
				return ValueLinkSource.GetRecordExpressionValueLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "LOW")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionFieldAsString("Low", false);
				return ValueLinkSource.GetRecordExpressionValueLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "CHANGE")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionFieldAsString("Change", false);
				return ValueLinkSource.GetRecordExpressionValueLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "TIME")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionAsString(false);
				return ValueLinkSource.GetRecordExpressionTimeLinkString(expressionToUse);
			}
			else if(qColumn.fld.Name.ToUpper() == "RECENT")
			{
				string expressionToUse = myParent.InPrintPage ? mySnapshotExpression : GetExpressionFieldAsString("Recent", false);
				return ValueLinkSource.GetRecordExpressionValueLinkString(expressionToUse);
			}
			else
			{
				return "";
			}
		}


		/// <summary>
		/// Any record-field column yields a link built from the stored expression and that field's
		/// RtdName; other columns yield empty text.
		/// </summary>
		private string GetRtdLink(object extColId, bool isSnapshot)
		{
			if(extColId == null) return "";

			SQColumn qColumn = (SQColumn)extColId;
			if(qColumn.IsRecordField())
			{
				// quotes expressions does not use expression translation
				return ValueLinkSource.GetRtdQuoteLinkString(myExpression, qColumn.fld.RtdName, isSnapshot);
			}
			else
			{
				return "";
			}
		}


		// road to existence methods
		#region property exposure

		public string GetExpressionAsString(bool stripEqSign)
		{
			// For example "=A+B" gives "A+B" when stripping; an expression without a leading '='
			// is returned unchanged either way.
			if(stripEqSign && myExpression.StartsWith("="))
			{
				return myExpression.Substring(1);
			}
			else
			{
				return myExpression;
			}
		}

		/// <summary>
		/// For example, a stored "=ABC" with field "Open" gives "=(ABC).Open", or "(ABC).Open" when
		/// stripEqSign is true.
		/// </summary>
		private string GetExpressionFieldAsString(string field, bool stripEqSign)
		{
			if(stripEqSign)
			{
				return "(" + GetExpressionAsString(true) + ")." + field;
			}
			else
			{
				return "=(" + GetExpressionAsString(true) + ")." + field;
			}
		}

		public string ShortErgonomicName
		{
			get
			{
				// myRecordSource is null after a failed Init, so the expression text stands in for
				// the name.
				if(myRecordSource != null) return myErgonomicName.ShortName;
				else return myExpression;
			}
		}

		public string LongErgonomicName
		{
			get
			{
				if(myRecordSource != null) return myErgonomicName.LongName;
				else return myExpression;
			}
		}

		public string ErgonomicName
		{
			get
			{
				// Expanded expressions follow the parent's ShowExpandedExpressions option and all
				// others follow ShowLongErgonomicName. Both options only choose between the long
				// and short names.
				if(IsExpandedExpression)
				{
					if(myParent.ShowExpandedExpressions) return LongErgonomicName;
					else return ShortErgonomicName;
				}
				else
				{
					if(myParent.ShowLongErgonomicName) return LongErgonomicName;
					else return ShortErgonomicName;
				}
			}
		}

		private string GetFieldAsString(RecordField field)
		{
			// An invalid row shows its error message in every numeric cell. A Price is formatted
			// directly, an int is widened to double, and any other value is cast to double. A NaN
			// double gives empty text before formatting with the record's format definition.
			if(myIsInvalidExpression) return myErrorText;
			object fieldValue = myRecord.ReadField(field);
			Price priceValue;
			if(fieldValue is Price) priceValue = (Price)fieldValue;
			else if(fieldValue is int)
			{
				double doubleValue = (int)fieldValue;
				if(Double.IsNaN(doubleValue)) return "";
				priceValue = new Price(doubleValue);
			}
			else
			{
				double doubleValue = (double)fieldValue;
				if(Double.IsNaN(doubleValue)) return "";
				priceValue = new Price(doubleValue);
			}
			return myFormatDef.FormatDef.Format(priceValue);
		}

		private string GetTimeAsString()
		{
			// The same "***" placeholder used for an empty snapshot marks the time of an invalid
			// row.
			if(myIsInvalidExpression) return "***";
			return TimeDisplay.Format((DateTime)myRecord.ReadField(StandardRecordFields.LAST_TIME), myTimeZoneOffset);
		}

		private bool IsExpandedExpression
		{
			get
			{
				// Guards the null record of a failed Init, so ErgonomicName falls back to the
				// short name setting without reading fields.
				if(myRecord == null) return false;
				return (bool)myRecord.ReadField(SSRecordFields.IsExpandedExpression);
			}
		}

		private string ExpandedExpression
		{
			get
			{
				if(myRecord == null) return "***";
				return (string)myRecord.ReadField(SSRecordFields.ExpandedExpression);
			}
		}
		#endregion // property exposure

		#region editability methods

		/// <summary>
		/// Only the symbol column is editable. The menu title shortens text longer than 10
		/// characters to its first 7 plus "..."; for example "=ABCDEFGHIJK" becomes "=ABCDEF...".
		/// </summary>
		public SQRowEditInfo GetEditInfo(SQColumn extColId)
		{
			SQRowEditInfo editInfo = new SQRowEditInfo();

			editInfo.isEditable = extColId.IsSymbol();
			editInfo.isUpdatable = false;
			editInfo.initEditCtx = myExpression;
			string symbolText = editInfo.initEditCtx.Length > 10 ? editInfo.initEditCtx.Substring(0, 7) + "..." : editInfo.initEditCtx;
			editInfo.editActionTitle = "&Expression '" + symbolText + "'";
			editInfo.editFont = null;

			return editInfo;
		}

		public bool ShouldRemoveAfterIPE(bool isCanceled)
		{
			return false;
		}

		/// <summary>
		/// Returns true even when the new text fails to build a record. The failure shows through
		/// IsValid, the error cell text and the red status dot.
		/// </summary>
		public bool SetEditText(object extColId, string editCtx)
		{
			DeInit();
			Init(editCtx, myParent.InstrumentSource.Kit);
			return true; // update was successful
		}
		#endregion // editability methods

		#endregion // IQRow methods

		#region IQRowStatusRoad implementation


		public bool IsSymbolRow()
		{
			return false;
		}

		public bool IsSymbolOrExpressionRow()
		{
			return true;
		}

		public string GetSymbol()
		{
			return myExpression;
		}

		/// <summary>
		/// Adds a reference on the caller's behalf; the caller must balance it with
		/// DecrementRefCount.
		/// </summary>
		public RecordDataSource GetRecordDataSource()
		{
			myRecordSource.IncrementRefCount();
			return myRecordSource;
		}

		#endregion

		#region road to existance methods

		public bool IsValid()
		{
			return !myIsInvalidExpression;
		}

		/// <summary>
		/// curStatusCode returns the stored snapshot status once the parent is printing, so the
		/// live status is captured only if this runs before InPrintPage becomes true.
		/// </summary>
		public void CreateSnapshot()
		{
			mySnapshotExpression = ErgonomicName;
			mySnapshotLast = GetFieldAsString(StandardRecordFields.LAST);
			mySnapshotOpen = GetFieldAsString(StandardRecordFields.OPEN);
			mySnapshotHigh = GetFieldAsString(StandardRecordFields.HIGH);
			mySnapshotLow = GetFieldAsString(StandardRecordFields.LOW);
			mySnapshotChange = GetFieldAsString(StandardRecordFields.NET_CHANGE);
			mySnapshotRecent = GetFieldAsString(StandardRecordFields.RECENT);
			mySnapshotTime = GetTimeAsString();
			mySnapshotStatus = curStatusCode();
		}

		/// <summary>
		/// Restores the placeholders, so printing without a fresh snapshot shows "***" and the
		/// Error status dot.
		/// </summary>
		public void DropSnapshot()
		{
			mySnapshotExpression = "***";
			mySnapshotLast = "***";
			mySnapshotOpen = "***";
			mySnapshotHigh = "***";
			mySnapshotLow = "***";
			mySnapshotChange = "***";
			mySnapshotRecent = "***";
			mySnapshotTime = "***";
			mySnapshotStatus = StatusCode.Error;
		}

		/// <summary>
		/// Always reports -1, and assignments are ignored.
		/// </summary>
		public int PrevRowCount
		{
			get{ return -1; }
			set{}
		}

		/// <summary>
		/// Checks run in order: a non-symbol column gives empty text, then an invalid expression
		/// gives its error. After that come the record's Error description and the season-average
		/// source's own text. An Ok status gives the long name when it starts with "{" and the
		/// short name otherwise; any other status gives empty text.
		/// </summary>
		public string GetCellToolTip(SQColumn extColId)
		{
			if(!extColId.IsSymbol()) return "";
			if(myIsInvalidExpression) return myErrorText;
			if(myRecord.StatusCode == StatusCode.Error)
			{
				return myRecord.StatusDescription.ToString();
			}
			else if(myRecordSource != null && myRecordSource is SeasonAverageRecordDataSource)
			{
				return ((SeasonAverageRecordDataSource)myRecordSource).ToolTipText;
			}
			else if(myRecord.StatusCode == StatusCode.Ok)
			{
				if(LongErgonomicName.StartsWith(@"{")) return LongErgonomicName;
				else return ShortErgonomicName;
			}
			else
			{
				return "";
			}
		}

		#endregion

		#region ISymbolEditReplacer

		/// <summary>
		/// Compares the whole stored expression with oldSymbol, ignoring case under the invariant
		/// culture. For example "=abc" matches "=ABC", but "=ABC+1" does not. Returns the number of
		/// cells replaced, 0 or 1, and rebuilds using myParent.Kit.
		/// </summary>
		public int ReplaceSymbol(string oldSymbol, string newSymbol)
		{
			if(myExpression.ToUpper(CultureInfo.InvariantCulture) != oldSymbol.ToUpper(CultureInfo.InvariantCulture))
				return 0; // cell not replaced

			DeInit();
			Init(newSymbol, myParent.Kit);

			if(myGUIProxy != null) myGUIProxy.RowChanged();
			return 1; // cell replaced
		}

		#endregion // ISymbolEditReplacer
	}
}
