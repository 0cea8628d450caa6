/*
 * Pairs two cell styles, one for normal cells and one for selected cells, and presents them as one
 * unit. Setters write both styles, and measuring and fit calculations combine both so one layout
 * suits either state. Drawing picks the style by the isSelected flag. The pair owns its kits: kits
 * passed in are cloned and replaced kits are disposed, so callers keep ownership of what they
 * pass.
 */
namespace DalleZo.Avalanche.DrawingResourceKit
{
	using System;
	using System.Drawing.Text;
	using System.Windows.Forms;
	using System.Drawing;
	using DalleZo.Avalanche.UniversalGDI;
	
	public class CellKitPair : IDisposable
	{
		private CellKit		myNormal;
		private CellKit		mySelected;

		public CellKitPair()
		{
			// Both start as default kits, then the selected one takes the system highlight colors.
			myNormal    = CellKit.CreateDefaultCellKit();
			mySelected  = CellKit.CreateDefaultCellKit();
			mySelected.BackColor=SystemColors.Highlight;
			mySelected.ForeColor=SystemColors.HighlightText;
		}

		public CellKitPair(CellKit normal,CellKit selected)
		{
			// Incoming kits are cloned, so the caller keeps its own kits; a null side stays null.
			myNormal    = normal == null ? null: normal.Clone();
			mySelected  = selected == null ? null: selected.Clone();
		}

		/// <summary>
		/// Copies by cloning both of the other pair's kits, so the copy can be changed or disposed
		/// on its own.
		/// </summary>
		public CellKitPair(CellKitPair otherKitSet) : this(otherKitSet.Normal,otherKitSet.Selected)
		{
		}

		public CellKitPair Clone()
		{
			return new CellKitPair(this);
		}

		public void Dispose()
		{
			Clear();
		}

		public CellKit Normal
		{
			get
			{
				return myNormal;
			}
			set
			{
				CellKit oldVal=myNormal;
				// The new value is cloned before the old kit is disposed, so assigning the kit the
				// pair already holds still works.
				myNormal = value == null ? null: value.Clone();
				if (oldVal != null)
					oldVal.Dispose();
			}
		}

		public CellKit Selected
		{
			get
			{
				return mySelected;
			}
			set
			{
				CellKit oldVal=mySelected;
				mySelected = value == null ? null: value.Clone();
				if (oldVal != null)
					oldVal.Dispose();
			}
		}

		public Font Font
		{
			set
			{
				// This and the other setter-only properties below apply one value to both kits,
				// and they throw NullReferenceException if either kit is null.
				myNormal.Font= mySelected.Font = value;
			}
		}
		public float FontResizeRatio
		{
			set
			{
				myNormal.FontResizeRatio = mySelected.FontResizeRatio = value;
			}
		}
		public float CalcFitWidthFontResizeRatio(UniGraphics g, string txt, int width)
		{
			float normalRatio = Normal.CalcFitWidthFontResizeRatio(g, txt, width);
			float selectedRatio = Selected.CalcFitWidthFontResizeRatio(g, txt, width);
			// The smaller ratio makes the text fit in whichever style needs more room; for
			// example, 0.9 for normal and 0.8 for selected gives 0.8.
			return System.Math.Min(normalRatio, selectedRatio);
		}
		public float CalcFitWidthFontResizeRatio(UniGraphics g,string txt, string maxSuffix,int width)
		{
			float normalRatio = Normal.CalcFitWidthFontResizeRatio(g, txt, maxSuffix, width);
			float selectedRatio = Selected.CalcFitWidthFontResizeRatio(g, txt, maxSuffix, width);
			return System.Math.Min(normalRatio, selectedRatio);
		}
		public float CalcFitHeightFontResizeRatio(UniGraphics g, int height)
		{
			float normalRatio = Normal.CalcFitHeightFontResizeRatio(g, height);
			float selectedRatio = Selected.CalcFitHeightFontResizeRatio(g, height);
			return System.Math.Min(normalRatio, selectedRatio);
		}
		public float CalcFitFontResizeRatio(UniGraphics g,string txt,Size size)
		{
			float normalRatio = Normal.CalcFitFontResizeRatio(g, txt, size);
			float selectedRatio = Selected.CalcFitFontResizeRatio(g, txt, size);
			return System.Math.Min(normalRatio, selectedRatio);
		}
		public float CalcFitFontResizeRatio(UniGraphics g, string txt,string maxSuffix,Size size)
		{
			float normalRatio = Normal.CalcFitFontResizeRatio(g, txt, maxSuffix, size);
			float selectedRatio = Selected.CalcFitFontResizeRatio(g, txt, maxSuffix, size);
			return System.Math.Min(normalRatio, selectedRatio);
		}
		public FontStyle FontStyle
		{
			set
			{
				myNormal.FontStyle=mySelected.FontStyle=value;
			}
		}

