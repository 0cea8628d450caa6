using System;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.WinControls;

namespace LorleZo
{
	/// <summary>
	/// Subclass of AutoCompleteTextBox for Toolbar
	/// </summary>
	public class ToolbarAutoCompleteTextBox : AutoCompleteTextBox, IToolbarItem, IVariableWidth, IToolTip
	{
		#region Tooltip

		private string			myToolTip;
		#region IToolbtip Members

		public event EventHandler ToolTipChanged;

		public string ToolTip
		{
			get
			{
				return myToolTip;
			}
			set
			{
				myToolTip = value;
				if ( ToolTipChanged != null )
				{
					ToolTipChanged( this , null );
				}
			}
		}
		#endregion //IToolbtip Members

		#endregion //Tooltip


		#region IVariableWidth members

		private int				myMinWidth;
		#region MinWidth Members

		public event EventHandler MinWidthChanged;

		/// <summary>
		/// Signal a change to clients
		/// </summary>
		protected void OnMinWidthChanged()
		{
			if ( MinWidthChanged != null )
			{
				MinWidthChanged( this , null );
			}
		}

		public int MinWidth
		{
			get
			{
				return myMinWidth;
			}
			set
			{
				if ( myMinWidth == value )
				{
					return;
				}
				myMinWidth = value;
				OnMinWidthChanged();
			}
		}
		private string			myMinSizeContent;

		public string MinSizeContent
		{
			get
			{
				return myMinSizeContent;
			}
			set
			{
				myMinSizeContent = value;
			}
		}
		#endregion //MinWidth Members

		/// <summary>
		/// Starts unbounded so no width cap applies until a client sets one.
		/// </summary>
		private int				myMaxWidth = int.MaxValue;
		#region MaxWidth Members
		public int MaxWidth
		{
			get
			{
				return myMaxWidth;
			}
			set
			{
				if ( myMaxWidth == value )
				{
					return;
				}
				myMaxWidth = value;
				// MaxWidth changes reuse the MinWidthChanged event, so listeners re-read both
				// bounds on that one signal.
				OnMinWidthChanged();
			}
		}
		#endregion //MaxWidth Members

		#endregion //IVariableWidth members


		#region Disposability

		protected override void Dispose( bool disposing )
		{
			// Unhooks from the controller before disposal so its broadcasts stop reaching a
			// disposed control.
			if ( myController != null )
			{
				myController.RemoveItem( this );
			}
			base.Dispose( disposing );
		}

		#endregion //Disposability
		#region IToolbarItem Members

		public Control Control
		{
			get
			{
				return this;
			}
		}

		private Size				myOptimalSize;
		/// <summary>
		/// Ideal size
		/// </summary>
		public Size OptimalSize
		{
			get
			{
				return myOptimalSize;
			}
			set
			{
				if ( myOptimalSize == value )
				{
					return;
				}
				myOptimalSize = value;
				OnOptimalSizeChanged();
			}
		}

		/// <summary>
		/// Compute a size based on the content and our font, assuming
		/// that we would not be sizing in response to our own font
		/// </summary>
		protected Size OptimalSizeForContent( Graphics g , string content )
		{
			SizeF textSize = g.MeasureString( content , Font );
			Size textCeiling = Size.Ceiling( textSize );

			Size nonTextSize = NonTextComboBoxSize;

			// Padding is added per axis to the rounded-up text size; text measuring 50.3 by 13.2
			// gives 51 by 14, then 79 by 18.
			var optSize = new Size(
				textCeiling.Width + nonTextSize.Width ,
				textCeiling.Height + nonTextSize.Height
				);

			return optSize;
		}

		protected Size NonTextComboBoxSize
		{
			get
			{
				// Fixed allowance in pixels for the non-text parts of the box, independent of
				// font.
				int contentWidth = 28;
				int contentHeight = 4;

				return new Size( contentWidth , contentHeight );
			}
		}

		/// <summary>
		/// Compute a size based on the content and our font
		/// </summary>
		public Size OptimalSizeForContent( string content )
		{
			// Needs Toolbar.GraphicsHost to exist; the Graphics is disposed on return, so the Size
			// is fully computed inside.
			using ( Graphics g = Toolbar.GraphicsHost.CreateGraphics() )
			{
				return OptimalSizeForContent( g , content );
			}
		}

