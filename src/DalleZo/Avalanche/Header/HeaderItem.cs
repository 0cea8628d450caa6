/*
 * Models one header column that may hold nested sub-columns, with captions, alignment, sort flag,
 * tag, visibility and a tri-state checkbox. Setting Width splits that width among the sub-items by
 * their width ratios, giving each at least its minimal width and the rounding remainder to the
 * last one. Each of those assignments recurses into deeper levels. The sum of sub-item ratios is
 * cached and refreshed only when the sub-item collection raises its change event.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;


namespace DalleZo.Avalanche.Header
{
	public class HeaderItem
	{
		private EHorAlign myAlignment = EHorAlign.Center;
		private const int MIN_COLUMN_WIDTH = 10;
		private double myWidthRatio = MIN_COLUMN_WIDTH;
		private HeaderItemCollection mySubItems = new HeaderItemCollection();
		/// <summary>
		/// Raised after the cached ratio sum has been refreshed for a sub-item collection change.
		/// </summary>
		internal HeaderItemCollectionChangedType SubItemsChanged;
		private bool myVisible = true;

		/// <summary>
		/// Builds a placeholder column with empty captions, left alignment and no sub-items; only
		/// this constructor sets IsPlaceholder.
		/// </summary>
		public HeaderItem(double widthRatio):this("",EHorAlign.Left,widthRatio,false,null,new HeaderItem[]{})
		{
			myIsPlaceholder = true;
		}
		
		public HeaderItem(string text,EHorAlign alignment,double widthRatio):this(text,alignment,widthRatio,false,null,new HeaderItem[]{})
		{}
		
		public HeaderItem(string text,EHorAlign alignment,double widthRatio,bool canSort):this(text,alignment,widthRatio,canSort,null,new HeaderItem[]{})
		{}
		
		public HeaderItem(string text,EHorAlign alignment,double widthRatio,object tag):this(text,alignment,widthRatio,false,tag,new HeaderItem[]{})
		{}

		public HeaderItem(string text,EHorAlign alignment,double widthRatio,HeaderItem[] subItems):this(text,alignment,widthRatio,false,null,subItems)
		{}

		public HeaderItem(string text,EHorAlign alignment,double widthRatio,object tag,HeaderItem[] subItems):this(text,alignment,widthRatio,false,tag,subItems)
		{}

		public HeaderItem(string text,EHorAlign alignment,double widthRatio,bool canSort,object tag):this(text,alignment,widthRatio,canSort,tag,new HeaderItem[]{})
		{}

		/// <summary>
		/// Uses the full text as the short text as well.
		/// </summary>
		public HeaderItem(string text,EHorAlign alignment,double widthRatio,bool canSort,object tag,HeaderItem[] subItems):this(text,text,alignment,widthRatio,canSort,tag,subItems)
		{}

		public HeaderItem(string text,string shortText,EHorAlign alignment,double widthRatio,bool canSort,object tag,HeaderItem[] subItems)
		{
			myText               = text;
			myShortText          = shortText;
			myAlignment =       alignment;
			myWidthRatio =  widthRatio;
			myCanSort    =     canSort;
			myTag        =         tag;
			// Subscribing before AddRange makes the initial sub-items fill mySumRatios.
			mySubItems.CollectionChanged += new HeaderItemCollectionChangedType(OnSubItemsCollectionChanged);
			mySubItems.AddRange(subItems);
		}

		private string myText;
		public string Text
		{
			get {return myText;}
			set {myText = value;}
		}

		private string myShortText;
		public string ShortText
		{
			get {return myShortText;}
			set {myShortText = value;}
		}
		
		public string GetCaption(bool useShortText)
		{
			return (useShortText ? ShortText : Text);
		}

		public EHorAlign Alignment
		{
			get {return myAlignment;}
		}
		
		public HeaderItemCollection SubItems
		{
			get {return mySubItems;}
		}

		private object myTag;
		public object Tag
		{
			get {return myTag;}
			set {myTag = value;}
		}

		private int myWidth;
		/// <summary>
		/// Sum of sub-item WidthRatio values, used as the divisor in RecalcInternalWidths; it goes
		/// stale if a sub-item's ratio or visibility changes without a collection event.
		/// </summary>
		private double mySumRatios;

		private bool myCanSort;
		internal bool CanSort
		{
			get {return myCanSort;}
		}

		private bool myIsPlaceholder;
		internal bool IsPlaceholder
		{
			get {return myIsPlaceholder;}
			set {myIsPlaceholder = value;}
		}

		public bool Visible
		{
			get {return myVisible;}
			set {myVisible = value;}
		}
		private bool myCheckBoxed;
		public bool CheckBoxed
		{
			get {return myCheckBoxed;}
			set {myCheckBoxed = value;}
		}
		private System.Windows.Forms.CheckState myCheckBoxCheckState;
		public System.Windows.Forms.CheckState CheckBoxCheckState
		{
			get {return myCheckBoxCheckState;}
			set {myCheckBoxCheckState = value;}
		}
		private RectangleF myCheckBoxRectangle = Rectangle.Empty;
		internal RectangleF CheckBoxRectangle
		{
			get {return myCheckBoxRectangle;}
			set {myCheckBoxRectangle = value;}
		}

		private bool myForceRightShadow = false;

		public event EventHandler CheckBoxCheckedChanged;
		/// <summary>
		/// Cycles the state so that Unchecked or Indeterminate becomes Checked and Checked becomes
		/// Unchecked, then raises CheckBoxCheckedChanged.
		/// </summary>
		internal void OnCheckBoxChangeState()
		{
			if (this.myCheckBoxCheckState == System.Windows.Forms.CheckState.Indeterminate || this.myCheckBoxCheckState == System.Windows.Forms.CheckState.Unchecked)
				this.myCheckBoxCheckState = System.Windows.Forms.CheckState.Checked ;
			else
				this.myCheckBoxCheckState = System.Windows.Forms.CheckState.Unchecked ;
			if (this.CheckBoxCheckedChanged != null)
				this.CheckBoxCheckedChanged(this, new EventArgs()) ;
		}
		

		/// <summary>
		/// A hidden item needs 0 and a leaf needs MIN_COLUMN_WIDTH. A parent needs MIN_COLUMN_WIDTH
		/// per visible direct sub-item, so three visible sub-items give 30.
		/// </summary>
		internal int MinimalWidth
		{
			get
			{
				if (!myVisible)
					return 0;
				if (mySubItems.Count == 0)
					return MIN_COLUMN_WIDTH;
				int minWidth = 0;
                for (int i = 0; i < mySubItems.Count; i++)
				{
					if (mySubItems[i].Visible)
						minWidth += MIN_COLUMN_WIDTH;
				}
				return minWidth;
			}
		}

		public int Width
		{
			get {
				if (!myVisible)
					return 0;
				return myWidth;}
			set
			{
				// Each assignment re-splits the width among sub-items, and through their own Width
				// setters, among deeper levels.
				myWidth = value;
				RecalcInternalWidths();
			}
		}
		/// <summary>
		/// Reads as 0 when hidden, so hidden items take no share of the width; InternalWidthRatio
		/// returns the stored value regardless.
		/// </summary>
		internal double WidthRatio
		{
			get {
				if (!myVisible)
					return 0;
				return myWidthRatio;}
			set {myWidthRatio = value;}
		}
		internal double InternalWidthRatio
		{
			get {return myWidthRatio;}
		}

		/// <summary>
		/// Runs in two passes. First, any sub-item whose proportional share falls below its minimum
		/// is pinned to that minimum, and its width and ratio leave the free pool. Then the others
		/// get truncated shares of what is left. Example: width 100, ratios 1 and 19, minimums 10:
		/// the first share is 5, so it is pinned to 10, leaving 90 over ratio 19. The last sub-item
		/// then gets 100 - 10 = 90.
		/// </summary>
		private void RecalcInternalWidths()
		{
			if (mySubItems.Count == 0)
				return;
			bool[] isSizeFixed = new bool[mySubItems.Count];
			int freeSpace = myWidth;
			double freeRatio = mySumRatios;
			int columnSum = 0;
			
			for (int i=0;i<mySubItems.Count;i++)
			{
				double inpropWidth = (freeSpace * mySubItems[i].WidthRatio) / freeRatio;
				if (inpropWidth < mySubItems[i].MinimalWidth)
				{
					mySubItems[i].Width = mySubItems[i].MinimalWidth;
					freeSpace -= mySubItems[i].MinimalWidth;
					freeRatio -= mySubItems[i].WidthRatio;
					isSizeFixed[i] = true;
				}
			}

			for (int i=0;i<mySubItems.Count - 1;i++)
			{
				if (!isSizeFixed[i])
					mySubItems[i].Width = (int)((freeSpace * mySubItems[i].WidthRatio) / freeRatio);
				columnSum += mySubItems[i].Width;
			}
			// The last sub-item absorbs truncation losses so the widths sum exactly to myWidth,
			// even if it was pinned in the first pass.
			mySubItems[mySubItems.Count - 1].Width = myWidth - columnSum;
		}

		private void OnSubItemsCollectionChanged()
		{
			mySumRatios = 0;
            for (int i = 0; i < mySubItems.Count; i++)
			{
				mySumRatios += mySubItems[i].WidthRatio;
			}
			if (this.SubItemsChanged != null)
				this.SubItemsChanged();
		}
	}
}
