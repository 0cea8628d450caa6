using System;
using System.Collections;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Diagnostics.CodeAnalysis;

namespace DalleZo.Avalanche.Charts {
    public class Header:HostedComponent {
        public Header(ComponentHost host,ColorFunction borderColor) : base(host) {
            TabStop=false;
            Selectable=false;

            myBorderColor=borderColor;

            // The header's layout depends on its cells' preferred sizes, so changes in a child
            // trigger relayout here.
            LayoutDependsOnChildren=true;
        }

        public Color BorderColor {
            get {
                return (myBorderColor());
            }
        }

        public override void Render(Graphics g,RenderingContext context) {
            Size s=context.GetClientSize(this);
            // Forced black-and-white output draws the border black regardless of the color
            // function.
            using (Brush b=new SolidBrush(context.IsForcedBW ? Color.Black : BorderColor)) {
                g.FillRectangle(b,0,0,s.Width,s.Height);
            }
        }

        public override void DoLayout(Graphics g,RenderingContext c) {
            if (IsLayoutSuspended()) {
                return;
            }
            // Layout is suspended for the whole pass and resumed at the end; an exception in
            // between would leave it suspended.
            SuspendLayout();  // Avoid recursion though not strictly necessary since we never change the layout of this component

            Size mySize=c.GetClientSize(this);

            // Cells start at 1 and are inset 1 on top and bottom, leaving a one-pixel border that
            // Render fills.
            int x=1;

            int max=GetLargestPriorityThatWillFitInParent(g,c);

            foreach (HeaderCell cell in myHeaderCells) {
                if (cell.Priority<=max) {
                    Size cellWantedSize=cell.GetPreferredSize(g,c);

                    c.SetBounds(cell,x,1,cellWantedSize.Width,mySize.Height-2);
                    x+=cellWantedSize.Width;

                    c.SetVisible(cell,true);
                } else {
                    c.SetVisible(cell,false);
                }
            }

            ResumeLayout();
        }

        /// <summary>
        /// Returns the largest priority up to which the cells fit in the parent.  If even the cells of the lowest priority don't fit, that priority is returned anyway.
        /// </summary>
        private int GetLargestPriorityThatWillFitInParent(Graphics g,RenderingContext c) {
            // Sees if all our children will fit in the parent if we just turn some off (based on priority), returning the max priority that the range of tiles we want to turn on includes.  If all cells can be turned off we'll leave the lowest priority cell at least on.

            if (Parent==null) {
                // With no parent there is no width limit, so every cell is shown.
                return (Int32.MaxValue);
            }

            Size parentSize=c.GetClientSize(Parent);
            int parentWidth=parentSize.Width-2;  // Account for left and right border

            if (parentWidth<=0) {
                // With no usable width, Int32.MinValue hides every cell.
                return (Int32.MinValue);
            }

            int max=Int32.MaxValue;

            while (true) {
                int tempMax=Int32.MinValue;
                int tempMin=Int32.MaxValue;

                int totalWidth=0;
                foreach (HeaderCell cell in myHeaderCells) {
                    if (cell.Priority<=max) {
                        if (cell.Priority>tempMax) {
                            tempMax=cell.Priority;
                        }
                        if (cell.Priority<tempMin) {
                            tempMin=cell.Priority;
                        }

                        totalWidth+=cell.GetPreferredSize(g,c).Width;
                    }
                }

                // Stops once the cells fit or only one priority level remains, so the lowest level
                // is shown even when it overflows.
                if (totalWidth<=parentWidth || tempMin==tempMax) {
                    break;
                }
                // Drop the highest remaining level. For example, levels 1, 2 and 3 with 3 too wide
                // make the next pass try levels up to 2.
                max=tempMax-1;
            }

            return (max);
        }

        public System.Drawing.Size GetPreferredSize(System.Drawing.Graphics g,RenderingContext c) {
            int x=0;
            int y=0;

            int max=GetLargestPriorityThatWillFitInParent(g,c);

            foreach (HeaderCell cell in myHeaderCells) {
                if (cell.Priority<=max) {
                    Size cellWantedSize=cell.GetPreferredSize(g,c);

                    x+=cellWantedSize.Width;
                    if (cellWantedSize.Height>y) {
                        y=cellWantedSize.Height;
                    }
                }
            }

            // The 2 adds a one-pixel border on each side, matching DoLayout.
            return new Size(x+2,y+2);  // Account for borders on both end
        }

        public void AddCell(HeaderCell cell) {
            Param.NotNull(cell);
            Param.Check(!myHeaderCells.Contains(cell));

            cell.Header=this;
            myHeaderCells.Add(cell);
            AddChild(cell);

            if (Parent!=null) {
                // The parent sizes the header, so the relayout must start there.
                Parent.PerformLayout();
            }
        }
        public void RemoveCell(HeaderCell cell) {
            Param.NotNull(cell);
            Param.Check(myHeaderCells.Contains(cell));

            cell.Header=null;
            myHeaderCells.Remove(cell);
            RemoveChild(cell);

            if (Parent!=null) {
                Parent.PerformLayout();
            }
        }
        public void RemoveAllCells() {
            foreach (HeaderCell cell in myHeaderCells) {
                cell.Header=null;
                RemoveChild(cell);
                // Unlike RemoveCell, this also disposes the cells; callers must not reuse them.
                cell.Dispose();
            }
            myHeaderCells.Clear();

            if (Parent!=null) {
                Parent.PerformLayout();
            }
        }
        public void OnContentsChanged() {
            InvalidateLayout();
        }
        public HeaderCell[] GetCells() {
            return ((HeaderCell[])myHeaderCells.ToArray(typeof(HeaderCell)));
        }

        private ArrayList myHeaderCells=new ArrayList();
        private ColorFunction myBorderColor;
    }
}
