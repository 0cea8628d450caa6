/*
 * Shows a time series as a table, with a header control docked on top naming the columns and a
 * grid below drawing the rows. The setup methods (both SetFieldsAndDataSource overloads and
 * SetDataSource) rebuild the header items from a field list or a data source, hand the series to
 * the grid, and enable the header only when a series, a format and a time zone offset are all
 * given. During each rebuild they detach OnColumnsChanged and suspend grid layout, then reattach
 * the handler, resume layout and recalculate widths. The control holds one counted reference on
 * its current data source and one on each ergonomic name it maps to a header item, and releases
 * them when they are replaced or disposed. Key, drag and fields-changed notifications from the
 * grid are routed back through this control.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace     DalleZo.Avalanche.TimeSeriesGUIUtils
	{
	/// <summary>
	/// Summary description for TimeSeriesTabularDisplayControl.
	/// </summary>
	[Serializable()]
	public class TimeSeriesTabularDisplayControl	: System.Windows.Forms.UserControl,
													ISerializable,
													IDeserializationCallback,
													DomObjectContainer,
													DomObject,
													IdleTimeCountingObject
		{

        /// <summary>
        /// Maps each ErgonomicName this control has subscribed to onto the header item that shows
        /// its short name, so OnErgonomicNameChanged can retitle that item; ClearErgonomicNamesMap
        /// unsubscribes and releases every key.
        /// </summary>
        private Hashtable myErgonomicNameToHeaderItem = new Hashtable();
        public TimeSeriesTabularDisplayControl()
			{
			// This call is required by the Windows.Forms Designer.
            SetStyle(ControlStyles.Selectable, true);
			InitializeComponent();

            // Default columns shown until a setup call rebuilds the header; rebuilding header
            // items clears and replaces them.
            myHeader.Items.Add(new HeaderItem("Date", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            myHeader.Items.Add(new HeaderItem("Open", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            myHeader.Items.Add(new HeaderItem("High", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            myHeader.Items.Add(new HeaderItem("Low", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            myHeader.Items.Add(new HeaderItem("Close", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            myHeader.Items.Add(new HeaderItem("Volume", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            myHeader.Items.Add(new HeaderItem("Open Interest", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true));
            // Index 4 is the fifth item added, "Close", which starts hidden.
            myHeader.Items[4].Visible = false;
            myHeader.CenterText = true;
            myHeader.SortAscending = false;
            myHeader.SortByColumn = 0;
            // Stays disabled until a setup call supplies a series, a format and a time zone offset
            // together.
            myHeader.Enabled = false;



            // OnColumnsChanged is detached around every rebuild below, so header changes made by
            // this control do not trigger partial grid repaints or clear the saved fields and
            // width ratios.
            myHeader.ColumnsChanged += new ColumnsChangedType(this.OnColumnsChanged);
			myHeader.SortingChanged += new SortingChangedType(this.OnSortingChanged);
			myHeader.ColumnMoved += new ColumnMovedType(this.OnColumnMoved);

			// Any time display change repaints the whole grid; Dispose detaches this handler
			// again.
			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(this.OnTimeDisplayChanged);

			// Header and grid share one set of drag handlers, so the single myDNDPainter field
			// tracks feedback for whichever of the two the pointer is over.
			myHeader.DragEnter += new DragEventHandler(this.DragEnterHandler);
			myGrid.DragEnter += new DragEventHandler(this.DragEnterHandler);
			myHeader.DragDrop += new DragEventHandler(this.DragDropHandler);
			myGrid.DragDrop += new DragEventHandler(this.DragDropHandler);
			myHeader.DragOver += new DragEventHandler(this.DragOverHandler);
			myGrid.DragOver += new DragEventHandler(this.DragOverHandler);
			myHeader.DragLeave += new EventHandler(this.DragLeaveHandler);
			myGrid.DragLeave += new EventHandler(this.DragLeaveHandler);

			// Grid key events are re-raised as this control's own key events, so subscribers to
			// the control see keys typed into the grid.
			myGrid.KeyDown += new KeyEventHandler(this.myGrid_KeyDown);
			myGrid.KeyPress += new KeyPressEventHandler(this.myGrid_KeyPress);
			myGrid.KeyUp += new KeyEventHandler(this.myGrid_KeyUp);
            // The grid calls OnFieldsChanged with a series so the header is rebuilt for that
            // series' fields.
            myGrid.FieldsChangedDelegate = new FieldsChanged(this.OnFieldsChanged);

			myHeader.AllowDrop = true;
			myGrid.AllowDrop = true;

			// Makes the grid the control that receives keyboard input inside this user control.
			ActiveControl = myGrid;
			}

		/// <summary>
		/// Restores no state; it only runs the default constructor, matching GetObjectData, which
		/// writes nothing.
		/// </summary>
		public TimeSeriesTabularDisplayControl(SerializationInfo info, StreamingContext context)
			:this()
			{
			}

		// nothing to do here for this object, but we need it anyway,
		// cause IDeserializationCallback is required by .NET to be implemented.
		#region IDeserializationCallback Members

		public void OnDeserialization(object sender)
			{
			}

		#endregion


		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}
		#endregion

        #region DomObjectContainer Members

        /// <summary>
        /// Exposes the header as the only sub-object, under the key "HeaderCtrl".
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("HeaderCtrl", myHeader);
        }

        public void ResetIdleCount()
        {
            this.myGrid.ResetIdleCount();
        }
        #endregion


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
			{
			if(disposing)
				{
				GC.SuppressFinalize(this);
				}

			if( disposing )
				{
				// Detaches the header and time display handlers that the constructor attached; the
				// handlers on the grid and on the header's drag events are left in place.
				myHeader.ColumnsChanged -= new ColumnsChangedType(this.OnColumnsChanged);
				myHeader.SortingChanged -= new SortingChangedType(this.OnSortingChanged);
				myHeader.ColumnMoved -= new ColumnMovedType(this.OnColumnMoved);

				TimeDisplay.TimeDisplayChanged -= new TimeDisplayChanged(this.OnTimeDisplayChanged);

				// Releases the one reference that a setup call took on the data source.
				if(myDataSource != null)
					{
					myDataSource.DecrementRefCount();
					myDataSource = null;
					}
                // Unsubscribes from and releases every ergonomic name still mapped to a header
                // item.
                ClearErgonomicNamesMap();
                if( components != null ){

					components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		private DalleZo.Avalanche.Header.HeaderControl myHeader;
		private GridControl myGrid;
		private System.ComponentModel.Container components = null;

		public event LastBarChanged LastBarChangedEvent;
		public event AlNumPressed AlNumPressedEvent;
		public event HomePressed HomePressedEvent;

		/// <summary>
		/// The grid is constructed with this control and the header, so it can reach back to both.
		/// </summary>
		private void InitializeComponent()
			{
			this.myHeader = new DalleZo.Avalanche.Header.HeaderControl();
            this.myGrid = new GridControl(this,myHeader);
			this.SuspendLayout();
			// 
			// myHeader
			// 
			this.myHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.myHeader.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.myHeader.Name = "myHeader";
			this.myHeader.Size = new System.Drawing.Size(368, 24);
			this.myHeader.TabIndex = 0;
			this.myGrid.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.myGrid.Name = "myGrid";
            this.myGrid.Size = new System.Drawing.Size(368, 248);
            this.myGrid.TabIndex = 1;
			// 
			// TimeSeriesTabularDisplayControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																	  this.myHeader,
																	  this.myGrid});
			this.Name = "TimeSeriesTabularDisplayControl";
			this.Size = new System.Drawing.Size(368, 248);
			this.ResumeLayout(false);

			}


		/// <summary>
		/// Stored on the grid, which owns row painting; this control only passes the value through.
		/// </summary>
		public RowBackgroundColorDelegateType RowBackgroundColorDelegate
			{
			get { return myGrid.RowBackgroundColorDelegate; }
			set { myGrid.RowBackgroundColorDelegate = value; }
			}


		public PopupMenuItemsDelegateType PopupMenuItemsDelegate
			{
			set
				{
				myGrid.PopupMenuItemsDelegate = value;
                // The header uses its own delegate type, so the value is wrapped in a new header
                // delegate bound to the same target; the property has no getter.
                myHeader.PopupMenuItemsDelegate = new DalleZo.Avalanche.Header.PopupMenuItemsDelegateType(value);
				}
			}

		public UnknownTypeDelegateType UnknownTypeDelegate
			{
			get { return myGrid.UnknownTypeDelegate; }
			set { myGrid.UnknownTypeDelegate = value; }
			}


		public UnknownTypeToolTipDelegateType UnknownTypeToolTipDelegate
			{
			get { return myGrid.UnknownTypeToolTipDelegate; }
			set { myGrid.UnknownTypeToolTipDelegate = value; }
			}

		public TimeToolTipDelegateType TimeToolTipDelegate
			{
			get { return myGrid.TimeToolTipDelegate; }
			set { myGrid.TimeToolTipDelegate = value; }
			}

		public TimeToolTipDelegateType ExchangeTimeToolTipDelegate
			{
			get { return myGrid.ExchangeTimeToolTipDelegate; }
			set { myGrid.ExchangeTimeToolTipDelegate = value; }
			}

		public FilterDataDelegateType FilterDataDelegate
			{
			get { return myGrid.FilterDataDelegate; }
			set { myGrid.FilterDataDelegate = value; }
			}

		/// <summary>
		/// Gets the Header Control which is visible at the top of this control. By modifying
		/// the properties of the header control, you may choose which column will be displayed and
		/// in what order for this control. Changes will reflect in this TimeSeriesTabularDisplayControl
		/// after you call the Refresh function. Use this only if you want to display data in a different
		/// order than originally specified when calling SetFieldsAndDataSource since once that function
		/// is called, the column order will be overwritten by the original order passed there.
		/// </summary>
		public DalleZo.Avalanche.Header.HeaderControl Header
			{
			get { return myHeader; }
			}

		/// <summary>
		/// Fields are the Tags of the leaf columns in current display order; leaf columns without a
		/// Tag are skipped.
		/// </summary>
		public TimeSeriesField[] Fields
			{
			get
				{
				ArrayList list = new ArrayList();
				HeaderItem[] headerItems = myHeader.LeafColumns;
				for(int i=0; i<headerItems.Length; i++)
					if(headerItems[i].Tag != null)
						list.Add(headerItems[i].Tag);
				return (TimeSeriesField[])list.ToArray(typeof(TimeSeriesField));
				}
			set
				{
				// Every field starts visible; the array length must equal the field count for the
				// overload's Param.Check.
				bool[] visList = new bool[value.Length];
				for(int i=0; i<visList.Length; ++i)
					visList[i] = true;
				// No series, format or time zone offset is passed, so the header ends up disabled
				// and the grid gets a null series.
				SetFieldsAndDataSource(value, visList, null, null, null);
				}
			}

		/// <summary>
		/// Field order last passed to SetFieldsAndDataSource; OnFieldsChanged reapplies it after
		/// each rebuild. SetDataSource and any user column change or move set it to null, after
		/// which rebuilds keep the order SetHeaderItems produces.
		/// </summary>
		TimeSeriesField[] mySavedFields = null;
		/// <summary>
		/// Same walk as Fields, but columns hidden in the header are skipped as well.
		/// </summary>
		public TimeSeriesField[] VisibleFields
			{
			get
				{
				ArrayList list = new ArrayList();
				HeaderItem[] headerItems = myHeader.LeafColumns;
				for(int i=0; i<headerItems.Length; i++)
					if((headerItems[i].Tag != null) && (headerItems[i].Visible == true))
						list.Add(headerItems[i].Tag);
				return (TimeSeriesField[])list.ToArray(typeof(TimeSeriesField));
				}
			}

		/// <summary>
		/// Setting both keeps the header's sort arrow in step with the grid's row order; the getter
		/// reads only the grid.
		/// </summary>
		public bool SortAscending
			{
			get { return myGrid.SortAscending; }
			set { myGrid.SortAscending = value; myHeader.SortAscending = value; }
			}

		/// <summary>
		/// Width ratios requested by the caller. The setter keeps them even when their length
		/// differs from the header's, and the getter returns them in preference to the header's
		/// own; for example three ratios set while the header has five are stored but not applied,
		/// and OnFieldsChanged applies them once a rebuild yields three. Setup calls and user
		/// column changes or moves clear them.
		/// </summary>
		double[] mySavedWidthRatios = null;
		public double[] HeaderWidthRatios
			{
			get
				{
				if(mySavedWidthRatios != null)
					return mySavedWidthRatios;
				return myHeader.ColumnWidthRatios;
				}
			set
				{
				mySavedWidthRatios = value;
				if(myHeader.ColumnWidthRatios.Length == value.Length)
					myHeader.ColumnWidthRatios = value;
				}
			}

		/// <summary>
		/// Get or Set a SimpleTimeSeriesProperties object. May be used to get SimpleTimeSeriesProperties
		/// from an instance object then set those properties to another TimeSeriesTabularDisplayControl. 
		/// This way, both controls will maintain the same TimeSeriesProperties.
		/// </summary>
		public DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties TimeSeriesProperties
			{
			get
				{
				return myGrid.TimeSeriesProperties;
				}
			set
				{
				myGrid.TimeSeriesProperties = value;

				// Overwrites any earlier MarkHours setting: on only when the aggregation has a
				// time part and is either not intraday or intraday with bars of at most 15
				// minutes. For example 5-minute bars give true, 60-minute bars false, and an
				// aggregation without time false.
				myGrid.MarkHours = (value.Aggregation.HasTime && (value.Aggregation.AggregationType != DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday || value.Aggregation.IntradayMinutes <= 15) );
				}
			}

		/// <summary>
		/// Gets or sets whether horizontal grid lines are displayed.
		/// </summary>
		public bool HGridLines
			{
			get { return myGrid.HGridLines; }
			set { myGrid.HGridLines = value; }
			}

		/// <summary>
		/// Gets or sets whether vertical grid lines are displayed.
		/// </summary>
		public bool VGridLines
			{
			get { return myGrid.VGridLines; }
			set { myGrid.VGridLines = value; }
			}

		/// <summary>
		/// Gets or sets whether midnight rows should be marked by a '---' text in this control.
		/// </summary>
		public bool MarkHours
			{
			get { return myGrid.MarkHours; }
			set { myGrid.MarkHours = value; }
			}

		/// <summary>
		/// If true, Header control will allow user to change order of columns.
		/// </summary>
		public bool ColumnMovingEnabled
			{
			get { return myHeader.MovingEnabled; }
			set { myHeader.MovingEnabled = value; }
			}


		/// <summary>
		/// Gets or sets grid line width. Default is 1.
		/// </summary>
		public int GridLinesWidth
			{
			get { return myGrid.GridlinesWidth; }
			set { myGrid.GridlinesWidth = value; }
			}

		/// <summary>
		/// Gets or sets grid color.
		/// </summary>
		public Color GridColor
			{
			get { return myGrid.GridColor; }
			set { myGrid.GridColor = value; }
			}

		/// <summary>
		/// Gets or sets text color (in cells).
		/// </summary>
		public Color TextColor
			{
			get { return myGrid.TextColor; }
			set { myGrid.TextColor = value; }
			}

		/// <summary>
		/// Gets or sets background color.
		/// </summary>
		public Color BackgroundColor
			{
			get { return myGrid.BackgroundColor; }
			set { myGrid.BackgroundColor = value; }
			}

		/// <summary>
		/// Gets array of strings representing column names. This list includes
		/// the Date field (at index 0) as well as Time field (only if TimeSeriesProperties.Aggregation.HasTime
		/// property of this TimeSeriesTabularDisplayControl object is true).
		/// </summary>
		public string[] ColumnNames
			{
			get { return myHeader.ColumnNames; }
			}

		/// <summary>
		/// Gets a bool array containing as many elements as in the ColumnNames property.
		/// Each element contains either true or false, specifying if corresponding column
		/// is visible or not.
		/// </summary>
		public bool[] ColumnVisibilities
			{
			get { return myHeader.ColumnVisibilities; }
			}


		/// <summary>
		/// Shows or hides the column/field for this control.
		/// Note that the index varies if HasTime is true. Index 0 =
		/// Date, index 1 = Time(only if HasTime is true), index 2 =
		/// Field 0 (first entry in Fields list).
		/// IMPLEMENTATION NOTE: once this function is entered, our
		/// layout changes needs to be suspended until HideColumn or
		/// ShowColumn functions complete (we don't want layout to change
		/// in between the 2 since we are trying to call several functions
		/// that will invalidate our layout).
		/// </summary>
		/// <param name="index">Index representing the column to hide or show.</param>
		/// <param name="visible">If true, specified column will be visible.</param>
		public void ShowColumn(int index, bool visible)
			{
			// The header's change event is detached, so it neither repaints part of the grid nor
			// clears the saved fields and width ratios; the whole grid is refreshed after layout
			// resumes instead.
			myHeader.ColumnsChanged -= new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.SuspendLayout();
			if(visible)
				myHeader.ShowColumn(index);
			else
				myHeader.HideColumn(index);
			myHeader.ColumnsChanged += new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.ResumeLayout();
			myGrid.Refresh();
			}

		/// <summary>
		/// Gets if specified Column (specified by the index) is visible or not.
		/// </summary>
		/// <param name="index">Index representing the column to hide or show.</param>
		/// <returns>True is specified column is visible, otherwise false.</returns>
		public bool IsColumnVisible(int index)
			{
			return myHeader.IsColumnVisible(index);
			}

		/// <summary>
		/// Picks the alignment from the field type: int, long and double go right, string and
		/// DateTime go left. Any other type asks UnknownTypeDelegate, whose return value replaces
		/// itemName as the caption; without that delegate the item stays left aligned under the
		/// given name. The last constructor argument is true only for DateTime fields.
		/// </summary>
		private HeaderItem CreateHeaderItemForField(string itemName, TimeSeriesField field)
			{
			DalleZo.Avalanche.Header.EHorAlign text = DalleZo.Avalanche.Header.EHorAlign.LEFT;
			System.Type fieldType = field.FieldType;
			if(fieldType == typeof(double) || fieldType == typeof(int) || fieldType == typeof(long))
				text = DalleZo.Avalanche.Header.EHorAlign.RIGHT;
			else if(fieldType == typeof(string) || fieldType == typeof(DateTime) )
				text = DalleZo.Avalanche.Header.EHorAlign.LEFT;
			else if(myGrid.UnknownTypeDelegate != null)
				{
				// Starts at Near, so a delegate that leaves the alignment unchanged, or sets a
				// value outside the three cases, yields LEFT.
				StringAlignment align1 = StringAlignment.Near;
				itemName = myGrid.UnknownTypeDelegate(null, field, ref align1);
				switch(align1)
					{
					case StringAlignment.Near:
						text = DalleZo.Avalanche.Header.EHorAlign.LEFT;
						break;
					case StringAlignment.Center:
						text = DalleZo.Avalanche.Header.EHorAlign.CENTER;
						break;
					case StringAlignment.Far:
						text = DalleZo.Avalanche.Header.EHorAlign.RIGHT;
						break;
					}
				}
			return new HeaderItem(itemName, text, 10, fieldType == typeof(DateTime));
			}

		/// <summary>
		/// A source with one field becomes a single header titled with the source's short name. A
		/// source with several fields becomes a centered parent 10 wide per field, with one
		/// sub-item per field titled by its DisplayName; three fields give a parent of width 30
		/// over three children of width 10. A source without fields adds nothing and its ergonomic
		/// name is never fetched.
		/// </summary>
		private void AddHeadersForDataSource(HeaderItemCollection headerItems, ChartDataSource dataSource)
			{
			TimeSeriesField[] nestedFields = dataSource.Fields;
			if (nestedFields.Length == 0)
				return;

			if(nestedFields.Length == 1)
				{
				ErgonomicName en = dataSource.GetErgonomicName();
				HeaderItem hi = CreateHeaderItemForField(en.ShortName, nestedFields[0]);
                en.ErgonomicNameChanged += new ErgonomicNameChanged(this.OnErgonomicNameChanged);
                // The name's reference is kept by the map until ClearErgonomicNamesMap releases
                // it.
                myErgonomicNameToHeaderItem[en] = hi;
                headerItems.Add(hi);
				}
			else
				{
				ErgonomicName en = dataSource.GetErgonomicName();
				HeaderItem parent = new HeaderItem(en.ShortName, DalleZo.Avalanche.Header.EHorAlign.CENTER, 10*nestedFields.Length);
                en.ErgonomicNameChanged += new ErgonomicNameChanged(this.OnErgonomicNameChanged);
                myErgonomicNameToHeaderItem[en] = parent;
				foreach(TimeSeriesField nestedField in nestedFields)
					parent.SubItems.Add(CreateHeaderItemForField(nestedField.DisplayName, nestedField));
				headerItems.Add(parent);
				}
			}

		/// <summary>
		/// Every column here is right aligned. Only a single-field source is titled and tracked by
		/// its ergonomic name; with several fields each gets a flat item titled by its DisplayName,
		/// and no name is fetched, so renames of the source do not reach those items.
		/// </summary>
		private void AddHeadersForSimpleDataSource(HeaderItemCollection headerItems, ChartDataSource dataSource)
			{
			TimeSeriesField[] nestedFields = dataSource.Fields;
			if (nestedFields.Length == 0)
				return;

			if(nestedFields.Length == 1)
				{
				ErgonomicName en = dataSource.GetErgonomicName();
                HeaderItem hi = new HeaderItem(en.ShortName, DalleZo.Avalanche.Header.EHorAlign.RIGHT, 10);
                en.ErgonomicNameChanged += new ErgonomicNameChanged(this.OnErgonomicNameChanged);
                myErgonomicNameToHeaderItem[en] = hi;
                headerItems.Add(hi);
				}
			else
				{
				foreach(TimeSeriesField nestedField in nestedFields)
					headerItems.Add(new HeaderItem(nestedField.DisplayName, DalleZo.Avalanche.Header.EHorAlign.RIGHT, 10));
				}
			}


		/// <summary>
		/// Nested composites are flattened recursively, so their leaf sources add headers at the
		/// same level, in order. Each source returned by GetDataSources is released once its
		/// headers are built.
		/// </summary>
		private void AddHeadersForDataSources(HeaderItemCollection headerItems, ChartDataSource[] dataSources)
			{
			foreach(ChartDataSource dataSource in dataSources)
				{
				if(dataSource is CompositeChartDataSource)
					AddHeadersForDataSources(headerItems, (dataSource as CompositeChartDataSource).GetDataSources());
				else
					AddHeadersForDataSource(headerItems, dataSource);
				dataSource.DecrementRefCount();
				}
			}



		/// <summary>
		/// Counts leaf fields with the same recursion and the same release of each returned source.
		/// For example a composite holding a one-field source and a composite of two two-field
		/// sources gives 1 + 2 + 2 = 5.
		/// </summary>
		private int CountFieldsForDataSources(ChartDataSource[] dataSources)
			{
			int count = 0;
			foreach(ChartDataSource dataSource in dataSources)
				{
				if(dataSource is CompositeChartDataSource)
					count += CountFieldsForDataSources((dataSource as CompositeChartDataSource).GetDataSources());
				else
					count += dataSource.Fields.Length;
				dataSource.DecrementRefCount();
				}
			return count;
			}


		/// <summary>
		/// SetHeaderItems tags leaf columns with series fields by position, so it may rebuild only
		/// when the source's leaf field count equals the series' field count.
		/// </summary>
		private bool CheckDSTSFieldsMatch(ChartDataSource dataSource, DalleZo.Avalanche.TimeSeriesSuite.TimeSeries t)
			{
			int numDataSourceFields;
			if(dataSource is CompositeChartDataSource)
				numDataSourceFields = CountFieldsForDataSources((dataSource as CompositeChartDataSource).GetDataSources());
			else
				numDataSourceFields = dataSource.Fields.Length;

			return (numDataSourceFields == t.Fields.Length);
			}

		private void SetHeaderItems(ChartDataSource dataSource, DalleZo.Avalanche.TimeSeriesSuite.TimeSeries t)
			{
			// On a mismatch the existing header items and the name map are left untouched.
			if(!CheckDSTSFieldsMatch(dataSource, t))
				return;

			ClearErgonomicNamesMap();
			myHeader.Items.Clear();
			// Date always comes first; a Time column follows only when the series' aggregation has
			// a time part.
			myHeader.Items.Add(new HeaderItem("Date", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true, new DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField("Date", typeof(DateTime)), new HeaderItem[0]));


			Aggregation agr = t.GetAggregation();
			if(agr.HasTime)
				myHeader.Items.Add(new HeaderItem("Time", DalleZo.Avalanche.Header.EHorAlign.LEFT, 10, true, new DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField("Time", typeof(DateTime)), new HeaderItem[0]));

			if(dataSource is CompositeChartDataSource)
				AddHeadersForDataSources(myHeader.Items, (dataSource as CompositeChartDataSource).GetDataSources());
			else if(dataSource != null)
				AddHeadersForSimpleDataSource(myHeader.Items, dataSource);


			// Leaf 0 is Date and, with a time part, leaf 1 is Time, so series field i goes to leaf
			// i+1 or i+2. For example with time and three fields, the fields tag leaves 2, 3 and
			// 4. The count check above makes the leaf count match.
			TimeSeriesField[] fields = t.Fields;
            
			HeaderItem[] items = myHeader.LeafColumns;
			for(int i=0; i<fields.Length; i++)
				items[i+1 + (t.GetAggregation().HasTime ? 1 : 0)].Tag = fields[i];

			// Sorts by the first top-level item whose Tag is a DateTime field.
			for(int j = 0; j < myHeader.Items.Count; j++)
				{
				if(myHeader.Items[j].Tag != null)
					{
					if(((TimeSeriesField)myHeader.Items[j].Tag).FieldType == typeof(DateTime))
						{
						myHeader.SortByColumn = j;
						break;
						}
					}
				}
			}


        /// <summary>
        /// Called before each header rebuild and on dispose, so replaced header items stop
        /// receiving renames and the name references are given back.
        /// </summary>
        private void ClearErgonomicNamesMap()
        {
            foreach (ErgonomicName en in myErgonomicNameToHeaderItem.Keys)
            {
                en.ErgonomicNameChanged -= new ErgonomicNameChanged(this.OnErgonomicNameChanged);
                en.DecrementRefCount();
            }
            myErgonomicNameToHeaderItem.Clear();
        }

        /// <summary>
        /// Reorders top-level header items, and in the complex case sub-items within a group, so
        /// that their Tag names follow the order of fields. Nothing happens when fields is null or
        /// its length differs from the leaf column count. Every item searched must carry a
        /// TimeSeriesField Tag.
        /// </summary>
        private void RearrangeHeaderItems(TimeSeriesField[] fields, bool isComplex)
			{
			if(fields == null || (myHeader.LeafColumnsCount != fields.Length))
				return;

			HeaderItemCollection items = myHeader.Items;
			if(!isComplex)
				{
				// Selection-style pass: for each position i, the item matching fields[i] is
				// searched from i onward and moved to i. The last field needs no search because
				// the one remaining item is already in place. For example items [A,B,C] with
				// fields [C,A,B]: i=0 finds C at 2 and moves it to 0, giving [C,A,B]; i=1 finds A
				// already at 1.
				for(int i=0; i<fields.Length-1; i++)
					{
					HeaderItem itemToMove;
					int j, indexToMove;

					indexToMove = -1;
					for(j=i; j<items.Count; j++)
						{
						if(((TimeSeriesField)items[j].Tag).Name == fields[i].Name)
							{
							indexToMove = j;
							break;
							}
						}

					if(i != indexToMove)
						{
						// A field whose name has no matching item stops all further reordering.
						if(indexToMove == -1)
							break;

						itemToMove = items[indexToMove];
						items.RemoveAt(indexToMove);
						items.AddAt(i, itemToMove);
						}
					}
				}
			else
				{
				// childIndex is the next top-level slot to fill; a group of sub-items takes one
				// slot while it may satisfy several consecutive fields.
				int childIndex = 0;
				for(int i=0; i<fields.Length-1; i++)
					{
					HeaderItem itemToMove;
					int j, indexToMove;

					indexToMove = -1;
					for(j=childIndex; j<items.Count; j++)
						{
						if(items[j].SubItems.Count == 0)
							{
							// not a nested item
							if(((TimeSeriesField)items[j].Tag).Name == fields[i].Name)
								{
								indexToMove = j;
								break;
								}
							continue;
							}

						// nested items
						for(int k=0; k<items[j].SubItems.Count; k++)
							{
							// The matched sub-item moves to the front of its group. The following
							// fields that also belong to this group are then pulled into
							// consecutive sub-positions, advancing i. For example group [x,y,z]
							// with fields z, x and then an outside field: z moves to give [z,x,y],
							// x is already at subIndex 1, and the outside field ends the run.
							if(((TimeSeriesField)items[j].SubItems[k].Tag).Name == fields[i].Name)
								{
								itemToMove = items[j].SubItems[k];
								items[j].SubItems.RemoveAt(k);
								items[j].SubItems.AddAt(0, itemToMove);
								int subIndex = 1;
								// now move all the consequtive columns from the same item
								while(i < fields.Length)
									{
									bool nameFound = false;
									++i;
									for(int m=subIndex; m<items[j].SubItems.Count; m++)
										if(((TimeSeriesField)items[j].SubItems[m].Tag).Name == fields[i].Name)
											{
											nameFound = true;
											if(m > subIndex)
												{
												itemToMove = items[j].SubItems[m];
												items[j].SubItems.RemoveAt(m);
												items[j].SubItems.AddAt(subIndex, itemToMove);
												}
											++subIndex;
											break;
											}

									if(!nameFound)
										{
										// Steps back to the unmatched field, so the outer loop's
										// increment returns to it on the next slot.
										--i;
										break;
										}
									}
								indexToMove = j;
								break;
								}
							} // for(int k=0; k<items[j].SubItems.Count; k++) (nested items)

						if(indexToMove != -1)
							break;
						}


					// An item found exactly at childIndex is already in place; only items found
					// further right are moved left.
					if(indexToMove > childIndex)
						{
						itemToMove = items[indexToMove];
						items.RemoveAt(indexToMove);
						items.AddAt(childIndex, itemToMove);
						}

					if(indexToMove == -1)
						break;

					++childIndex;
					}
				}

			// Sorts by the first top-level item, after reordering, whose Tag is a DateTime field.
			for(int i = 0; i < myHeader.Items.Count; i++)
				{
				if(myHeader.Items[i].Tag != null)
					{
					if(((TimeSeriesField)myHeader.Items[i].Tag).FieldType == typeof(DateTime))
						{
						myHeader.SortByColumn = i;
						break;
						}
					}
				}
			}

		/// <summary>
		/// Saves the field order, clears saved width ratios, swaps the data source, builds headers
		/// and then reorders them to follow fields. An expression source wrapping a composite, when
		/// a series is given, gets its headers from the composite's leaf sources and is reordered
		/// in complex mode; any other source gets headers from itself when both it and the series
		/// are non-null.
		/// </summary>
		public void SetFieldsAndDataSource(TimeSeriesField[] fields,
											ChartDataSource dataSource,
											DalleZo.Avalanche.TimeSeriesSuite.TimeSeries t, 
											LiveFormatDef fd,
											TimeZoneOffset tzo)
			{
			mySavedFields = fields;
			mySavedWidthRatios = null;
			myHeader.ColumnsChanged -= new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.SuspendLayout();

            ChartDataSource tmp = myDataSource;
            myDataSource = dataSource;
            // The new source is referenced before the old one is released, so passing the current
            // source again never drops its count to zero in between.
            if (myDataSource != null) myDataSource.IncrementRefCount();
            if (tmp != null) tmp.DecrementRefCount();

			bool isComplex = false;
			if(dataSource is ExpressionChartDataSource)
				{
				// The inner source is released on both branches once it has been examined.
				ChartDataSource inner = (dataSource as ExpressionChartDataSource).GetInnerDataSource();
				if(inner is CompositeChartDataSource && t != null)
					{
					SetHeaderItems(inner as CompositeChartDataSource, t);
					inner.DecrementRefCount();
					myGrid.SetDataSource(t, fd, tzo);
					isComplex = true;
					}
				else
					inner.DecrementRefCount();
				}
			
			if(!isComplex)
				{
				if(dataSource != null && t !=  null)
					SetHeaderItems(dataSource, t);
				myGrid.SetDataSource(t, fd, tzo);
				}

			RearrangeHeaderItems(fields, isComplex);

			myHeader.ColumnsChanged += new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.ResumeLayout();

			// The header takes input only when series, format and time zone offset are all
			// present.
			if (t != null && fd != null && tzo != null )
				myHeader.Enabled = true;
			else
				myHeader.Enabled = false;

            // Widths are recalculated and layout redone, because the rebuild may change the
            // header's columns and its recommended height.
            myHeader.RecalcWidths();
			PerformLayout();
			Invalidate(true);
			}

		/// <summary>
		/// Sets the columns and their order (left to right) to display in this control.
		/// Each TimeSeriesField in the fields array represents a column in this control.
		/// The order of columns in the 'fields' array will represent the order
		/// in which they will be displayed. 
		/// </summary>
		/// <param name="fields">Array containing the columns and their order (left to right) to display in this control.</param>
		/// <param name="visibilityList">Array with one entry per field, specifying if the corresponding column is visible.</param>
		public void SetFieldsAndDataSource(TimeSeriesField[] fields, 
											bool[] visibilityList,
											DalleZo.Avalanche.TimeSeriesSuite.TimeSeries t, 
											LiveFormatDef fd,
											TimeZoneOffset tzo)
			{
			// Builds one flat, untracked header item per field, tagged with that field and given
			// its visibility, with no Date or Time columns added, and drops any held data source.
			// The two arrays must be the same length; for example fields [Open, Close] with [true,
			// false] give two columns with Close hidden. Sorting starts on the first DateTime
			// field among them.
			Param.Check(fields.Length == visibilityList.Length);
			mySavedFields = fields;
			mySavedWidthRatios = null;
			ClearErgonomicNamesMap();
			myHeader.ColumnsChanged -= new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.SuspendLayout();
			if(myDataSource != null)
				{
				myDataSource.DecrementRefCount();
				myDataSource = null;
				}
			HeaderItemCollection items = myHeader.Items;
			items.Clear();
			for(int i=0; i<fields.Length; i++)
				{
				HeaderItem item = CreateHeaderItemForField(fields[i].DisplayName, fields[i]);
				item.Tag = fields[i];
				item.Visible = visibilityList[i];
				items.Add(item);
				}
			for(int i = 0; i < myHeader.Items.Count; i++)
				{
				if(myHeader.Items[i].Tag != null)
					{
					if(((TimeSeriesField)myHeader.Items[i].Tag).FieldType == typeof(DateTime))
						{
						myHeader.SortByColumn = i;
						break;
						}
					}
				}
			myGrid.SetDataSource(t, fd , tzo);
			myHeader.ColumnsChanged += new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.ResumeLayout();
			if (t != null && fd != null && tzo != null )
				myHeader.Enabled = true;
			else
				myHeader.Enabled = false;
            myHeader.RecalcWidths();
            PerformLayout();
			Invalidate(true);
			}

		/// <summary>
		/// Same flow as the first SetFieldsAndDataSource overload, but with no field order to
		/// restore: saved fields are cleared, so OnFieldsChanged later keeps the order
		/// SetHeaderItems produces.
		/// </summary>
		public void SetDataSource(ChartDataSource dataSource, DalleZo.Avalanche.TimeSeriesSuite.TimeSeries t, LiveFormatDef fd, TimeZoneOffset tzo)
			{
			mySavedFields = null;
			mySavedWidthRatios = null;
			myHeader.ColumnsChanged -= new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.SuspendLayout();

            ChartDataSource tmp = myDataSource;
            myDataSource = dataSource;
            if (myDataSource != null) myDataSource.IncrementRefCount();
            if (tmp != null) tmp.DecrementRefCount();

			bool isComplex = false;
			if(dataSource is ExpressionChartDataSource)
				{
				ChartDataSource inner = (dataSource as ExpressionChartDataSource).GetInnerDataSource();
				if(inner is CompositeChartDataSource)
					{
					SetHeaderItems(inner as CompositeChartDataSource, t);
					inner.DecrementRefCount();
					myGrid.SetDataSource(t, fd, tzo);
					isComplex = true;
					}
				else
					{
					inner.DecrementRefCount();
					}
				}

			if(!isComplex)
				{
				if(dataSource != null && t != null)
					SetHeaderItems(dataSource, t);
				myGrid.SetDataSource(t, fd, tzo);
				}

			myHeader.ColumnsChanged += new ColumnsChangedType(this.OnColumnsChanged);
			myGrid.ResumeLayout();
			if (t != null && fd != null && tzo != null )
				myHeader.Enabled = true;
			else
				myHeader.Enabled = false;
            myHeader.RecalcWidths();
			PerformLayout();
			Invalidate(true);
			}

		/// <summary>
		/// Reads the grid's cursor time; setting moves the grid to that time.
		/// </summary>
		public DateTime Time
			{
			get { return myGrid.CursorTime; }
			set { myGrid.SetTime(value); }
			}


		public TimeSpan TimeZoneOffset
			{
			get { return myGrid.TimeZoneOffset; }
			}
		/// <summary>
		/// Sets the time to the last (most recent) time available for this control,
		/// and enables the auto-advancing mode for this control so that this control will 
		/// automatically scroll to the newest date/time avaialble (last) date/time available
		/// if the list of available dates/times changes.
		/// </summary>
		public void GotoLastTime()
			{
			myGrid.GotoLastTime();
			}

		public bool IsOnLastBar
			{
			get { return myGrid.IsOnLastBar; }
			}

		internal void OnLastBarChanged(bool IsOnLastBar)
			{
			// Raised only when there are subscribers; these raisers are internal, so only code
			// inside this assembly can fire the events.
			if (LastBarChangedEvent != null)
				LastBarChangedEvent(IsOnLastBar);
			}

		internal void OnAlNumPressed(char key)
			{
			if(AlNumPressedEvent != null)
				AlNumPressedEvent(key);
			}

		internal void OnHomePressed()
			{
			if(HomePressedEvent != null)
				HomePressedEvent();
			}

		/// <summary>
		/// Only unhandled presses reach the base class and AlNumPressedEvent, and every such
		/// character is forwarded, whatever it is. Presses typed into the grid arrive here through
		/// myGrid_KeyPress.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
			{
			if(!e.Handled)
				{
				base.OnKeyPress(e);
				OnAlNumPressed(e.KeyChar);
				}
			}

		private void OnColumnsChanged(int parentColumn, int fromColumn)
			{
			mySavedFields = null;
			mySavedWidthRatios = null;
			// Repaints only from the changed column's left edge to the right edge of the control,
			// then Update paints at once instead of waiting. Any user column change also drops the
			// saved field order and width ratios.
			Rectangle r = new Rectangle(
				myHeader.ColumnLeft(parentColumn, fromColumn),
				0, Width, Height);
			myGrid.Invalidate(r);
			myGrid.Update();
			mySavedFields = null;
			mySavedWidthRatios = null;
			}

		private void OnSortingChanged(int column, bool ascending)
			{
			// The header already shows the new direction, so only the grid needs to be told.
			myGrid.SortAscending = ascending;
			}

		private void OnColumnMoved(int parentColumn, int fromIndex, int toIndex)
			{
			// A moved column invalidates the saved order and ratios, and the whole grid repaints
			// in the new column order.
			mySavedFields = null;
			mySavedWidthRatios = null;
			myGrid.Invalidate();
			}

		private void OnTimeDisplayChanged()
			{
			myGrid.Invalidate();
			}

		protected override void OnLayout(LayoutEventArgs e)
			{
			base.OnLayout(e);
			// The header takes its recommended height and the grid fills the rest; for example a
			// control 248 high with a 24-high header puts the grid at y 24, 224 high.
			myHeader.Height = myHeader.RecommendedHeight;
			myGrid.Bounds = new Rectangle(0, myHeader.Height, Width, Height-myHeader.Height);
			}

		protected override void OnFontChanged(EventArgs e)
			{
			base.OnFontChanged(e);
			// Both children take the control's font, and the header's height is recomputed for it.
			myHeader.Font = Font;
			myGrid.Font = Font;
			myHeader.Height = myHeader.RecommendedHeight;
			Invalidate();
			}

		protected override void OnGotFocus(EventArgs e)
			{
			// Focus is passed straight to the grid, and the base handler is not called.
			myGrid.Focus();
			}

		/// <summary>
		/// Holds one counted reference, taken by SetFieldsAndDataSource or SetDataSource and
		/// released on replacement, on the visibility overload or on dispose.
		/// </summary>
		ChartDataSource myDataSource = null;

		/// <summary>
		/// Passed to every feedback painter created when a drag enters.
		/// </summary>
		public string[] DNDSymbols = null;

		/// <summary>
		/// Exists only between a drag entering with an effect and the following drop or leave.
		/// </summary>
		DalleZo.Avalanche.DataExchange.DNDFeedbackPainter myDNDPainter;
		private void DragEnterHandler(object sender, DragEventArgs e)
			{
			// Sender-specific drag feedback is created only when an earlier handler has set a drop
			// effect. The other drag handlers use the painter only when Enter has created it.
			base.OnDragEnter(e);

			if (e.Effect != DragDropEffects.None)
				{
				// Feedback is drawn on whichever control, header or grid, raised the event.
				myDNDPainter = new DalleZo.Avalanche.DataExchange.DNDFeedbackPainter(sender as Control, false, DNDSymbols);
				myDNDPainter.Enter(new Point(e.X, e.Y));
				}
			}

		private void DragDropHandler(object sender, DragEventArgs e)
			{
			// A drop ends the feedback in the same way as a leave: the painter is told to leave,
			// disposed and cleared.
			base.OnDragDrop(e);
			if (myDNDPainter != null)
				{
				myDNDPainter.Leave();
				myDNDPainter.Dispose();
				myDNDPainter = null;
				}
			}

		private void DragOverHandler(object sender, DragEventArgs e)
			{
			base.OnDragOver(e);
			// Moves the feedback to the pointer's current screen position.
			if (myDNDPainter != null)
				myDNDPainter.Move(new Point(e.X, e.Y));
			}

		private void DragLeaveHandler(object sender, EventArgs e)
			{
			base.OnDragLeave(e);

			if (myDNDPainter != null)
				{
				myDNDPainter.Leave();
				myDNDPainter.Dispose();
				myDNDPainter = null;
				}
			}

		private void myGrid_KeyDown(object sender, KeyEventArgs e)
			{
			// Re-raised as this control's KeyDown, so handlers attached to the control also see
			// keys pressed in the grid.
			OnKeyDown(e);
			}

		private void myGrid_KeyPress(object sender, KeyPressEventArgs e)
			{
			OnKeyPress(e);
			}

		private void myGrid_KeyUp(object sender, KeyEventArgs e)
			{
			OnKeyUp(e);
			}

        private void OnErgonomicNameChanged(ErgonomicName n)
        {
            // Names no longer in the map, for example after a rebuild cleared it, are ignored;
            // otherwise the item is retitled and only the header repaints.
            if (myErgonomicNameToHeaderItem.Contains(n))
            {
                HeaderItem hi = (HeaderItem)(myErgonomicNameToHeaderItem[n]);
                hi.Text = n.ShortName;
                myHeader.Invalidate();
            }
        }

        private void OnFieldsChanged(DalleZo.Avalanche.TimeSeriesSuite.TimeSeries t)
        {
            // Without a held data source, as after the visibility overload, there is nothing to
            // rebuild the header from.
            if (myDataSource == null)
                return;
            
            // Rebuilds the headers for the new series through the same inner-composite check as
            // the setup calls, but does not hand the series to the grid.
            myHeader.ColumnsChanged -= new ColumnsChangedType(this.OnColumnsChanged);
            myGrid.SuspendLayout();
            bool isComplex = false;
            if (myDataSource is ExpressionChartDataSource)
            {
                ChartDataSource inner = (myDataSource as ExpressionChartDataSource).GetInnerDataSource();
                if (inner is CompositeChartDataSource)
                {
                    SetHeaderItems(inner as CompositeChartDataSource, t);
                    inner.DecrementRefCount();
                    isComplex = true;
                }
                else
                {
                    inner.DecrementRefCount();
                }
            }

            if (!isComplex)
                SetHeaderItems(myDataSource, t);            

            // Reapplies the caller's field order; after SetDataSource or a user column change the
            // saved order is null and this returns at once.
            RearrangeHeaderItems(mySavedFields, isComplex);
            // Saved ratios are reapplied only when they fit the rebuilt header's column count.
            if (mySavedWidthRatios != null && mySavedWidthRatios.Length == myHeader.ColumnWidthRatios.Length)
                myHeader.ColumnWidthRatios = mySavedWidthRatios;

            myHeader.ColumnsChanged += new ColumnsChangedType(this.OnColumnsChanged);
            myGrid.ResumeLayout();
            myHeader.RecalcWidths();
            PerformLayout();
            Invalidate(true);
        }
        }
	}
