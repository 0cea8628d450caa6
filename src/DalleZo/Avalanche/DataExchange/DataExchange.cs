/*
 * Defines the program's own clipboard and drag-and-drop formats, the serializable payloads carried
 * under them, and the helpers that read them back. A caller puts a payload such as DESymbols or
 * DELayerObjectInfo into a data object under one of the DEFormats names. ClipboardSupport then
 * checks whether that name is present and casts the stored object back. ClipboardWrapper turns
 * interop clipboard failures into ClipboardException. DNDFeedbackPainter drives a small
 * DNDFeedback overlay that follows the cursor during a drag and shows at most four symbol lines.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.GDI;

namespace DalleZo.Avalanche.DataExchange
{
    public class DEFormats
    {
		/// <summary>
		/// GetFormat registers each name the first time it is asked for and returns the same format
		/// afterwards, so drag sources, drop targets and other running instances agree on these
		/// strings; they are computed once, when the class is first used.
		/// </summary>
		public static readonly string DESourceFormat = DataFormats.GetFormat("DalleZoDESource").Name;
		public static readonly string DESymbolFormat = DataFormats.GetFormat("DalleZoDESymbol").Name;
		public static readonly string DETimeScaleObjectFormat = DataFormats.GetFormat("DalleZoDETimeScaleObject").Name;
		public static readonly string DELayerObjectFormat = DataFormats.GetFormat("DalleZoDELayerObject").Name;
        public static readonly string DEQuoteRowFormat = DataFormats.GetFormat("DalleZoDEQuoteRow").Name;
        public static readonly string DEQuotesGridBlockFormat = DataFormats.GetFormat("DalleZoDEQuoteGridBlock").Name;
        public static readonly string DELayerFormat = DataFormats.GetFormat("DalleZoDELayer").Name;
        public static readonly string DEPaneFormat = DataFormats.GetFormat("DalleZoDEPane").Name;
        public static readonly string DECompoundSymbolFormat = DataFormats.GetFormat("DalleZoDECompundSymbol").Name;
        public static readonly string DEDropActionNameFormat = DataFormats.GetFormat("DalleZoDEDropActionName").Name;
        public static readonly string DEWhatDroppedFormat = DataFormats.GetFormat("DalleZoDEWhatDropped").Name;
        public static readonly string DEDropDescriptionFormat = DataFormats.GetFormat("DalleZoDEDropDescription").Name;		
    }

    /// <summary>
    /// One entry of a symbol copy or drag. The three-argument constructor leaves Aggregation null.
    /// It must be serializable because DESymbols is serialized together with its items.
    /// </summary>
    [Serializable]
    public class DESymbolInfo
    {
		public string Symbol;
		public string Aggregation;
        public string RecordExpression;
        public string ChartExpression;

        public DESymbolInfo(string symbolName, string recordExpressionName, string chartExpressionName)
        {
            Symbol = symbolName;
            RecordExpression = recordExpressionName;
            ChartExpression = chartExpressionName;
			Aggregation = null;
        }

		public DESymbolInfo(string symbolName, string recordExpressionName, string chartExpressionName, string aggregationName)
		{
			Symbol = symbolName;
			RecordExpression = recordExpressionName;
			ChartExpression = chartExpressionName;
			Aggregation = aggregationName;
		}
	}

	/// <summary>
	/// Typed list over CollectionBase.List. Remove and Contains compare by reference, because
	/// DESymbolInfo does not override Equals.
	/// </summary>
	[Serializable]
    public class DESymbols : CollectionBase
    {
        public void Add(DESymbolInfo item)
        {
            List.Add(item);
        }

        public void AddAt(int index, DESymbolInfo item)
        {
            List.Insert(index, item);
        }

        public void Remove(DESymbolInfo item)
        {
            List.Remove(item);
        }

        public new void Clear()
        {
            base.Clear();
        }
        
        public bool Contains(DESymbolInfo item)
        {
            return List.Contains(item);
        }

		public DESymbolInfo this[int index]
		{
		    get { return (DESymbolInfo)List[index]; }
		}

		/// <summary>
		/// Null values are skipped, so positions in the result need not match positions in the
		/// collection: for three items whose second has no chart expression, the result has two
		/// strings, taken from items 0 and 2. GetRecordExpressions and GetSymbols behave the same
		/// way.
		/// </summary>
		public string[] GetChartExpressions()
		{
			ArrayList result=new ArrayList();

			foreach(DESymbolInfo badBoy in List)
			{
				if(badBoy.ChartExpression!=null)
					result.Add(badBoy.ChartExpression);
			}				
			return (string[])result.ToArray(typeof(string));
		}

		public string[] GetRecordExpressions()
		{
			ArrayList result=new ArrayList();

			foreach(DESymbolInfo badBoy in List)
			{
				if(badBoy.RecordExpression!=null)
					result.Add(badBoy.RecordExpression);
			}				
			return (string[])result.ToArray(typeof(string));
		}

		public string[] GetSymbols()
		{
			ArrayList result=new ArrayList();

			foreach(DESymbolInfo badBoy in List)
			{
				if(badBoy.Symbol!=null)
					result.Add(badBoy.Symbol);
			}				
			return (string[])result.ToArray(typeof(string));
		}
    }

	[Serializable]
	public class DEQuoteRowInfo
	{
		public string Text;
		public QuoteRowType RowType;
		/// <summary>
		/// A null text is stored as an empty string, so rows built here give non-null entries in
		/// the string[] conversion below.
		/// </summary>
		public DEQuoteRowInfo(string text, QuoteRowType type)
		{
			Text = ((text==null)?"":text);
			RowType = type;
		}
	}

	[Serializable]
	public class DEQuoteRows : CollectionBase
	{
		public void Add(DEQuoteRowInfo item)
		{
		    List.Add(item);
		}

		public void AddAt(int index, DEQuoteRowInfo item)
		{
		    List.Insert(index, item);
		}

		public void Remove(DEQuoteRowInfo item)
		{
		    List.Remove(item);
		}

		public new void Clear()
		{
		    base.Clear();	
		}
        
		public bool Contains(DEQuoteRowInfo item)
		{
		    return List.Contains(item);
		}

		public DEQuoteRowInfo this[int index]
		{
		    get { return (DEQuoteRowInfo)List[index]; }
		}

		/// <summary>
		/// Converts one row to one string, so the array has exactly Count elements in row order,
		/// unlike the grid block conversion, which drops empty cells.
		/// </summary>
		public static implicit operator string[] (DEQuoteRows rows)
		{
			string[] text = new string[rows.Count];
			for(int i = 0; i < rows.Count; i++)
			{
				text[i] = rows[i].Text;
			}
			return text;
		}
	}

	[Serializable]
	public class DEQuotesGridCellInfo
	{
		public string Symbol;

		// Grid coordinates 
		public int Row;
		public int Column;

		public DEQuotesGridCellInfo(string symbol, int row, int column)
		{
			Symbol = symbol;
			Row = row;
			Column = column;
		}
	}

	/// <summary>
	/// A rectangular selection of quote-grid cells: Width and Height give its size, and each cell's
	/// Row and Column locate it inside the block. The cells array is kept as passed in, not copied.
	/// </summary>
	[Serializable]
	public class DEQuotesGridBlock
	{
		DEQuotesGridCellInfo[] myBlock;
		int myWidth;
		int myHeight;

		public DEQuotesGridBlock(DEQuotesGridCellInfo[] block, int width, int height)
		{
			myBlock = block;
			myWidth = width;
			myHeight = height;
		}

		public DEQuotesGridCellInfo[] Cells
		{
			get { return myBlock;}
		}

		/// <summary>
		/// Builds an array of Width slots from the cells whose Row matches, indexed by Column;
		/// slots with no matching cell stay null. Column must lie in 0..Width-1, or the indexer
		/// throws. Example: Width 3 with cells (row 1, col 0, "A") and (row 1, col 2, "B") gives
		/// {"A", null, "B"}.
		/// </summary>
		public string[] GetRowSymbols(int row)
		{
			string[] rowSymbols = new string[myWidth];
			for(int i = 0; i < myBlock.Length; i++)
			{
				if(myBlock[i].Row == row)
					rowSymbols[myBlock[i].Column] = myBlock[i].Symbol;
			}
			return rowSymbols;
		}

		public int Width
		{
			get { return myWidth; }
		}

		public int Height
		{
			get { return myHeight; }
		}

		/// <summary>
		/// Flattens the cells in Cells order and drops those without a symbol, so the result can be
		/// shorter than Cells and loses the positions that GetRowSymbols keeps.
		/// </summary>
		public static implicit operator string[] (DEQuotesGridBlock block)
		{
			ArrayList syms = new ArrayList();
			foreach(DEQuotesGridCellInfo info in block.Cells)
			{
				if(info.Symbol != null)
					syms.Add(info.Symbol);
			}				
			return (string[])syms.ToArray(typeof(string));
		}
	}

	/// <summary>
	/// Pairs a serialized time-scale object package with its name, so both travel together under
	/// DETimeScaleObjectFormat.
	/// </summary>
	[Serializable]
	public class DETimeScaleObjectInfo
	{
		SerializedSaveable myPackage;
		string myName;
		public DETimeScaleObjectInfo(SerializedSaveable package, string name)
		{
			myPackage = package;
			myName = name;
		}
	    public SerializedSaveable Package
	    {
	        get { return myPackage; }
	    }
		public string Name
		{
			get{return myName;}
		}
	}	

	/// <summary>
	/// Like DETimeScaleObjectInfo, but for layer objects. The extra flag lets
	/// IsLayerObjectWhichIsChartDataSourceProviderInClipboard answer without unpacking the package.
	/// </summary>
	[Serializable]
	public class DELayerObjectInfo
	{
		SerializedSaveable myPackage;
		string myName;
		bool myIsChartDataSourceProvider;
		public DELayerObjectInfo(SerializedSaveable package, string name, bool isChartDataSourceProvider)
		{
			myPackage = package;
			myName = name;
			myIsChartDataSourceProvider=isChartDataSourceProvider;
		}		
		public SerializedSaveable Package
	    {
	        get { return myPackage; }
	    }
		public string Name
		{
			get{return myName;}
		}
		public bool IsChartDataSourceProvider
		{
			get{return myIsChartDataSourceProvider;}
		}
	}

	public class ClipboardException:Exception
	{
		public ClipboardException()
		{
		}
	}

	/// <summary>
	/// Every clipboard access in this file goes through here. Clipboard calls throw
	/// ExternalException when the clipboard cannot be opened, for example while another process
	/// holds it. Each method rethrows this as a ClipboardException that carries no inner exception.
	/// </summary>
	public class ClipboardWrapper
	{
		public static IDataObject GetDataObject()
		{
			try 
			{
				// Windows answers an empty data object for an empty clipboard, Mono null.
				return Clipboard.GetDataObject() ?? new DataObject();
			}
			catch(System.Runtime.InteropServices.ExternalException)
			{
				throw new ClipboardException();
			}
		}

		public static void SetDataObject(object data, bool copy)
		{
			try	
			{
				// With copy true, the data stays on the clipboard after this program exits, which
				// requires a serializable payload; the one-argument overload below uses copy
				// false.
				Clipboard.SetDataObject(data, copy);
			}
			catch(System.Runtime.InteropServices.ExternalException)
			{
				throw new ClipboardException();
			}
		}

		public static void SetDataObject(object data)
		{
			try
			{
				Clipboard.SetDataObject(data);
			}
			catch(System.Runtime.InteropServices.ExternalException)
			{
				throw new ClipboardException();
			}
			
		}
	}

    /// <summary>
    /// The presence checks catch ClipboardException and return false, so a busy clipboard looks
    /// like an empty one. The getters do not catch it, so it reaches their callers.
    /// </summary>
    public class ClipboardSupport
    {
        public static bool AreSymbolNamesInClipboard()
        {
			try
			{
				IDataObject data = ClipboardWrapper.GetDataObject();
				return data.GetDataPresent(DEFormats.DESymbolFormat);
			}
			catch(ClipboardException)
			{
				return false;
			}
        }

		public static bool AreCompoundSymbolNamesInClipboard()
		{
			try
			{
			IDataObject data = ClipboardWrapper.GetDataObject();
			return data.GetDataPresent(DEFormats.DECompoundSymbolFormat);
			}
			catch(ClipboardException)
			{
				return false;
			}

		}


        /// <summary>
        /// GetData yields null when DESymbolFormat is absent, so this returns null in that case;
        /// call AreSymbolNamesInClipboard first.
        /// </summary>
        public static DESymbols SymbolNamesInClipboard()
        {
            IDataObject data = ClipboardWrapper.GetDataObject();
            return (DESymbols)data.GetData(DEFormats.DESymbolFormat);
        }

		public static bool IsTimeScaleObjectInClipboard()
		{
			try
			{
				IDataObject data = ClipboardWrapper.GetDataObject();
				return data.GetDataPresent(DEFormats.DETimeScaleObjectFormat);
			}
			catch(ClipboardException)
			{
				return false;
			}					
		}
		public static bool IsLayerObjectInClipboard()
		{
			try
			{
				IDataObject data = ClipboardWrapper.GetDataObject();
				return data.GetDataPresent(DEFormats.DELayerObjectFormat);
			}
			catch(ClipboardException)
			{
				return false;
			}					
		}		
		public static bool IsLayerObjectWhichIsChartDataSourceProviderInClipboard()
		{
			try
			{
				IDataObject data = ClipboardWrapper.GetDataObject();
				// The && stops before GetData when the format is absent, so the cast and the flag
				// read only run on data that is present.
				return data.GetDataPresent(DEFormats.DELayerObjectFormat)&&((DELayerObjectInfo)data.GetData(DEFormats.DELayerObjectFormat)).IsChartDataSourceProvider;
			}
			catch(ClipboardException)
			{
				return false;
			}					
		}
		public static bool IsLayerInClipboard()
		{
			try
			{
				IDataObject data = ClipboardWrapper.GetDataObject();
				return data.GetDataPresent(DEFormats.DELayerFormat);
			}
			catch(ClipboardException)
			{
				return false;
			}
			
		}

		/// <summary>
		/// Layer groups are stored under DEPaneFormat, not under a format of their own.
		/// </summary>
		public static bool IsLayerGroupInClipboard()
		{
			try
			{
				IDataObject data = ClipboardWrapper.GetDataObject();
				return data.GetDataPresent(DEFormats.DEPaneFormat);
			}
			catch(ClipboardException)
			{
				return false;
			}			
		}

		/// <summary>
		/// Shared by the layer and layer-group getters, whose payload is a bare SerializedSaveable
		/// rather than a wrapper. Returns null when the format is absent.
		/// </summary>
		private static SerializedSaveable PackagedObjectInClipboard(string format)
		{
			IDataObject data = ClipboardWrapper.GetDataObject();
			SerializedSaveable package = (SerializedSaveable)data.GetData(format);
			return package;
		}

		/// <summary>
		/// These getters read a member of the unwrapped object, so the format must be present; call
		/// the matching IsTimeScaleObjectInClipboard or IsLayerObjectInClipboard check first, or a
		/// NullReferenceException follows.
		/// </summary>
		public static string TimeScaleObjectNameInClipboard()
		{
			IDataObject data = ClipboardWrapper.GetDataObject();
			return ((DETimeScaleObjectInfo)data.GetData(DEFormats.DETimeScaleObjectFormat)).Name;
		}

		public static string NameInClipboard()
		{
			IDataObject data = ClipboardWrapper.GetDataObject();
			return ((DELayerObjectInfo)data.GetData(DEFormats.DELayerObjectFormat)).Name;
		}
		public static SerializedSaveable PackagedTimeScaleObjectInClipboard()
		{
			IDataObject data = ClipboardWrapper.GetDataObject();
			return ((DETimeScaleObjectInfo)data.GetData(DEFormats.DETimeScaleObjectFormat)).Package;
		}

		public static SerializedSaveable PackagedLayerObjectInClipboard()
		{
			IDataObject data = ClipboardWrapper.GetDataObject();
			return ((DELayerObjectInfo)data.GetData(DEFormats.DELayerObjectFormat)).Package;
		}

		public static SerializedSaveable PackagedLayerInClipboard()
		{
			return PackagedObjectInClipboard(DEFormats.DELayerFormat);
		}

		public static SerializedSaveable PackagedLayerGroupInClipboard()
		{
			return PackagedObjectInClipboard(DEFormats.DEPaneFormat);
		}
    }

	/// <summary>
	/// Owns one DNDFeedback overlay for a single drag. Points passed in are screen coordinates.
	/// Dispose clears the field, so later Enter, Move and Leave calls do nothing and a second
	/// Dispose is harmless.
	/// </summary>
	public class DNDFeedbackPainter : IDisposable
	{
		private DNDFeedback myFeedback;

		public DNDFeedbackPainter(Control control, bool allowMulti, string[] symbols)
		{
			myFeedback = new DNDFeedback(control, allowMulti, symbols);
		}

		public void Enter(Point p)
		{
			if(myFeedback != null)
			{
				myFeedback.OnEnter(p);
			}
		}

		public void Move(Point p)
		{
			if(myFeedback != null)
			{
				myFeedback.OnMove(p);
			}
		}

		public void Leave()
		{
			if(myFeedback != null)
			{
				myFeedback.OnLeave();
			}
		}

		public void Dispose()
		{
			if(myFeedback != null)
			{
				myFeedback.Dispose();
				myFeedback = null;
			}
		}
	}

	public class DNDFeedback : UserControl
	{
		private System.ComponentModel.Container components = null;

		Control myParent;
		string[] mySymbols;
		/// <summary>
		/// Starting sizes only: InitializeResources replaces myHeight, myWidth and myLineHeight
		/// with measured values before ClientSize is set.
		/// </summary>
		int myHeight = 32;
		int myWidth = 96;
		int myLineHeight = 32;
		Font myFont;
		bool myHasLeft;

		public DNDFeedback(Control parent, bool allowMulti, string[] symbols)
		{
			// It is essential that the following line exists.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			// Semi-transparent black (alpha 128). A non-opaque BackColor is accepted only once
			// SupportsTransparentBackColor is on, so this line must follow the SetStyle calls.
			BackColor = Color.FromArgb(128, Color.Black);

			// This call is required by the Windows.Forms Designer
			InitializeComponent();

			myParent = parent;

			// With allowMulti, at most four lines are shown: more than four symbols keep the first
			// three plus a fourth line of "...", so six symbols show three names and the ellipsis.
			// Without allowMulti, only symbols[0] is shown. symbols must be non-null, and
			// non-empty when allowMulti is false.
			if(allowMulti)
			{
				if(symbols.Length <= 4)
				{
					mySymbols = symbols;
				}
				else
				{
					mySymbols = new string[4];
					for(int i = 0; i < 3; i++)
					{
						mySymbols[i] = symbols[i];
					}
					mySymbols[3] = "...";
				}
			}
			else
			{
				mySymbols = new string[]{symbols[0]};
			}

			// Must run after mySymbols is set, because the overlay size is measured from those
			// strings; the next line then applies that size.
			InitializeResources();
			this.ClientSize = new Size(myWidth, myHeight);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
			}
			if(disposing)
			{
				// myFont is created in InitializeResources and is released here together with the
				// designer container.
				myFont.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public void OnEnter(Point p)
		{
			// p arrives in screen coordinates and is converted to the client space of the drag
			// target, which is where the overlay is placed as a child control.
			p = myParent.PointToClient(p);
			
			try
			{
				// Making the target the parent draws the overlay on top of it. Any exception here
				// is swallowed, and the overlay is still positioned and shown.
				Parent = myParent;
			}
			catch {} // We dont care what happens here
			
			// The overlay's bottom-right corner sits at the cursor: with the cursor at client
			// (200, 100) and an 80 by 39 overlay, Location becomes (120, 61).
			Location = new Point(p.X - myWidth, p.Y - myHeight);
			Show();
			myHasLeft = false;
		}

		public void OnMove(Point p)
		{
			// After OnLeave has hidden and detached the overlay, the next move goes through
			// OnEnter so the overlay is re-parented and shown again.
			if(myHasLeft)
			{
				OnEnter(p);
				return;
			}
			p = myParent.PointToClient(p);
			Location = new Point(p.X - myWidth, p.Y - myHeight);
		}

		public void OnLeave()
		{
			Hide();
			// Detaching removes the overlay from the target's child controls until the next
			// OnEnter.
			Parent = null;
			myHasLeft = true;
		}

		private void InitializeComponent()
		{
			this.Name = "DnDFeedback";
			this.Size = new System.Drawing.Size(96, 32);
		}

		private void InitializeResources()
		{
			myFont = new Font("Tahoma", 8.25f);
			using(Graphics g = this.CreateGraphics())
			{
				myHeight = 0;
				myWidth = 0;
				// Every line gets the measured height of "H", so the total height is the line
				// count times that value; the width is the widest measured string, cut to an int.
				// Example: four lines measuring 13 pixels each give a height of 52.
				myLineHeight = (int)g.MeasureString("H", myFont).Height;
				for(int i = 0; i < mySymbols.Length; i++)
				{
					myHeight += myLineHeight;
					SizeF textSize = g.MeasureString(mySymbols[i], myFont);
					if(myWidth < textSize.Width)
						myWidth = (int)textSize.Width;
				}
			}
		}

		private void DrawSymbols(Graphics g, int x, int y)
		{
			int ypos = 0;
			for( int i = 0; i < mySymbols.Length; i++)
			{
				// Lines are drawn in white from the left edge, one line height apart, which
				// matches the height InitializeResources computed.
				g.DrawString(mySymbols[i], myFont, Brushes.White, 0.0f, ypos);
				ypos+=myLineHeight;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			DrawSymbols(e.Graphics, 0, 0);
		}
	}
}
