/*
 * Adapts a TextBoxButton to the grid's in-place edit wrapper, seeding its text and font and
 * returning its Result as the edit result.
 */
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;

namespace  DalleZo.Avalanche.OptionSource
{
	public class InPlaceEditTBBWrapper : DalleZo.Avalanche.Grid.Utilities.InPlaceEditCtrlWrapper
	{
		public InPlaceEditTBBWrapper(TextBoxButton tbb) : base(tbb)
		{
			myTbb = tbb;
		}

		public InPlaceEditTBBWrapper(Kit kit, string keyPressed, string initCtx, System.Drawing.Font useFont) : 
			base(new TextBoxButton(kit))
		{


			myTbb = (TextBoxButton)myControl;
			// A typed key replaces initCtx, with the caret placed after it; an empty key string
			// shows initCtx instead.
			if (keyPressed.Length > 0) 
			{
				myTbb.Text = keyPressed;
				myTbb.SelectionStart = myTbb.TextLength;
				myTbb.SelectionLength = 0;
			} 
			else 
			{
				myTbb.Text = initCtx;
			}

			if (useFont != null) 
			{
				myTbb.Font = useFont;
			}

		}

		public override string[] GetResult()
		{
			return myTbb.Result;
		}
		
		public Font Font
		{
			set
			{
				myTbb.Font = value;
			}
		}
		private TextBoxButton myTbb;
	}
}
