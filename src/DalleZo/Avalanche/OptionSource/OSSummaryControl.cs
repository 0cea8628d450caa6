/*
 * A WinForms control that fills itself with a docked GridControl, lets an OSSummaryDataSource
 * drive that grid, and re-raises the data source's auto-fit and column-set events with itself as
 * the sender. Undo is built on snapshots. SSnapshot reads five string states from the data source,
 * and the undo methods compare a fresh snapshot with the saved one to produce XML deltas that hold
 * only the changed fields. An undo counter makes nested SubmitUndo calls do nothing. One
 * constructor builds an empty control; the other reads back exactly what Serialize writes, in the
 * same order.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Grid;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.OptionSource
{  
	// (It creates the grid and the corresponding data source in the constructor.)

	public class OSSummaryControl : Control, IUndoTarget, DomObject
	{
		#region private members

		/// <summary>
		/// Holds the data source's options, theme, columns, grid options and selection as strings.
		/// A null field means "no value" or, in a delta, "unchanged".
		/// </summary>
		[ Serializable ] private class SSnapshot
		{
			public SSnapshot() {}
			public SSnapshot( OSSummaryControl source ) { GetFrom( source ); } 
			public SSnapshot( string str ) { LoadFromString( str ); }

			public string Options;
			public string Theme;
			public string Columns;
			public string GridOptions;
			public string Selection;

			public void GetFrom( OSSummaryControl source ) 
			{
				Options = source.myDataSource.saveOptionsToString();
				Theme = source.myDataSource.saveThemeToString();
				Columns = source.myDataSource.saveColumnsToString();
				GridOptions = source.myDataSource.saveGridOptionsToString();
				Selection = source.myDataSource.saveSelectionToString();
			}

			public void ApplyTo( OSSummaryControl source ) 
			{
				if (Options != null) source.myDataSource.restoreOptionsFromString( Options);
				if (Theme != null) source.myDataSource.restoreThemeFromString( Theme );
				if (Columns != null) source.myDataSource.restoreColumnsFromString( Columns ); 
				if (GridOptions != null) source.myDataSource.restoreGridOptionsFromString( GridOptions );
				if (Selection != null) source.myDataSource.restoreSelectionFromString( Selection );
			}

			/// <summary>
			/// Returns s2 only when it differs from s1, so unchanged fields become null in the
			/// result.
			/// </summary>
			private string Diff( string s1, string s2) { return s1 == s2 ? null : s2; }

			/// <summary>
			/// Keeps other's value for each field that differs from this one. Called as
			/// current.Diff(saved), the result holds the saved (older) values, which restore the
			/// earlier state when passed to ApplyTo.
			/// </summary>
			public SSnapshot Diff( SSnapshot other)
			{
				SSnapshot diff = new SSnapshot();
				diff.Options = Diff( Options, other.Options ); 
				diff.Theme = Diff( Theme, other.Theme );
				diff.Columns = Diff( Columns, other.Columns );
				diff.GridOptions = Diff( GridOptions, other.GridOptions );
				diff.Selection = Diff( Selection, other.Selection );
				return diff;
			}

			/// <summary>
			/// Yields this snapshot's value only where the delta would change it. For example,
			/// saved "A" with delta "B" gives "A", while saved "A" with delta "A" gives null.
			/// </summary>
			private string ReverseDiff( string s, string diff) { 
				if (diff == null) return null;
				return s == diff ? null : s; 
			}

			/// <summary>
			/// Builds the delta that undoes the given delta, measured against this snapshot.
			/// </summary>
			public SSnapshot ReverseDiff( SSnapshot diff)
			{
				SSnapshot diff2 = new SSnapshot();
				diff2.Options = ReverseDiff( Options, diff.Options ); 
				diff2.Theme = ReverseDiff( Theme, diff.Theme );
				diff2.Columns = ReverseDiff( Columns, diff.Columns );
				diff2.GridOptions = ReverseDiff( GridOptions, diff.GridOptions );
				diff2.Selection = ReverseDiff( Selection, diff.Selection );
				return diff2;
			}

			private void SerializeNullableString( IFormatter formatter, Stream stream, string str) 
			{
				// A true flag marks null and no string follows, so the reader must check the flag
				// before it reads a string.
				bool flg = str == null;
				formatter.Serialize( stream, flg);
				if (!flg) formatter.Serialize( stream, str);
			}

			private string DeserializeNullableString( IFormatter formatter, Stream stream)
			{
				bool flg = (bool)formatter.Deserialize( stream);
				if (flg) return null;
				return (string) formatter.Deserialize( stream);
			}

			private void Save( IFormatter formatter, Stream stream)
			{
				// This field order is the wire format, and Load must read the fields in the same
				// order.
				SerializeNullableString( formatter, stream, Options);
				SerializeNullableString( formatter, stream, Theme);
				SerializeNullableString( formatter, stream, Columns);
				SerializeNullableString( formatter, stream, GridOptions);
				SerializeNullableString( formatter, stream, Selection);
			}

			private void Load( IFormatter formatter, Stream stream)
			{
				Options = DeserializeNullableString( formatter, stream);
				Theme = DeserializeNullableString( formatter, stream);
				Columns = DeserializeNullableString( formatter, stream);
				GridOptions = DeserializeNullableString( formatter, stream);
				Selection = DeserializeNullableString( formatter, stream);
			}

			/// <summary>
			/// Wraps the five fields in the hierarchical XML format used for undo delta strings.
			/// </summary>
			private string SaveToString()
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				Save( formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

			private void LoadFromString( string str)
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
				formatter.BeginRead( str);
				Load( formatter, formatter.ReadStream);
				formatter.EndRead();
			}

			public string Content { 
				get { return SaveToString(); }
				set { LoadFromString( value); }
			}

			public bool IsEqual( SSnapshot other)
			{
				return (
					Options == other.Options &&
					Theme == other.Theme &&
					Columns == other.Columns &&
					GridOptions == other.GridOptions &&
					Selection == other.Selection
				);
			}

			/// <summary>
			/// True when every field is null, which means a delta with no changes.
			/// </summary>
			public bool IsNull()
			{
				return (
					Options == null &&
					Theme == null &&
					Columns == null &&
					GridOptions == null &&
					Selection == null
				);
			}

			static private int SafeStringLength( string s)
			{
				if (s == null) return 0;
				return s.Length;
			}

			/// <summary>
			/// Adds up the lengths of all fields, counting a null field as 0.
			/// </summary>
			public int Length 
			{
				get {
					return
						SafeStringLength( Options) +
						SafeStringLength( Theme) +
						SafeStringLength( Columns) +
						SafeStringLength( GridOptions) +
						SafeStringLength( Selection);
				}
			}
		}

		private void OnGridAlNumPressed(char key)
		{
			if (OnAlNumPressed != null) OnAlNumPressed( key);
		}

		public delegate void AutoFitColumnsChangedProxyHandler( OSSummaryControl source, bool newValue);
		public delegate void AutoFitFontChangedProxyHandler( OSSummaryControl source, bool newValue);
		public delegate void ColumnSetChangedProxyHandler( OSSummaryControl source, string columnSetName);

		#endregion

		#region construction

		public OSSummaryControl( Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string title) 
		{
			// Layout stays suspended until the grid, data source and title are set up.
			SuspendLayout();

			// This will make the whole control selectable by the keyboard.
			SetStyle( ControlStyles.Selectable, true);

			// This serves as the main grid.
			myGrid = new GridControl();
			myGrid.Size = new Size( 100, 100);
			myGrid.Dock = DockStyle.Fill;
			myGrid.Visible = true;
			Controls.Add( myGrid);
			
			// Create the data source for the grid.
			SuspendUndo();
			myDataSource = new OSSummaryDataSource( kit, myGrid, toiDelegate, viewSymDelegate);
			ResumeUndo();
			// Taken after construction, so this starting state becomes the baseline for the first
			// delta.
			InitializeUndo();

			// Register for data source's events.
			myDataSource.AutoFitColumnsChanged += new OSSummaryDataSource.AutoFitColumnsChangedHandler( OnAutoFitColumnsChanged);
			myDataSource.AutoFitFontChanged += new OSSummaryDataSource.AutoFitFontChangedHandler( OnAutoFitFontChanged);
			myDataSource.ColumnSetChanged += new OSSummaryDataSource.ColumnSetChangedHandler( OnColumnSetChanged);

			Title = title;

			ResumeLayout();

			// myWasGridVisible starts false, so columns are auto-sized here if the grid already
			// reports itself visible.
			fitColumnsIfNeeded();
		}

		public OSSummaryControl( Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, IFormatter formatter, Stream stream) 
		{
			SuspendLayout();

			// This will make the whole control selectable by the keyboard.
			SetStyle( ControlStyles.Selectable, true);

			// Reading order must match Serialize: outer block, title, data source block, then the
			// end of the outer block.
			HierarchicalAdapter formatter2 = new HierarchicalAdapter( formatter, stream);

			formatter2.BeginRead();
			formatter2.Formatter.BeginReadBlock();
			string str = (string) formatter2.Formatter.Deserialize();
			Title = str;
			TabStop = false;

			// This serves as the main grid.
			myGrid = new GridControl();
			myGrid.Parent = this;
			myGrid.Dock = DockStyle.Fill;
			myGrid.Visible = true;
			Controls.Add( myGrid);
			
			// Create the data source for the grid.
			SuspendUndo();
			formatter2.Formatter.BeginReadBlock();
			myDataSource = new OSSummaryDataSource( kit, myGrid, toiDelegate, viewSymDelegate, formatter2.Formatter, formatter2.ReadStream);
			formatter2.Formatter.EndReadBlock();
			ResumeUndo();

			// Register for data source's events.
			myDataSource.AutoFitColumnsChanged += new OSSummaryDataSource.AutoFitColumnsChangedHandler( OnAutoFitColumnsChanged);
			myDataSource.AutoFitFontChanged += new OSSummaryDataSource.AutoFitFontChangedHandler( OnAutoFitFontChanged);
			myDataSource.ColumnSetChanged += new OSSummaryDataSource.ColumnSetChangedHandler( OnColumnSetChanged);

			formatter2.Formatter.EndReadBlock();

			formatter2.EndRead();

			// The baseline snapshot is taken only after the data source has been restored, so
			// loaded settings are not counted as a change.
			InitializeUndo();

			ResumeLayout();

			if (myTestCalculator != null) myTestCalculator.Enabled = true;
		}

		public void Serialize( IFormatter formatter, Stream stream)
		{
			HierarchicalAdapter formatter2 = new HierarchicalAdapter( formatter, stream);

			formatter2.BeginWrite();

			// Block names and order must match what the stream constructor reads back.
			formatter2.Formatter.BeginWriteBlock( "OSSummaryControl");
			formatter2.Formatter.Serialize( Title, "Title");

			formatter2.Formatter.BeginWriteBlock( "DataSource");
			myDataSource.Serialize( formatter2.Formatter, formatter2.WriteStream);
			formatter2.Formatter.EndWriteBlock();

			formatter2.Formatter.EndWriteBlock();

			formatter2.EndWrite();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				GC.SuppressFinalize( this);

			if( disposing )
			{
				if( myDataSource != null )
				{
					// Removing a new delegate works because delegates are compared by target and
					// method, which detaches the handlers added in the constructors.
					myDataSource.AutoFitColumnsChanged -= new OSSummaryDataSource.AutoFitColumnsChangedHandler( OnAutoFitColumnsChanged);
					myDataSource.AutoFitFontChanged -= new OSSummaryDataSource.AutoFitFontChangedHandler( OnAutoFitFontChanged);
					myDataSource.ColumnSetChanged -= new OSSummaryDataSource.ColumnSetChangedHandler( OnColumnSetChanged);
					myDataSource.Dispose();
					myDataSource = null;
				}

				if( myGrid != null )
				{
					myGrid.Dispose();
					myGrid = null;
				}
			}
			base.Dispose( disposing );
		}
	
		public void SetOSControls( OSControl[] osControls, bool expandedPositions)
		{
			myDataSource.SetOSControls( osControls, expandedPositions);
		}
	
		#endregion
	
		#region public interface
		
		public event AlNumPressed OnAlNumPressed;
		/// <summary>
		/// Checks run in priority order. In symbol-entry mode, a key that maps to a symbol is
		/// consumed and reported in upper case. Otherwise Space on the focused grid is reported
		/// unless an in-place editor is active. Any other key goes to the data source, but only
		/// while the grid has focus.
		/// </summary>
		public void PreviewKey(KeyEventArgs e)
		{
			if (myDataSource.IsInSymbolEntryMode)
			{
				char symbolChar = OSControl.keyToSymbolChar(e.KeyCode);
				// '\0' means the key has no symbol, so the later checks still run.
				if ( symbolChar != '\0')
				{
					e.Handled = true;
					OnGridAlNumPressed( Char.ToUpper(symbolChar));
					return;
				}
			}

			if ( myGrid.Focused && !myDataSource.IsInPlaceEditorActive && e.KeyCode == Keys.Space )
			{
				e.Handled = true;
				OnGridAlNumPressed( ' ');
				return;
			}

			if (myGrid.Focused)
			{
				myDataSource.PreviewKey( e);
			}
		}

		public bool AutoFitColumns { get { return myDataSource.AutoFitColumns; } set { myDataSource.AutoFitColumns = value; }}

		public bool AutoFitFont { get { return myDataSource.AutoFitFont; } set { myDataSource.AutoFitFont = value; }}

		public void BestFitColumns()
		{
			myDataSource.BestFitColumns();
		}

		public Kit Kit { get { return myDataSource.Kit; } }

		private void OnRecordSet_DataChanged( IOSRecordSet source)
		{
			fitColumnsIfNeeded();
		}

		public event AutoFitColumnsChangedProxyHandler AutoFitColumnsChanged; 
		private void OnAutoFitColumnsChanged( OSSummaryDataSource source, bool newValue)
		{
			if( AutoFitColumnsChanged != null)
				AutoFitColumnsChanged.Invoke( this, newValue);
		}


		public event AutoFitFontChangedProxyHandler AutoFitFontChanged; 
		private void OnAutoFitFontChanged( OSSummaryDataSource source, bool newValue)
		{
			if( AutoFitFontChanged != null)
				AutoFitFontChanged.Invoke( this, newValue);
		}


		public event ColumnSetChangedProxyHandler ColumnSetChanged; 
		private void OnColumnSetChanged( OSSummaryDataSource source, string columnSetName)
		{
			if( ColumnSetChanged != null)
				ColumnSetChanged.Invoke( this, columnSetName);
		}

		#endregion
	
		#region private methods and members
	
		protected override void OnGotFocus( EventArgs e)
		{
			base.OnGotFocus( e);
			
			// Passes keyboard focus on to the grid.
			if( myGrid.Visible)
				myGrid.Focus();
		}
	
		protected override void OnLayout( LayoutEventArgs levent)
		{
			base.OnLayout( levent);

			bool flg = this.Visible;
		}

		/// <summary>
		/// Auto-sizes columns only when the grid goes from not visible to visible. false→true sizes
		/// the columns, while true→true and true→false do nothing. The state it remembers is
		/// updated on every call.
		/// </summary>
		private void fitColumnsIfNeeded()
		{
			bool isGridVisible = myGrid != null && myGrid.Visible;

			if( ! myWasGridVisible)
				if( isGridVisible)
					myGrid.AutoSizeAllColumns();

			myWasGridVisible = isGridVisible;
		}
	
		public OSSummaryDataSource DataSource { get { return myDataSource; } }
	
		public GridControl Grid { get { return myGrid; } }
		
		public String Title 
		{ 
			get { return myTitle; } 
			set 
			{
				myTitle = value;
				// The change callback runs only for titles that are not blank or whitespace.
				if (myTitle.Trim() != "" && OnTitleChangedEvent != null) OnTitleChangedEvent(myTitle); 
			}
		}
		public VoidFunctionString OnTitleChangedEvent;

		/// <summary>
		/// Returns the undo delta (the previous values of the fields that changed), or null when
		/// nothing changed, and makes the current state the new baseline.
		/// </summary>
		public string GetDeltaAndSaveSnapshot()
		{
			SSnapshot newSnapshot = new SSnapshot( this);
			SSnapshot diff = newSnapshot.Diff( mySavedSnapshot);
			if (diff.IsNull()) return null;
			mySavedSnapshot = newSnapshot;
			return diff.Content;
		}

		// Returns redo-delta.
		public string SaveSnapshotAndApplyDelta( string deltaString)
		{
			// A null delta means there is nothing to apply.
			if (deltaString == null) return null;
			SSnapshot delta = new SSnapshot( deltaString);
			ApplyDelta( delta);
			SSnapshot newSnapshot = new SSnapshot( this);
			// Compared with the state before the delta was applied, so the returned string
			// restores that state.
			SSnapshot diff = newSnapshot.Diff( mySavedSnapshot);
			mySavedSnapshot = newSnapshot;
			return diff.Content;
		}

		public string GetReversedDelta( string deltaString)
		{
			SSnapshot delta = new SSnapshot( deltaString);
			// Uses the saved baseline, so it reflects the state at the last snapshot, not the live
			// grid.
			SSnapshot diff = mySavedSnapshot.ReverseDiff( delta);
			return diff.Content;
		}

		private void ApplyDelta( SSnapshot delta)
		{
			// Restore calls made while applying cannot submit new undo actions, and the grid
			// structure is suspended until all five fields are applied.
			SuspendUndo();
			myGrid.SuspendGridStructure();

			delta.ApplyTo( this);

			myGrid.ResumeGridStructure();
			ResumeUndo();
		}

		internal void InitializeUndo()
		{
			mySavedSnapshot = new SSnapshot( this);
		}

		internal void SubmitUndo( string actionName)
		{
			// Submits only at the outermost level. The counter is raised during Execute so that
			// reentrant SubmitUndo calls are skipped.
			if (myUndoSuspendCount == 0) 
			{
				SuspendUndo();
				GenericUndoAction.Execute( this, actionName);
				ResumeUndo();
			}
		}

		/// <summary>
		/// Calls must be paired with ResumeUndo, since the counter is only ever incremented and
		/// decremented by one.
		/// </summary>
		internal void SuspendUndo()
		{
			++myUndoSuspendCount;
		}

		internal void ResumeUndo()
		{
			--myUndoSuspendCount;
		}

		/// <summary>
		/// The action is submitted only if this resume brings the counter back to zero.
		/// </summary>
		private void ResumeAndSubmitUndo( string actionName)
		{
			ResumeUndo();
			SubmitUndo( actionName);
		}

		/// <summary>
		/// The state that the last delta was measured against.
		/// </summary>
		private SSnapshot mySavedSnapshot;
		/// <summary>
		/// Nesting depth of SuspendUndo. Undo is submitted only at 0.
		/// </summary>
		private int myUndoSuspendCount;

		private GridControl myGrid;
		private OSSummaryDataSource myDataSource;
		private string myTitle;

		private OSTestSeriesCalculator myTestCalculator;
	
		private Splitter mySplitter;

		private bool myWasGridVisible = false;
		
		#endregion
		
	}
}
