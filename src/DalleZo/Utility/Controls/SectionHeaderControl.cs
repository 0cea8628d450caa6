/*
 * Draws a section heading: the text at the top-left with a one-pixel horizontal gradient rule
 * three pixels under it. With AutoSize on, setting AutoSize, changing the text or changing the
 * font resizes the control to the measured text. The width is at least 300, and the height is the
 * text height plus 4, which leaves room for the rule.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalleZo.Utility.Controls 
{
   #region Class SectionHeaderControl
   public class SectionHeaderControl:Control
      {
      private bool myAutoSize;
      public SectionHeaderControl()
	        {
	        }
      protected override void OnTextChanged(EventArgs args)
	        {
		     base.OnTextChanged(args);
   		     // Resizes only in AutoSize mode. Otherwise the size set by the layout stays as it is.
   		     if(AutoSize)
                 {
                  AdjustSize();
			     }
	        }
      protected override void OnFontChanged(EventArgs args)
	        {
		     base.OnFontChanged (args);
             if(AutoSize)
                {
                 AdjustSize();
                }			 
	        }
      protected override void OnPaint(PaintEventArgs args)
	        {
		     base.OnPaint(args);
             Graphics g=args.Graphics;
             g.DrawString(Text,Font,SystemBrushes.ControlText,0,0);
             int height=(int)g.MeasureString(Text,Font).Height;
		     // The rule spans the control's width but stops at 300 pixels, and the gradient brush
		     // is sized to match.
		     int w=Math.Min(Width,300);
             LinearGradientBrush brush=new LinearGradientBrush(new Rectangle(0,0,w,1),SystemColors.ActiveCaption,SystemColors.Control,LinearGradientMode.Horizontal);
		     try
		         {
                  // The rule sits 3 pixels below the measured text height.
                  g.FillRectangle(brush,0,height+3,w,1);
                 
				 }finally
			          {
				       if (brush != null) brush.Dispose();		
			          }
   	        }
      #region Public members
      public bool AutoSize
    	    {
            get
        	     {
                  return myAutoSize;
        	     }
		    set
     	         {
				  // Only a change has an effect. Turning AutoSize off keeps the current size
				  // rather than restoring an earlier one.
				  if(myAutoSize!=value)
				      {
                       myAutoSize=value;
				       if(value)
					     {
                          AdjustSize();
						 }
				      }
                 }
	        }
	  #endregion
      private void AdjustSize()
    	  {
		   using(System.Drawing.Graphics g =this.CreateGraphics())
    		   {
	            System.Drawing.Size size=g.MeasureString(this.Text,this.Font).ToSize();
		        // Short text still gets a 300-pixel width, so the rule drawn in OnPaint has its
		        // full length.
		        if(size.Width<300)
                    {
                     size.Width=300;
					}
                size.Height=size.Height+4;
                this.Size=size;
		    	}
		   }
   }
   #endregion
}
