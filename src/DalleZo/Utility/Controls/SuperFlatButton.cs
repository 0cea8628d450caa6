/*
 * Owner-drawn button that tracks hover, press, pressed part, focus and default-button state and
 * hands all drawing to a look-and-feel object. Click is raised only through PerformClick, on a
 * left release inside the control after a press there, or on space or newline; with
 * DropDownStyle.Separate the rightmost DOWN_ARROW_SECTION_WIDTH pixels form a down-arrow part that
 * raises DownArrowClick instead, also reachable with the Down key. Both clicks first validate the
 * containing control and are dropped when validation fails.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Utility.Controls
{
    /// <summary>
    /// SuperFlatButton is a control almost same as a usual button. It has a look and feel of a contemporary application or a toolbar of Avalanche.
    /// </summary>
    public class SuperFlatButton : System.Windows.Forms.Control, IButtonControl
    {
        public
        SuperFlatButton()
        {
            // Repaints on resize and double-buffers to avoid flicker; Selectable lets it take
            // focus, and turning StandardClick off stops the base control raising Click itself,
            // leaving PerformClick as the only path.
            SetStyle( System.Windows.Forms.ControlStyles.ResizeRedraw, true );
            SetStyle( System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true );
            SetStyle( System.Windows.Forms.ControlStyles.DoubleBuffer, true );
            SetStyle( System.Windows.Forms.ControlStyles.Selectable, true );
            SetStyle( System.Windows.Forms.ControlStyles.StandardClick, false );

            // Text is drawn by the look-and-feel, so changing it needs a repaint.
            TextChanged += new EventHandler( OnTextChanged );
        }

        public Image Image
        {
            get
            {
                return myImage;
            }
            set
            {
                myImage = value;
                Invalidate();
            }
        }

        static byte Mix( byte b1fore, byte b2back )
        {
            // Weights the first byte by a quarter and the second by three quarters in integer
            // math, e.g. Mix(200, 100) = 50 + 75 = 125; the product is computed as int, so it
            // cannot overflow a byte.
            return ( byte )( b1fore/4 + b2back*3/4 );
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            // no color painted unless we call this
            base.OnPaint( e );

            Graphics graphics = e.Graphics;

            // A default button, as set through NotifyDefault, is drawn with the cached bold font.
            Font font = myIsDefaultButton ? DefaultButtonFont : Font;
            
            myLookAndFeel.PaintButton( graphics, myIsMouseOver, myIsMouseDown, Enabled, Focused, font, Text, myImage, ClientRectangle, myDropDownStyle, myMouseDownPosition );
        }

        protected override void OnGotFocus( System.EventArgs args )
        {
            base.OnGotFocus( args );

            // Focus state is passed to the painter, so a repaint is requested only when the button
            // can be tabbed to.
            if( TabStop )
            {
                Invalidate();
            }
        }

        protected override void OnLostFocus( System.EventArgs args )
        {
            base.OnLostFocus(args);

            if( TabStop )
            {
                Invalidate();
            }
        }

        private static void DrawShadow( Graphics g, Image iconImage, int left, int top )
        {
            ImageAttributes imageAttributes = new ImageAttributes();
            ColorMatrix colorMatrix = new ColorMatrix();
            // Zeroing the red, green and blue scales and scaling alpha by 0.25 draws the image as
            // black at a quarter of its opacity.
            colorMatrix.Matrix00 = 0.0f;
            colorMatrix.Matrix11 = 0.0f;
            colorMatrix.Matrix22 = 0.0f;
            colorMatrix.Matrix33 = 0.25f;
            imageAttributes.SetColorMatrix( colorMatrix );
            g.DrawImage( 
                           iconImage, 
                           new Rectangle( left, top, iconImage.Width, iconImage.Height ), 
                           0, 
                           0, 
                           iconImage.Width, 
                           iconImage.Height, 
                           GraphicsUnit.Pixel, 
                           imageAttributes 
            );            
        }        

        protected override void OnMouseEnter( EventArgs e )
        {
            base.OnMouseEnter(e);
            myIsMouseOver = true;
            Invalidate();
        }

        protected override void OnMouseDown( System.Windows.Forms.MouseEventArgs args )
        {
            base.OnMouseDown( args );

            if( args.Button == MouseButtons.Left )
            {
                myIsMouseDown = true;
                SetMouseDownPosition( args.X, args.Y );
                Invalidate();
            }
        }

        protected override void OnMouseUp( System.Windows.Forms.MouseEventArgs args )
        {
            base.OnMouseUp( args );

            if( args.Button == MouseButtons.Left)
            {
                // Both conditions are needed: a release outside the control, or one without a
                // matching press, produces no click.
                if( ClientRectangle.Contains( args.X, args.Y ) && myIsMouseDown == true )
                {
                    SetMouseDownPosition( args.X, args.Y );

                    // Example: with Width 60, releases at X 48 to 59 hit the down arrow and X 47
                    // or less is a plain click, matching SetMouseDownPosition.
                    if( myDropDownStyle == DropDownStyle.Separate && this.Width - DOWN_ARROW_SECTION_WIDTH < args.X ) // it is the down arrow
                    {
                        PerformDownArrowClick();
                    }
                    else  // Button click
                    {
                        PerformClick();                        
                    }                    
                    myIsMouseDown = false;
                    Invalidate();
                }
            }
        }

        protected override void OnMouseMove( System.Windows.Forms.MouseEventArgs args )
        {
            base.OnMouseMove(args);

            if( myIsMouseDown == true )
            {
                // Keeps the pressed part current while dragging so the painter can highlight the
                // part under the pointer.
                SetMouseDownPosition( args.X, args.Y );
            }
        }

        protected override void OnMouseLeave( System.EventArgs args )
        {
            base.OnMouseLeave (args);

            // Leaving cancels the press, so dragging off and back in does not click on release.
            myIsMouseDown = false;
            myIsMouseOver = false;
            Invalidate();
        }

        private void OnTextChanged( Object sender, EventArgs e )
        {
            Invalidate();
        }

        public DropDownStyle DropDownStyle
        {
            get
            {
                return myDropDownStyle;
            }
            set
            {
                if( value != myDropDownStyle )
                {
                    myDropDownStyle = value;
                    Invalidate();        
                }
            }
        }

        #region IButtonControl members

        public DialogResult DialogResult
        {
            get
            {
                return myDialogResult;
            }
            set
            {
                myDialogResult = value;
            }
        }
        
        public void NotifyDefault( bool val )
        {
            if( val != myIsDefaultButton )
            {
                myIsDefaultButton = val;
                Invalidate();
            }
        }
        
        #endregion
	
        /// <summary>
        /// calls OnClick to raise the Click event.
        /// </summary>
        virtual public void PerformClick()
        {
            // A failed validation suppresses both the repaint and the Click event.
            if( this.ValidateIfNeeded() == true )
            {
                Invalidate();
                OnClick( EventArgs.Empty );
            }
        }

        private bool ValidateIfNeeded()
        {
            // Validation runs only for selectable buttons whose container is a ContainerControl;
            // otherwise the click goes ahead.
            if( this.CanSelect )
            {
                bool validatePassed = true;
                IContainerControl c = this.GetContainerControl();
                if( null != c )
                {
                    ContainerControl cc = c as ContainerControl;
                    if( null != cc )
                    {
                        // ContainerControl.Validate returns false when validation of its active
                        // control is cancelled.
                        validatePassed = cc.Validate();
                    }
                }
                return validatePassed;
            }
            return true;
        }

        /// <summary>
        /// calls OnDownArrowpClick to raise the DownArrowClick event.
        /// </summary>
        virtual public void PerformDownArrowClick()
        {
            if( ValidateIfNeeded() == true )
            {
                Invalidate();
                OnDownArrowClick( EventArgs.Empty );
            }
        }

        /// <summary>
        /// DownArrowClick event effective at DropDownStyle.Separate
        /// </summary>
        public event System.EventHandler DownArrowClick;

        protected virtual void OnDownArrowClick( EventArgs args )
        {
            if( DownArrowClick != null )
            {
                DownArrowClick( this, args );
            }
        }

        private void SetMouseDownPosition( int x, int y )
        {
            MouseDownPosition oldMouseDownPosition = myMouseDownPosition;
            try
            {
                // Points outside the control leave the recorded part as it was.
                if (ClientRectangle.Contains(x, y))
                {
                    bool isSeparateDownArrowSection = myDropDownStyle == DalleZo.Utility.Controls.DropDownStyle.Separate;
                    if (isSeparateDownArrowSection)
                    {
                        if (x > Width - DOWN_ARROW_SECTION_WIDTH)
                        {
                            myMouseDownPosition = MouseDownPosition.DownArrow;
                        }
                        else
                        {
                            myMouseDownPosition = MouseDownPosition.Button;
                        }
                    }
                    else
                    {
                        myMouseDownPosition = MouseDownPosition.Button;
                    }
                }
            }
            finally
            {
                // Repaints only when the part changed, which keeps mouse moves during a press from
                // repainting constantly.
                if (oldMouseDownPosition != myMouseDownPosition)
                {
                    this.Invalidate();
                }
            }
        }

        public override Font Font
        {
            set
            {
                // Only the setter is overridden; dropping the cached bold font makes
                // DefaultButtonFont rebuild it from the new font on next use.
                base.Font = value;

                if( myDefaultButtonFont != null )
                {
                    myDefaultButtonFont.Dispose();
                    myDefaultButtonFont = null;
                }
            }
        }

        private Font myDefaultButtonFont;

        public Font DefaultButtonFont 
        {
            get
            {
                if( null == myDefaultButtonFont )
                {
                    // Created on first use and kept until Font is set again.
                    myDefaultButtonFont = new Font( Font, FontStyle.Bold );
                }
                return myDefaultButtonFont;
            }
        }

        protected override bool IsInputKey( Keys key)
        {
            // Down is normally a navigation key; claiming it here delivers it to OnKeyDown when
            // the down-arrow part exists.
            if(key == Keys.Down && myDropDownStyle == DropDownStyle.Separate)
            {
                return true;
            }
            return base.IsInputKey( key );
        }

        protected override bool IsInputChar( char c )
        {
            // Space and newline are claimed as input so OnKeyPress receives them and turns them
            // into clicks.
            return c == ' ' || c == '\n' || base.IsInputChar( c );
        }
        
        protected override void OnKeyDown( KeyEventArgs key )
        {
            if( key.KeyCode == Keys.Down && myDropDownStyle == DropDownStyle.Separate )
            {
                PerformDownArrowClick();
            }
            base.OnKeyDown (key);
        }

        protected override void OnKeyPress( KeyPressEventArgs key )
        {
            if( key.KeyChar == ' ' || key.KeyChar == '\n' )
            {
                PerformClick();
            }
            base.OnKeyPress (key);
        }

        #region fields

        /// <summary>
        /// Width in pixels of the right-hand down-arrow part, used by both hit tests.
        /// </summary>
        private const int DOWN_ARROW_SECTION_WIDTH = 13;

        private Image myImage;

        private bool myIsMouseOver;

        private DropDownStyle myDropDownStyle;

        private DialogResult myDialogResult = DialogResult.None;
        
        private bool myIsDefaultButton;

        private bool myIsMouseDown;

        /// <summary>
        /// Which part, Button or DownArrow, the press is over; changed only by
        /// SetMouseDownPosition.
        /// </summary>
        private MouseDownPosition myMouseDownPosition;

        /// <summary>
        /// Does all drawing in OnPaint from the state fields above.
        /// </summary>
        private SuperFlatButtonLookAndFeel myLookAndFeel = new SuperFlatButtonContemporaryLookAndFeel();
        
        #endregion        
    }
}
