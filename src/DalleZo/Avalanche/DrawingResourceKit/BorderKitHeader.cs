/*
 * Draws the border of a header cell in one of three styles and reports the fixed insets that
 * border takes. Draw picks the style on every call. Forced black-and-white output takes priority;
 * otherwise the selection flag chosen at construction picks the selected or the normal look. Every
 * style draws one-pixel vertical lines at the left and right edges and a three-pixel band along
 * the bottom. GetInnerRect keeps text clear of these by insetting 1 pixel at the top, left and
 * right and 3 at the bottom. The selection flag is the only state: Clone copies it, and Load and
 * Save carry it as a named boolean.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.UniversalGDI;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.DrawingResourceKit
{
    public class BorderKitHeader : IBorderKit
    {
        //------------------------------------------------------------------------------
        #region --------------- Create and Initialization
        
        private bool myIsSelected;

        public BorderKitHeader()
        {
            // A header built without an argument draws in the unselected style.
            myIsSelected = false;
        }

        public BorderKitHeader(bool isSelected)
        {
            myIsSelected = isSelected;
        }

        public IBorderKit Clone()
        {
            // The flag is the only state, so a new instance with the same flag is a complete copy.
            return new BorderKitHeader(myIsSelected);
        }

        //------------------------------------------------------------------------------

        #endregion
        
        //------------------------------------------------------------------------------
        public void Draw(UniGraphics g, Rectangle drawRect)
        {
            // Black-and-white output ignores myIsSelected.
            if (g.IsForcedBW)
            {
                DrawBW(g, drawRect);
            }
            else
            {
                if (myIsSelected)
                {
                    DrawSelected(g, drawRect);
                }
                else
                {
                    DrawNormal(g, drawRect);
                }
            }
        }

        //------------------------------------------------------------------------------
        
        private static void DrawBW(UniGraphics g, Rectangle r)
        {
            // The using block disposes the pen even if one of the drawing calls throws.
            using (UniPen blackPen = new UniPen(Color.Black, 1))
            {
                /////////////////////////////////////////////////////////////////
                // Vertical left/right separate lines
                LineDrawHelper.drawVLineRight(g, blackPen, r.Left, r.Top, r.Bottom);
                LineDrawHelper.drawVLineLeft(g, blackPen, r.Right, r.Top, r.Bottom);
                // The top line stops at Right - 1, while the vertical lines span the full Top to
                // Bottom range.
                LineDrawHelper.drawHLineBelow(g, blackPen, r.Top, r.Left, r.Right - 1);

                /////////////////////////////////////////////////////////////////
                //bottom solid rect
                Rectangle rbottom = new Rectangle(r.Left, r.Bottom - 3, r.Width + 1, 3);
                // The band is 3 pixels high and one pixel wider than r: for r (0,0,80,20), it
                // fills (0,17,81,3).
                using (UniBrush brBottom = new UniBrush(Color.Black))
                {
                    g.FillRectangle(brBottom, rbottom);
                }
            }
        }

        private static void DrawNormal(UniGraphics g, Rectangle r)
        {
            UniPen penGreyControl = new UniPen(SystemColors.Control, 1);
            UniPen penWhiteShow = new UniPen(SystemColors.ControlLightLight, 1);
            UniPen penGreyShadow = new UniPen(SystemColors.ControlDark, 1);

            /////////////////////////////////////////////////////////////////
            // Vertical left/right separate lines
            LineDrawHelper.drawVLineRight(g, penGreyControl, r.Left, r.Top, r.Top + 3 - 1);
            // Each side line is split in two. Rows Top to Top + 2 use the plain control colour,
            // and rows Top + 3 to Bottom - 4 use the highlight or shadow colour, leaving the
            // bottom three rows for the gradient band. For r (0,0,80,20), that means rows 0 to 2,
            // then 3 to 16, with 17 to 19 left for the band.
            LineDrawHelper.drawVLineRight(g, penWhiteShow, r.Left, r.Top + 3, r.Bottom - 3 - 1);

            LineDrawHelper.drawVLineLeft(g, penGreyControl, r.Right, r.Top, r.Top + 3 - 1);
            LineDrawHelper.drawVLineLeft(g, penGreyShadow, r.Right, r.Top + 3, r.Bottom - 3 - 1);

            //dispose pens
            penGreyControl.Dispose();
            penWhiteShow.Dispose();
            penGreyShadow.Dispose();

            /////////////////////////////////////////////////////////////////
            //draw bottom gradient
            Rectangle rbottom = new Rectangle(r.Left, r.Bottom - 3, r.Width, 3);

            // The band fades from the control colour to the dark control colour. It fills exactly
            // the three rows the side lines leave free.
            UniColor startColor = new UniColor(SystemColors.Control);
            UniColor endColor = new UniColor(SystemColors.ControlDark);
            LineDrawHelper.drawHGradientRect(g, startColor, endColor, false, rbottom);
        }

        private static void DrawSelected(UniGraphics g, Rectangle r)
        {
            UniPen penWhiteShow = new UniPen(SystemColors.ControlLightLight, 1);

            // Vertical left/right separate lines
            LineDrawHelper.drawVLineRight(g, penWhiteShow, r.Left, r.Top, r.Bottom - 3 - 1);
            // Selected headers draw the white lines the full height down to Bottom - 4, with no
            // grey segment at the top.
            LineDrawHelper.drawVLineLeft(g, penWhiteShow, r.Right, r.Top, r.Bottom - 3 - 1);

            penWhiteShow.Dispose();

            /////////////////////////////////////////////////////////////////
            //draw bottom gradient
            Rectangle rbottom = new Rectangle(r.Left, r.Bottom - 3, r.Width, 3);

            // The band starts at the colour medianColor computes from white and HotTrack with
            // factor 0.5 and ends at HotTrack. Unlike the normal style, it is drawn with the
            // vertical gradient helper.
            UniColor startColor = LineDrawHelper.medianColor(Color.White, SystemColors.HotTrack, 0.5f);
            UniColor endColor = new UniColor(SystemColors.HotTrack);
            LineDrawHelper.drawVGradientRect(g, startColor, endColor, true, rbottom);  
        }
        //------------------------------------------------------------------------------
        public Rectangle GetInnerRect(Rectangle outerRect)
        {
            // The insets match the drawing: 1 pixel for each side line and for the top, and 3 for
            // the bottom band. So an outer (0,0,80,20) gives an inner (1,1,78,16), whose bottom
            // row 16 sits just above the band at row 17.
            int left = outerRect.Left + 1;
            int top = outerRect.Top + 1;
            int width = outerRect.Width - 2;
            int height = outerRect.Height - 4;
            return new Rectangle(left, top, width, height);
        }

        public Rectangle GetOuterRect(Rectangle innerRect)
        {
            // This is the exact inverse of GetInnerRect: (1,1,78,16) returns (0,0,80,20).
            int left = innerRect.Left - 1;
            int top = innerRect.Top - 1;
            int width = innerRect.Width + 2;
            int height = innerRect.Height + 4;
            return new Rectangle(left, top, width, height);
        }

        //------------------------------------------------------------------------------
        #region ---------------  IDisposable Members

        public void Dispose()
        {
            //nothing here
        }

        #endregion

        #region ---------------  ILoadSave Members

        public void Load(IFormatter formatter, Stream stream)
        {
            // The as cast yields null when the stream holds anything other than a NamedValues, and
            // the next line then dereferences that null.
            NamedValues nv = formatter.Deserialize(stream) as NamedValues;
            myIsSelected = nv.GetBoolean("IsSelected");
        }

        public void Save(IFormatter formatter, Stream stream)
        {
            // The key IsSelected must match the one Load reads back.
            NamedValues nv = new NamedValues("BorderKitHeader");
            nv.Add("IsSelected", myIsSelected);
            formatter.Serialize(stream, nv);
        }

        #endregion
        //------------------------------------------------------------------------------
    }
}
