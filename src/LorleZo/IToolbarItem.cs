/*
 * Defines the padding around toolbar items, a base toolbar item that wraps a WinForms control, a
 * variant with a variable width, and colour tables keyed by draw state. SToolbarItemSpacing
 * converts between a padded outer rectangle and its inner rectangle. GenericToolbarItem holds the
 * control, tooltip, optimal size, spacing and controller. Its Dispose disposes the control only if
 * the item owns it, then removes the item from its controller. DrawStateColorSet groups three
 * DrawStateColor tables (background, text, border), all filled from one palette of text, window,
 * control and highlight colours, with blends computed by CalculateColor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo
{
//^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
/// <summary>
/// Summary description for SToolbarItemSpacing.
/// </summary>
public struct SToolbarItemSpacing
{
	public int Top;
	public int Bottom;
	public int Left;
	public int Right;

	public SToolbarItemSpacing(int top, int bottom, int left, int right)
	{
		Top		= top;
		Bottom	= bottom;
		Left	= left;
		Right	= right;
	}

	/// <summary>
	/// Total horizontal padding; with the default spacing (1, 1, 1, 0) DWidth is 1 and DHeight is
	/// 2.
	/// </summary>
	public int DWidth
	{
		get
		{
			return Left + Right;
		}
	}

	public int DHeight
	{
		get
		{
			return Top + Bottom;
		}
	}

	/// <summary>
	/// Shrinks by the padding, e.g. outer (10, 20, 50, 30) with spacing (1, 1, 1, 0) gives (11, 21,
	/// 49, 28); GetOuterRect is the exact inverse. Nothing is clamped, so a rectangle smaller than
	/// the padding yields a negative width or height.
	/// </summary>
	public Rectangle GetInnerRect(Rectangle outerRect)
	{
		int		x		= outerRect.X + Left;
		int		y		= outerRect.Y + Top;
		int		width	= outerRect.Width - DWidth;
		int		height	= outerRect.Height - DHeight;

		return new Rectangle(x, y, width, height);
	}

	public Rectangle GetOuterRect(Rectangle innerRect)
	{
		int		x		= innerRect.X - Left;
		int		y		= innerRect.Y - Top;
		int		width	= innerRect.Width + DWidth;
		int		height	= innerRect.Height + DHeight;

		return new Rectangle(x, y, width, height);
	}
}

//^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
/// <summary>
/// Summary description for GenericToolbarItem.
/// </summary>
public class GenericToolbarItem : IToolbarItem, IDisposable, IToolTip
{
	public event EventHandler	OptimalSizeChanged;

	/// <summary>
	/// The control is disposed only when owned, which is the default. The reference is then
	/// cleared, so Name returns "" afterwards. Last, the controller is told to drop this item so it
	/// can unhook it.
	/// </summary>
	public void Dispose()
	{
		if (myOwnsControl && myControl != null)
		{
			myControl.Dispose();
		}

		myControl		= null;

		if (myController != null)
		{
			myController.RemoveItem(this);
		}
	}

	/// <summary>
	/// Reads and writes the wrapped control's Name; with no control the getter returns "" and the
	/// setter does nothing.
	/// </summary>
	public string Name
	{
		get
		{
			if (myControl == null)
			{
				return "";
			}
			else
			{
				return myControl.Name;
			}
		}

		set
		{
			if (myControl != null)
			{
				myControl.Name = value;
			}
		}
	}

	public Control Control
	{
		get
		{
			return myControl;
		}
	}

	public Size OptimalSize
	{
		get
		{
			return myOptimalSize;
		}
	}

	public bool OwnsControl
	{
		get
		{
			return myOwnsControl;
		}

		set
		{
			myOwnsControl = value;
		}
	}

	public event EventHandler	ToolTipChanged;

	public string ToolTip
	{
		get
		{
			return myToolTip;
		}

		set
		{
			// Only a real change, compared by string value, raises ToolTipChanged, so assigning
			// the same text again is silent.
			if (value != myToolTip)
			{
				myToolTip = value;
				OnToolTipChanged();
			}
		}
	}

	/// <summary>
	/// Leaves the item without a control, for subclasses that supply myControl and myOptimalSize
	/// themselves.
	/// </summary>
	protected GenericToolbarItem()
	{
		myControl		= null;
		myToolTip		= null;
		myOptimalSize	= Size.Empty;
	}

	public GenericToolbarItem(Control control, string toolTip)
	{
		myControl		= control;
		myToolTip		= toolTip;
		// The optimal size is taken from the control's current size, so control must not be null
		// here.
		myOptimalSize	= control.Size;
	}

	public GenericToolbarItem(Control control, string toolTip, Size optimalSize)
	{
		myControl		= control;
		myToolTip		= toolTip;
		myOptimalSize	= optimalSize;
	}

	/// <summary>
	/// Only this constructor sets the spacing; the other constructors keep the field default (1, 1,
	/// 1, 0).
	/// </summary>
	public GenericToolbarItem(Control control, string toolTip, Size optimalSize, SToolbarItemSpacing toolbarSpacing)
	{
		myControl			= control;
		myToolTip			= toolTip;
		myOptimalSize		= optimalSize;
		myToolbarItemSpacing= toolbarSpacing;
	}

	protected virtual void OnToolTipChanged()
	{
		if (ToolTipChanged != null)
		{
			// Raised with null event args, so handlers must not dereference the args.
			ToolTipChanged(this, null);
		}
	}

	/// <summary>
	/// Subclasses call this after changing myOptimalSize so that listeners can lay the toolbar out
	/// again.
	/// </summary>
	protected virtual void OnOptimalSizeChanged()
	{
		if (OptimalSizeChanged != null)
		{
			OptimalSizeChanged(this, null);
		}
	}

	public SToolbarItemSpacing		ToolbarItemSpacing { get { return myToolbarItemSpacing; } }
	public IToolbarItemController	Controller { set { myController = value; } get { return myController; } }

	protected		Control						myControl;
	/// <summary>
	/// Padding order is top, bottom, left, right: one pixel on every side except the right.
	/// </summary>
	protected		SToolbarItemSpacing			myToolbarItemSpacing	= new SToolbarItemSpacing(1, 1, 1, 0);
	protected		string						myToolTip;
	private			IToolbarItemController		myController			= null;
	/// <summary>
	/// True by default, so Dispose also disposes the wrapped control unless a caller clears
	/// OwnsControl.
	/// </summary>
	protected		bool						myOwnsControl			= true;
	protected		Size						myOptimalSize			= Size.Empty;
}

//^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
/// <summary>
/// Summary description for GenericVariableWidthToolbarItem.
///
/// This is an item whose width can be varied, i.e. it can expand or contract
/// horizontally.  The item can vary it's width between min and max widths.
/// </summary>
public class GenericVariableWidthToolbarItem : GenericToolbarItem, IVariableWidth
{
	public virtual	int			MinWidth { get { return myMinWidth; } }
	/// <summary>
	/// myMaxWidth starts at Int32.MaxValue, meaning no upper limit unless a subclass lowers it.
	/// </summary>
	public virtual	int			MaxWidth { get { return myMaxWidth; } }

	protected GenericVariableWidthToolbarItem()
	{
		myMinWidth		= 0;
	}

	public GenericVariableWidthToolbarItem(Control control, string toolTip, Size optimalSize, int minWidth) : base(control, toolTip, optimalSize)
	{
		myMinWidth		= minWidth;
	}

	public GenericVariableWidthToolbarItem(Control control, string toolTip, Size optimalSize, int minWidth, SToolbarItemSpacing toolbarSpacing) : base(control, toolTip, optimalSize, toolbarSpacing)
	{
		myMinWidth		= minWidth;
	}

	public event EventHandler MinWidthChanged;

	protected virtual void OnMinWidthChanged()
	{
		if (MinWidthChanged != null)
		{
			// Raised with null args, like the base class events.
			MinWidthChanged(this, null);
		}
	}


	protected	int			myMinWidth;
	protected	int			myMaxWidth = Int32.MaxValue;
}

	//^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
	internal class DrawStateColor
	{
		public DrawStateColor()
		{
			Normal		= Color.Empty;
			Disabled	= Color.Empty;
			Hot			= Color.Empty;
			Pressed		= Color.Empty;
			Checked		= Color.Empty;
		}

		/// <summary>
		/// Color is a value type, so the copy shares nothing with other and the two can be edited
		/// independently.
		/// </summary>
		public DrawStateColor(DrawStateColor other)
		{
			Normal		= other.Normal;
			Disabled	= other.Disabled;
			Hot			= other.Hot;
			Pressed		= other.Pressed;
			Checked		= other.Checked;
		}

		public DrawStateColor Clone()
		{
			return new DrawStateColor(this);
		}

		/// <summary>
		/// Hot is 70/255 highlight blended over the window colour. Pressed blends the highlight
		/// again at 70/255, this time over Hot, so it lies nearer the highlight. Checked is a
		/// lighter 30/255 blend over the window colour.
		/// </summary>
		public void SetBackgroundScheme(Color windowColor, Color controlColor, Color highlightColor)
		{
			Normal		= CalcNormalColor(windowColor, controlColor);
			Disabled	= controlColor;
			Hot			= CalculateColor(highlightColor, windowColor, 70);
			Pressed		= CalculateColor(highlightColor, Hot, 70);
			Checked		= CalculateColor(highlightColor, windowColor, 30);
		}

		public void SetTextScheme(Color textColor, Color controlColor)
		{
			Normal		= textColor;
			Disabled	= controlColor;
			Hot			= textColor;
			Pressed		= textColor;
			Checked		= textColor;
		}

		public void SetBorderScheme(Color windowColor, Color controlColor, Color highlightColor)
		{
			Normal		= CalcNormalColor(windowColor, controlColor);
			Disabled	= controlColor;
			Hot			= highlightColor;
			Pressed		= highlightColor;
			Checked		= highlightColor;
		}

		/// <summary>
		/// The getter returns Normal for any state without its own case, while the setter ignores
		/// such states.
		/// </summary>
		public Color this[EDrawState drawState]
		{
			get
			{
				switch (drawState)
				{
					default:				return Normal;
					case EDrawState.Disabled:	return Disabled;
					case EDrawState.Hot:		return Hot;
					case EDrawState.Pressed:	return Pressed;
					case EDrawState.Checked:	return Checked;
				}
			}

			set
			{
				switch (drawState)
				{
					default:				break;
					case EDrawState.Normal:		Normal = value; break;
					case EDrawState.Disabled:	Disabled = value; break;
					case EDrawState.Hot:		Hot = value; break;
					case EDrawState.Pressed:	Pressed = value; break;
					case EDrawState.Checked:	Checked = value; break;
				}
			}
		}

		/// <summary>
		/// Blends each channel as front*alpha/255 + back*(255-alpha)/255, with alpha expected in
		/// 0..255. Both inputs are forced opaque first, and the result is opaque too. The byte
		/// casts truncate, e.g. white over black at alpha 70 gives 255*70/255 = 70 per channel, so
		/// (70, 70, 70).
		/// </summary>
		public static Color CalculateColor(Color front, Color back, int alpha)
		{
			Color frontColor = Color.FromArgb(255, front);
			Color backColor = Color.FromArgb(255, back);

			float frontRed = frontColor.R;
			float frontGreen = frontColor.G;
			float frontBlue = frontColor.B;

			float backRed = backColor.R;
			float backGreen = backColor.G;
			float backBlue = backColor.B;
			
			float fRed = ((float)frontRed * alpha) / 255 + ((float)backRed) * ((255.0f - alpha) / 255);
			byte red = (byte)fRed;

			float fGreen = ((float)frontGreen * alpha) / 255 + ((float)backGreen) * ((255.0f - alpha) / 255);
			byte green = (byte)fGreen;

			float fBlue = ((float)frontBlue * alpha) / 255 + ((float)backBlue) * ((255.0f - alpha) / 255);
			byte blue = (byte)fBlue;
						
			return Color.FromArgb(255, red, green, blue);
		}

		public	Color		Normal;
		public	Color		Disabled;
		public	Color		Hot;
		public	Color		Pressed;
		public	Color		Checked;

		/// <summary>
		/// Returns controlColor unchanged; windowColor plays no part in the result.
		/// </summary>
		private Color CalcNormalColor(Color windowColor, Color controlColor)
		{
			return controlColor;
		}
	}

	//^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
	internal class DrawStateColorSet
	{
		public DrawStateColorSet()
		{
			SetDefaultColors();
		}

		/// <summary>
		/// Clones each table so that editing the copy never changes the source set, such as the
		/// shared Default.
		/// </summary>
		public DrawStateColorSet(DrawStateColorSet other)
		{
			Background	= other.Background.Clone();
			Text		= other.Text.Clone();
			Border		= other.Border.Clone();
		}

		public DrawStateColorSet Clone()
		{
			return new DrawStateColorSet(this);
		}

		public	void					SetDefaultColors()
		{
			// Uses the current system colours; the palette is computed once and does not follow
			// later system colour changes.
			SetColors(SystemColors.ControlText, 
				SystemColors.Window, 
				SystemColors.Control, 
				SystemColors.Highlight);
		}

		public	void					SetColors(Color textColor, Color windowColor, Color controlColor, Color highlightColor)
		{
			Background.SetBackgroundScheme(windowColor, controlColor, highlightColor);
			Text.SetTextScheme(textColor, controlColor);
			Border.SetBorderScheme(windowColor, controlColor, highlightColor);
		}

		/// <summary>
		/// A single shared instance; clone it before changing colours so that other users keep the
		/// defaults.
		/// </summary>
		public static readonly DrawStateColorSet Default = new DrawStateColorSet();

		/// <summary>
		/// Field initialisers run before constructor bodies, so these tables already exist when the
		/// default constructor calls SetDefaultColors.
		/// </summary>
		public	DrawStateColor			Background				= new DrawStateColor();
		public	DrawStateColor			Text					= new DrawStateColor();
		public	DrawStateColor			Border					= new DrawStateColor();
	}
}
