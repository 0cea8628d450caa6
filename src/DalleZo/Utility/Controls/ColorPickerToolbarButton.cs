/*
 * Toolbar button whose image is a solid square of the selected color; clicking it opens a color
 * drop-down placed under the button and kept on screen. A color picked in the drop-down is
 * assigned to Color, which rebuilds the swatch and raises ColorChanged only when the color
 * actually differs. The button owns the drop-down and disposes it with itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using UtilityLibrary.Old;

namespace DalleZo.Utility.Controls
{
    /// <summary>
    /// Custom version of a flat button.
    /// </summary>
    public class ColorPickerToolbarButton : SuperFlatButton
    {
        public
        ColorPickerToolbarButton()
        {
            DropDownStyle = DropDownStyle.Composite;
            // Each pick from the drop-down is routed through the Color setter.
            myDropDown.ColorChanged += new EnhancedColorPickerDropDown.ColorChangeEventHandler( OnDropDownColorSet );
        }

        public event ColorChanged ColorChanged;

        protected override void OnClick(System.EventArgs args)
        {
            base.OnClick (args);
            myDropDown.StartPosition = FormStartPosition.Manual;
            // The position is recomputed on every click, so it follows the button's current place
            // on screen.
            Point p = CalculateSafeDisplayPoint( myDropDown );
            myDropDown.Location = p;
            myDropDown.Show();
            myDropDown.BringToFront();
            myDropDown.Focus();
        }

        private Point CalculateSafeDisplayPoint( EnhancedColorPickerDropDown dropDown )
        {
            // get the menu bounds in screen coordinates
            Rectangle bounds = ClientRectangle;
            bounds = RectangleToScreen( bounds );

            Rectangle screenBounds = Screen.GetBounds( this );

            Point result = new Point( 0, 0 );
            // Starts with the drop-down's left edge at the button's left edge in screen
            // coordinates.
            result.X = bounds.Right - Width;
            if( result.X < screenBounds.Left ) // to left
            {
                result.X = screenBounds.Left;
            }
            else
            {
                int fromRightToScreenRightMargin = screenBounds.Right - result.X;
                // Example: screen right 1024, X 900, drop-down width 200: the margin 124 is too
                // small, so X becomes 824 and the drop-down ends at the screen edge.
                if( fromRightToScreenRightMargin < dropDown.Width )
                {
                    result.X = screenBounds.Right - dropDown.Width;
                }
            }

            result.Y = bounds.Bottom + 1;
            if( result.Y < screenBounds.Top ) // to top
            {
                result.Y = screenBounds.Top;
            }
            else
            {
                int fromBottomToScreenBottomMargin = screenBounds.Bottom - result.Y;
                if( fromBottomToScreenBottomMargin < dropDown.Height )
                {
                    // Without room below, the drop-down is placed above the button, one pixel
                    // clear; e.g. screen bottom 768, button bottom 700, height 150 gives Y 701,
                    // margin 67, so Y becomes top minus 151.
                    result.Y = bounds.Top - 1 - dropDown.Height;
                }
            }

            return result;
        }

        public Color Color
        {
            get
            {
                return myColor;
            }
            set
            {
                if( value != myColor )
                {
                    myColor = value;
                    // The new image is installed before the old one is disposed, so the button
                    // never holds a disposed image.
                    Image oldImage = Image;
                    Image = CreateImage( value );
                    if( oldImage != null )
                    {
                        oldImage.Dispose();
                    }

                    if( ColorChanged != null )
                    {
                        ColorChanged( value );
                    }
                }
            }
        }

        private Image CreateImage( Color c )
        {
           using( Graphics g = CreateGraphics() )
           {
              // The swatch side is the measured width of "H" in the button font, so the square
              // scales with the text size.
              int wh = g.MeasureString( "H", this.Font ).ToSize().Width;
              Bitmap bitmap = new Bitmap( wh, wh );

              for( int y = 0; y < wh; y++ )
                 for( int x = 0; x < wh; x++ )
                 {
                    bitmap.SetPixel( x, y, c );            
                 }
              return bitmap;
           }
        }

        private void OnDropDownColorSet( object sender, Color c )
        {
            // Going through the setter means picking the current color neither changes the image
            // nor raises ColorChanged.
            Color = c;
        }

        protected override void Dispose( bool disposing )
        {

            if( disposing )
            {
                GC.SuppressFinalize( this );
            }
            
            if( disposing )
            {
                myDropDown.Dispose();
            }
            
            base.Dispose( disposing );
        }
        
        private Color myColor = Color.Black;

        private EnhancedColorPickerDropDown myDropDown = new EnhancedColorPickerDropDown();
    }
}
