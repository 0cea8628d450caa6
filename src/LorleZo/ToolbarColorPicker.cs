using System;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace LorleZo
{
    /// <summary>
    /// Drop-down button whose image is a 10x10 swatch of the chosen colour; the palette form is
    /// created with the button and disposed with it.
    /// </summary>
    public class ToolbarColorPicker : ToolbarDropDownButton
    {
        public ToolbarColorPicker()
            : base(CreateImage(Color.Transparent), null, null, null, null, ToolbarItemDisplayStyle.ImageOnly)
        {
            // Palette picks come back through Color, so ColorChanged fires for them as for
            // code-set colours.
            myDropDown.ColorChanged += new EnhancedColorPickerDropDown.ColorChangeEventHandler(OnDropDownColorSet);
        }


        #region Event - ColorChanged
        public event ColorChangedHandler ColorChanged;
        #endregion

        protected override void OnClick(EventArgs args)
        {
            base.OnClick(args);
            // Force drop down outward ourselves
            myDropDown.StartPosition = FormStartPosition.Manual;
            // Manual start position must be set before Location, or the form would ignore the
            // computed point.
            Point p = CalculateSafeDisplayPoint(myDropDown);
            myDropDown.Location = p;
            myDropDown.Show();
            myDropDown.BringToFront();
            myDropDown.Focus();
        }

        // Calculates a safe display point for the color picker dropdown
        private Point CalculateSafeDisplayPoint(EnhancedColorPickerDropDown dropDown)
        {
            // Our basic strategy is to place the drop down window's upper right corner directly below our lower right corner
            // with fallbacks on the left and above as appropriate
            Rectangle rButton = this.ClientRectangle;
            // Converted to screen coordinates because the drop-down is a top-level form positioned
            // on the screen.
            rButton = this.RectangleToScreen(rButton);
            // Get bounds of screen
            Rectangle rScreen = Screen.GetBounds(this);

            // The display point we plan to use
            Point p = new Point(0, 0);
            // First try horizontal positioning
            // Try to get our drop down's right edge to match ours
            p.X = rButton.Right - dropDown.Width;
            // If off the screen, we'll have to nudge toward the center
            if (p.X < rScreen.Left)
            {
                // Too far left - will run off screen, adjust
                p.X = rScreen.Left;
            }
            else if (p.X + dropDown.Width > rScreen.Right)
            {
                // Too far right - will run off screen, adjust
                p.X = rScreen.Right - dropDown.Width;
            }
            // Now try vertical positioning
            // Set drop down's top edge one pixel below our control's bottom edge
            p.Y = rButton.Bottom + 1;
            // If off the screen, nudge towards center
            if (p.Y < rScreen.Top)
            {
                // Too far up - will run off screen, adjust
                p.Y = rScreen.Top;
            }
            else if (p.Y + dropDown.Height > rScreen.Bottom)
            {
                // Too far down - will run off screen, adjust
                p.Y = rButton.Top - 1 - dropDown.Height;
            }

            // Example: button right edge 1000, dropdown width 200, screen right 1920 gives X 800;
            // a dropdown that would pass the screen bottom goes above the button, one pixel clear.
            return p;
        }

        #region Properties

        // Public Color
        public Color Color
        {
            get
            {
                return myColor;
            }
            set
            {
                // Same colour is a no-op, so no image is rebuilt and no event fires; this also
                // stops repeat event loops when controllers set a colour back.
                if (value != myColor)
                {
                    myColor = value;
                    // Each change makes a new bitmap; the earlier one is handed to SetImage.
                    SetImage(CreateImage(value), true);
                    if (ColorChanged != null)
                        ColorChanged(this, value);
                }
            }
        }

        #endregion

        #region Helper - CreateImage(Color)
        // Helper methdo to create a colored image little image out of a solid color
        private static Image CreateImage(Color c)
        {
            // Fixed 10x10 size; the constructor passes Transparent so the button starts with an
            // empty swatch.
            Bitmap b = new Bitmap(10, 10);
            for (int col = 0; col < 10; col++)
                for (int row = 0; row < 10; row++)
                    b.SetPixel(row, col, c);
            return b;
        }
        #endregion

        #region Event Handlers

        // Called by internal drop down on color set event
        private void OnDropDownColorSet(object sender, Color c)
        {
            this.Color = c;
        }

        #endregion

        // Cleanup resources
        protected override void Dispose(bool disposing)
        {
            // The drop-down is a separate form, so it has to be disposed here along with the
            // button.
            if (disposing)
            {
                if (myDropDown != null)
                    myDropDown.Dispose();
            }
            base.Dispose(disposing);
        }

        #region State

        private EnhancedColorPickerDropDown myDropDown = new EnhancedColorPickerDropDown();
        private Color myColor = Color.Empty;
        #endregion
    }
}