		/// <summary>
		/// Compute a size based on the current content and our font
		/// </summary>
		protected Size OptimalSizeForCurrentItems()
		{
			using ( Graphics g = Toolbar.GraphicsHost.CreateGraphics() )
			{
				// A null MinSizeContent is measured as empty text, so the result is never smaller
				// than the padding alone.
				string minSizeContent = myMinSizeContent == null ? "" : myMinSizeContent;
				Size maxTextSize = OptimalSizeForContent( g , minSizeContent );

				foreach ( object o in myACPopup.Items )
				{
					string text = o.ToString();

					Size textSize = OptimalSizeForContent( g , text );

					// Width and height are maximised independently, so the result may combine the
					// widest entry with the tallest one.
					if ( maxTextSize.Width < textSize.Width )
					{
						maxTextSize.Width = textSize.Width;
					}
					if ( maxTextSize.Height < textSize.Height )
					{
						maxTextSize.Height = textSize.Height;
					}
				}

				Size maxOptSize = maxTextSize;

				return maxOptSize;
			}
		}

		/// <summary>
		/// Recompute OptimalSize from Items
		/// </summary>
		public void FitOptimalSize()
		{
			OptimalSize = OptimalSizeForCurrentItems();
		}

		/// <summary>
		/// Signal the change
		/// </summary>
		public event EventHandler OptimalSizeChanged;

		/// <summary>
		/// Signal a change to clients
		/// </summary>
		protected void OnOptimalSizeChanged()
		{
			if ( OptimalSizeChanged != null )
			{
				OptimalSizeChanged( this , null );
			}
		}

		protected SToolbarItemSpacing			myToolbarItemSpacing =
			new SToolbarItemSpacing( 1 , 1 , 1 , 0 );

		/// <summary>
		/// Where we want to be relative to our peers
		/// along each direction of stacking
		/// </summary>
		public SToolbarItemSpacing ToolbarItemSpacing
		{
			get
			{
				return myToolbarItemSpacing;
			}
		}
		#endregion //IToolbarItem Members


		/// <summary>
		/// Construct an instance
		/// </summary>
		public ToolbarAutoCompleteTextBox()
		{
			myOptimalSize = Size;
			myMinWidth = Width;

			TabStop = true;
		}


		#region Dynanmic Sizing


		/// <summary>
		/// Signal a resize
		/// </summary>
		protected override void OnFontChanged( EventArgs e )
		{
			// Only a height mismatch triggers an update; a width that differs after a font change
			// leaves OptimalSize as it was.
			if ( Size.Height != myOptimalSize.Height )
			{
				myOptimalSize = Size;
				OnOptimalSizeChanged();
			}
			// The base handler runs after the event, so OptimalSizeChanged listeners see the size
			// from before the base reacts to the new font.
			base.OnFontChanged( e );
		}


		protected override void OnSizeChanged( EventArgs e )
		{
			base.OnSizeChanged( e );
			Invalidate();
		}

		#endregion //Dynanmic Sizing

		#region IToolbarItem Members

		/// <summary>
		/// The item's controller is it's view on the greater
		/// toolbar and its heiarchy
		/// </summary>
		private IToolbarItemController	myController;
		public IToolbarItemController Controller
		{
			get
			{
				return myController;
			}
			set
			{
				myController = value;
			}
		}

		/// <summary>
		/// History of entries
		/// </summary>
		StringHistory					myStringHistory;
		public StringHistory StringHistory
		{
			get
			{
				return myStringHistory;
			}
			set
			{
				// Unsubscribes from the old history before swapping so a replaced history no
				// longer drives this box.
				if ( myStringHistory != null )
				{
					myStringHistory.Changed -= OnStringHistory_Changed;
				}
				myStringHistory = value;
				if ( myStringHistory != null )
				{
					// Copies the history in at once; later updates arrive through Changed.
					MRUHistory = myStringHistory.CompleteHistory;
					myStringHistory.Changed += OnStringHistory_Changed;
				}
			}
		}


		/// <summary>
		/// Update from string history
		/// </summary>
		private void OnStringHistory_Changed( StringHistory source , bool mruChanged , bool histChanged )
		{
			MRUHistory = myStringHistory.CompleteHistory;
		}

		/// <summary>
		/// Change in selection,
		/// update MRU
		/// </summary>
		public void SetMRUItem( string s )
		{
			// Null, empty and whitespace-only entries never reach the history.
			if ( myStringHistory != null && s != null
				 && s.Trim().Length > 0 )
			{
				myStringHistory.SetMRUItem( s );
			}
		}
		#endregion //IToolbarItem Members

		#region IToolbarItem Members


		string IToolbarItem.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}
		#endregion
	}
}
