/*
 * Split button control: the left part acts as an ordinary button that raises Click, and a narrow
 * arrow strip on the right opens a context menu of PopupItems below the control. Mouse and
 * keyboard handlers set two pressed flags and invalidate. OnPaint then draws from those flags, the
 * focus state and whether the cursor is over the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche
{
    public class PopupButton : Button
    {
        /// <summary>
        /// Set by a left press on the button part and cleared on mouse up.
        /// </summary>
        bool btnIsPressed = false;
        bool arrowIsPressed = false;
        ContextMenu myContextMenu = new ContextMenu();

        public PopupButton()
            : base()
        {
            Text = "Sample Caption";
            PopupItems = new MenuItem[]
				{
					new MenuItem("Item 1"),
					new MenuItem("Item 2"),
					new MenuItem("Item 3")
				};
        }

        public MenuItem[] PopupItems
        {
            // Returns a new array copied from the menu, so editing that array does not change the
            // menu. Assign the property to replace the items.
            get
            {
                MenuItem[] items = new MenuItem[myContextMenu.MenuItems.Count];
                myContextMenu.MenuItems.CopyTo(items, 0);
                MenuItem it = new MenuItem();
                return items;
            }
            set
            {
                myContextMenu.MenuItems.Clear();
                myContextMenu.MenuItems.AddRange(value);
            }
        }

        bool IsMouseOver()
        {
            return ClientRectangle.Contains(this.PointToClient(Control.MousePosition));
        }

        void DrawControl(Graphics g, bool btnPressed, bool arrowPressed, bool hasFocus, bool mouseOver)
        {
            // The pushed look needs both a press and the cursor over the control, so dragging away
            // while the mouse is held shows the button as released.
            ButtonState s = (btnPressed && mouseOver) ? ButtonState.Pushed : ButtonState.Normal;
            ControlPaint.DrawButton(g, ButtonRectangle, s);

            Brush brush = new SolidBrush(this.ForeColor);
            SizeF sz = g.MeasureString(Text, Font);
            // Centres the caption in the button part. The position is clamped at 0, so an
            // oversized caption starts at the top-left edge. In the pushed state the caption
            // shifts one pixel down and right.
            float x = Math.Max(0, (ButtonRectangle.Width - sz.Width) / 2);
            float y = Math.Max(0, (ButtonRectangle.Height - sz.Height) / 2);
            if (s == ButtonState.Pushed)
            {
                x++;
                y++;
            }
            float width = Math.Min(this.ClientSize.Width, sz.Width);
            float height = Math.Min(this.ClientSize.Height, sz.Height);
            RectangleF rc = new RectangleF(x, y, width, height);
            g.DrawString(Text, Font, brush, rc);
            rc.Inflate(new SizeF(1, 1));

            // With focus, a black border is drawn around the whole control, plus a focus rectangle
            // inset 3 pixels inside the button part that shifts along with a pushed caption.
            if (hasFocus)
            {
                Pen pen = new Pen(Color.Black, 1);
                g.DrawRectangle(pen, ClientRectangle);
                pen.Dispose();
                Rectangle focusRc = ButtonRectangle;
                focusRc.Inflate(-3, -3);
                if (s == ButtonState.Pushed)
                {
                    focusRc.Offset(1, 1);
                }
                ControlPaint.DrawFocusRectangle(g, focusRc);
            }
            ButtonState arrowState = ((btnPressed || arrowPressed) && mouseOver) ? ButtonState.Pushed : ButtonState.Normal;
            ControlPaint.DrawComboButton(g, Rectangle.Ceiling(ArrowRectangle), arrowState);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            DrawControl(pe.Graphics, btnIsPressed, arrowIsPressed, Focused, IsMouseOver());
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Space:
                case Keys.Return:
                    return true;
                default:
                    return false;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Space and Return, which IsInputKey claims as input keys, act like a click. Marking them
        /// handled keeps the base from processing them.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Space:
                case Keys.Return:
                    FireClick();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        private void InitializeComponent()
        {
        }

        void FireClick()
        {
            base.OnClick(new EventArgs());
        }

        void FirePopup()
        {
            // Opens the menu in the parent's coordinates at the control's bottom-left corner, then
            // clears the arrow press and repaints.
            myContextMenu.Show(this.Parent, new Point(this.Bounds.X, this.Bounds.Bottom));
            arrowIsPressed = false;
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Capture is taken for any mouse button, so the matching mouse up arrives even if it
            // happens outside the control. OnMouseUp releases it.
            this.Capture = true;
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left) return;

            this.Focus();
            btnIsPressed = ButtonRectangle.Contains(e.X, e.Y);
            arrowIsPressed = ArrowRectangle.Contains(e.X, e.Y);
            this.Invalidate();

            if (arrowIsPressed)
            {
                FirePopup();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A click needs the press to start on the button part and end inside it. The flags are
            // cleared and a repaint is requested before Click is raised.
            bool needClick = btnIsPressed && ButtonRectangle.Contains(e.X, e.Y);
            btnIsPressed = false;
            arrowIsPressed = false;
            this.Invalidate();
            if (needClick)
            {
                FireClick();
            }
            base.OnMouseUp(e);
            this.Capture = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.Invalidate();
        }


        Rectangle ButtonRectangle
        {
            get
            {
                // The arrow strip is one font height wide, rounded up. For example, a client width
                // of 100 and a font height of 13.2 give a strip of 14 and a button width of 86. A
                // client narrower than the strip gives a button width of 0.
                int buttonWidth = (int)Math.Ceiling(Font.GetHeight());
                int rightOffset = ClientRectangle.Width - buttonWidth;
                if (rightOffset < 0) rightOffset = 0;
                Rectangle result = new Rectangle(
                    ClientRectangle.X,
                    ClientRectangle.Y,
                    rightOffset,
                    ClientRectangle.Height - 1);

                return result;
            }
        }

        Rectangle ArrowRectangle
        {
            get
            {
                Rectangle buttonRc = ButtonRectangle;
                int buttonWidth = ClientRectangle.Width - buttonRc.Width;
                // Starts one pixel left of the button's right edge, so the two parts share a
                // border line. The width is whatever the button part leaves. With the example
                // above, this gives x 85 and width 14.
                Rectangle result = new Rectangle(buttonRc.Right - 1,
                    buttonRc.Top, buttonWidth, buttonRc.Height);

                return result;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.Invalidate();
        }

    }
}
