/*
 * Lets a combo tree sit in a toolbar and report the size it wants there. FitOptimalSize measures
 * MinSizeContent and every item's text with a Graphics from Toolbar.GraphicsHost, and the wider
 * result becomes OptimalSize. Listeners on OptimalSizeChanged are called only when that size
 * actually changes, or when a font change alters the height. On disposal the box removes itself
 * from its controller.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using System.Windows.Forms.Design;
using UtilityLibrary.WinControls;
using UtilityLibrary.WinControls.VSNetWinFormsUtilities;

namespace LorleZo
{
    public class ToolbarComboTree : ComboTree, IToolbarItem
    {
        #region Fields declaration ...

        /// <summary>
        /// Protected, so a subclass can replace it; ToolbarItemSpacing returns it unchanged.
        /// </summary>
        protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing(1, 1, 1, 0);

        /// <summary>
        /// Optional text that sets a lower bound on the fitted width; null is measured as an empty
        /// string.
        /// </summary>
        private string myMinSizeContent = null;

        #endregion

        public ToolbarComboTree()
            : base()
        {
            // The field is written directly, so construction raises no OptimalSizeChanged.
            myOptimalSize = base.Size;
            base.TabStop = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Unregisters from the controller first so that its event handlers no longer point at
            // this disposed box; finalization leaves the controller alone.
            if (disposing && myController != null)
            {
                myController.RemoveItem(this);
            }
            base.Dispose(disposing);
        }

        #region IToolbarItem implementation ...

        public Control Control
        {
            get
            {
                return this;
            }
        }

        private Size myOptimalSize;
        public Size OptimalSize
        {
            get
            {
                return myOptimalSize;
            }
            set
            {
                // Because equal values return early, setting the same size twice notifies
                // listeners once.
                if (myOptimalSize == value)
                {
                    return;
                }
                myOptimalSize = value;
                OnOptimalSizeChanged();
            }
        }

        /// <summary>
        /// A fixed allowance added to measured text in OptimalSizeForContent: 28 wide, 4 high.
        /// </summary>
        protected Size NonTextComboBoxSize
        {
            get
            {
                int width = 28;
                int height = 4;

                return new Size(width, height);
            }
        }

        /// <summary>
        /// Rounds the measured text up to whole pixels, then adds NonTextComboBoxSize; text
        /// measuring 50.3 x 13.2 becomes 51 x 14, then 79 x 18.
        /// </summary>
        protected Size OptimalSizeForContent(Graphics g, string content)
        {
            Size textSize = Size.Ceiling(g.MeasureString(content, this.Font));
            Size otherSize = NonTextComboBoxSize;
            return new Size(textSize.Width + otherSize.Width, textSize.Height + otherSize.Height);
        }

        /// <summary>
        /// Creates its own Graphics from the toolbar host and disposes it after the single
        /// measurement.
        /// </summary>
        public Size OptimalSizeForContent(string content)
        {
            using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
            {
                return OptimalSizeForContent(g, content);
            }
        }

        /// <summary>
        /// Only the width grows while looping; the height stays as measured for MinSizeContent, or
        /// for an empty string when MinSizeContent is null.
        /// </summary>
        protected Size OptimalSizeForCurrentItems()
        {
            using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
            {
                string content = (myMinSizeContent == null) ? "" : myMinSizeContent;
                Size size = OptimalSizeForContent(g, content);

                foreach (TreeNode n in myTWPopup.Items)
                {
                    content = n.Text;
                    Size ss = OptimalSizeForContent(g, content);
                    if (size.Width < ss.Width)
                    { size.Width = ss.Width; }

                    // Only one level of children is checked, each with 10 extra pixels: a child
                    // measuring 60 needs 70.
                    if (n.Nodes != null && n.Nodes.Count > 0)
                    {
                        foreach (TreeNode cn in n.Nodes)
                        {
                            content = cn.Text;
                            ss = OptimalSizeForContent(g, content);

                            if (size.Width < ss.Width + 10)
                            { size.Width = ss.Width + 10; }
                        }
                    }
                }

                return size;
            }
        }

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

        /// <summary>
        /// Goes through the OptimalSize setter, so listeners hear only of a different size.
        /// </summary>
        public void FitOptimalSize()
        {
            OptimalSize = OptimalSizeForCurrentItems();
        }

        private EventHandler optimalSize;
        public event EventHandler OptimalSizeChanged
        {
            add
            {
                optimalSize += value;
            }
            remove
            {
                optimalSize -= value;
            }
        }

        protected void OnOptimalSizeChanged()
        {
            // Listeners receive null, not EventArgs.Empty, as event arguments.
            if (optimalSize != null)
                optimalSize(this, null);
        }

        public SToolbarItemSpacing ToolbarItemSpacing
        {
            get
            {
                return myToolbarItemSpacing;
            }
        }

        /// <summary>
        /// Only a height difference triggers this, but then the whole current Size, width included,
        /// is taken as optimal. Listeners are told before the base handler runs.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            if (Size.Height != myOptimalSize.Height)
            {
                myOptimalSize = Size;
                OnOptimalSizeChanged();
            }
            base.OnFontChanged(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Repaints the whole box after every resize.
            Invalidate();
        }

        /// <summary>
        /// Stored as given; Dispose uses it to unregister.
        /// </summary>
        private IToolbarItemController myController;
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
        /// Explicit implementation that maps IToolbarItem.Name onto the control's own Name.
        /// </summary>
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