		public float FontSize
		{
			get
			{
				// Reads the normal kit only. The setter keeps both kits equal, but a kit assigned
				// through Selected may differ.
				return myNormal.FontSize;
			}
			set
			{
				myNormal.FontSize=mySelected.FontSize=value;
			}
		}

		public Color ForeColor
		{
			set
			{
				myNormal.ForeColor= mySelected.ForeColor = value;
			}
		}

		public Brush ForeBrush
		{
			set
			{
				myNormal.ForeBrush=mySelected.ForeBrush=value;
			}
		}
		public Brush BackBrush
		{
			set
			{
				myNormal.BackBrush=mySelected.BackBrush=value;
			}
		}
		public Color BackColor
		{
			set
			{
				myNormal.BackColor = mySelected.BackColor = value;
			}
		}

	
		public EHorAlign HorizontalAlignment
		{
			set
			{
				myNormal.HorizontalAlignment=mySelected.HorizontalAlignment=value;
			}
		}

		public EVerAlign VerticalAlignment
		{
			set
			{
				myNormal.VerticalAlignment=mySelected.VerticalAlignment=value;
			}
		}

		public System.Drawing.Size Spacing
		{
			set
			{
				myNormal.Spacing=mySelected.Spacing =value;
			}
		}

		public Size Measure(UniGraphics g,string txt)
		{
			Size size1 = myNormal.Measure(g,txt);
			Size size2 = mySelected.Measure(g,txt);
			// Width and height are maximized separately, so sizes 50x12 and 54x11 give 54x12, a
			// box that holds the text in either style.
			return new Size(Math.Max(size1.Width,size2.Width),Math.Max(size1.Height,size2.Height));
		}

		public Size Measure(UniGraphics g,string txt,string maxSuffix)
		{
			Size size1 = myNormal.Measure(g,txt,maxSuffix);
			Size size2 = mySelected.Measure(g,txt,maxSuffix);
			return new Size(Math.Max(size1.Width,size2.Width),Math.Max(size1.Height,size2.Height));
		}

		public void Draw(UniGraphics g, Rectangle drawRect, string txt,bool isSelected)
		{
			if (isSelected)
				mySelected.Draw(g,drawRect,txt);
			else
				myNormal.Draw(g,drawRect,txt);
		}

		public void Draw(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix,bool isSelected)
		{
			if (isSelected)
				mySelected.Draw(g,drawRect,txt,suffix,maxSuffix);
			else
				myNormal.Draw(g,drawRect,txt,suffix,maxSuffix);
		}
			
		public void DrawDisabled(UniGraphics g, Rectangle drawRect, string txt)
		{
			// Disabled cells always use the normal kit, whatever the selection state.
			myNormal.DrawDisabled(g,drawRect,txt);
		}

		public void DrawDisabled(UniGraphics g,Rectangle drawRect ,string txt, string suffix, string maxSuffix)
		{
			myNormal.DrawDisabled(g,drawRect,txt,suffix,maxSuffix);
		}

		public void DrawText(UniGraphics g, Rectangle drawRect, string txt,bool isSelected)
		{
			if (isSelected)
				mySelected.DrawText(g,drawRect,txt);
			else
				myNormal.DrawText(g,drawRect,txt);
		}

		public void DrawText(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix,bool isSelected)
		{
			if (isSelected)
				mySelected.DrawText(g,drawRect,txt,suffix,maxSuffix);
			else
				myNormal.DrawText(g,drawRect,txt,suffix,maxSuffix);
		}

		public void OverrideBy(CellKitPair otherSet)
		{
			// A null argument changes nothing. For each side the other pair has, a missing kit
			// here is filled with a copy; otherwise CellKit.OverrideBy is applied to the existing
			// kit.
			if(otherSet==null)
				return;
			if(otherSet.Normal!=null)
			{
				if(Normal==null)
					Normal=new CellKit(otherSet.Normal);
				else
					Normal.OverrideBy(otherSet.Normal);
			}
			if(otherSet.Selected!=null)
			{
				if(Selected==null)
					Selected=new CellKit(otherSet.Selected);
				else
					Selected.OverrideBy(otherSet.Selected);
			}
		}

		private void Clear()
		{
			// Both sides are left null, so a second Dispose does nothing.
			if (myNormal != null)
			{
				myNormal.Dispose();
				myNormal = null;
			}
			if (mySelected != null)
			{
				mySelected.Dispose();
				mySelected = null;
			}
		}

		public static CellKitPair CreateDefault()
		{
			return new CellKitPair();
		}

		public static CellKitPair CreateHeaderCellKitPair()
		{
			CellKit normalCellKit=CellKit.CreateHeaderCellKit(false);
			CellKit selectedCellKit=CellKit.CreateHeaderCellKit(true);
			CellKitPair result=new CellKitPair(normalCellKit,selectedCellKit);
			// The pair holds clones, so the temporary header kits are disposed here.
			normalCellKit.Dispose();
			selectedCellKit.Dispose();
			return result;
		}
	}
}
