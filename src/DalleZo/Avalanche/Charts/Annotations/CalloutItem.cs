/*
 * Draws a callout as a filled 16-by-16 circle tied to the single control point of its owning
 * CalloutObject, and answers hit tests against a slightly larger circle around the same point.
 * Draw and IsHitAt both skip the callout when its point's date is outside the visible date span.
 * They then place the circle above, below or centred on the point according to the callout type.
 * The layer set by OnConnected supplies the glyph's background color and is told when Color
 * changes; OnDisconnected clears it. The selected state is remembered from the paint mode of the
 * last Draw call.
 */
using System ;
using System.Drawing ;
using System.Drawing.Drawing2D ;

using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.Charts.Annotations
{
  /// <summary>
  /// Graphical representation of a CalloutObject.
  /// </summary>
	[Serializable]
	public class CalloutItem : VisualObject, Colored, WithControlPoints
	{
    #region Constructors
    /// <summary>
    /// Color and type are kept as given; the item has no layer until OnConnected runs.
    /// </summary>
    public CalloutItem(CalloutObject owner, Color color, CalloutType type)
    {
      myOwner = owner;
      myColor = color;
      myType = type;
    }

    /// <summary>
    /// Takes color and type from other but binds to the new owner; the layer and selected state are
    /// not carried over.
    /// </summary>
    public CalloutItem(CalloutObject owner, CalloutItem other)
    {
      myOwner = owner;
      myColor = other.Color;
      myType = other.TypeOfCallout;
    }

    #endregion

    #region Colored implementation
    /// <summary>
    /// Returns the color of the element.
    /// </summary>
    public Color Color 
    { 
      get {return myColor;} 
      set 
      {
        // Assigning the current color does nothing, so no data-changed notification and no
        // ColoredChanged event fire.
        if(myColor != value)
        {
          myColor = value;
          // With no layer (before OnConnected or after OnDisconnected), the change is reported
          // only through the event.
          if(myLayer != null)
          {
            myLayer.LayerGroup.OnDataChanged();
          }

          if(ColoredChanged != null)
          {
            ColoredChanged.Invoke(this, value);
          }
        }
      }
    }

    public bool IsColored { get { return true; } }

    public event ColoredChanged ColoredChanged;
    #endregion

    /// <summary>
    ///  Defines if the visual object is within the displayed range or not
    /// </summary>
    private bool IsWithinDisplayedRange(LayerRenderingContext context)
    {
      //first get the displayed range
      DateTime firstVisibleDate = context.XTODateTime(-16-DrawingTweaks.HighlightSize);
      // The visible span is widened on each side by 16 pixels plus the highlight size. A callout
      // whose point is just off-screen is still kept while its circle or highlight can reach into
      // view.
      DateTime lastVisibleDate = context.XTODateTime(context.ClientSize.Width+16+DrawingTweaks.HighlightSize);

      //then get the location of the annotation
      DateTime location = myOwner.GetPoint(0).GetDateTime();
      // Both ends are inclusive, and only the date of point 0 is tested; its value (vertical
      // position) is not.
      return (firstVisibleDate <= location && location <= lastVisibleDate);
    }

    /// <summary>
    /// Hit test in client pixels: true when (x, y) is inside the circle, or on its outline, after
    /// the circle is grown by the highlight size. Example: if HighlightSize were 6 (delta 3), a
    /// Plain callout at (100, 50) gives the rectangle (89, 39) with size 22 by 22.
    /// </summary>
    public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
    {
      //first test that the annotation is in the range shown to the user
      if(false == IsWithinDisplayedRange(context))
        return false;


      bool visible = false;

      using (GraphicsPath gp = new GraphicsPath())
      {
        ControlPoints points = this.myOwner;
        ControlPoint pt = points.GetPoint(0);

        //x and y cooordinate on the client size
        int tempX = context.DateTimeToX(pt.GetDateTime());
        int tempY = (int) context.ValueToY(pt.GetValue());

        int bitmapWidth = 16;
        int bitmapHeight = 16;
        int delta = DrawingTweaks.HighlightSize/2;
        int width = DrawingTweaks.HighlightSize;

        Rectangle ellipseRect = Rectangle.Empty;
        switch(this.myType)
        {
          case CalloutType.Down:
            ellipseRect = new Rectangle(tempX-bitmapWidth/2-delta,tempY-bitmapHeight-delta,bitmapWidth+width,bitmapHeight+width);
            break;

          case CalloutType.Up:
            ellipseRect = new Rectangle(tempX-bitmapWidth/2-delta,tempY-delta,bitmapWidth+width,bitmapHeight+width);
            break;

          case CalloutType.Plain:
            ellipseRect = new Rectangle(tempX-bitmapWidth/2-delta,tempY-bitmapHeight/2-delta,bitmapWidth+width,bitmapHeight+width);
            break;
        }
          
        gp.AddEllipse(ellipseRect);
        // The outline test only uses the pen's width to widen the edge by a pixel; its color plays
        // no part.
        visible = gp.IsVisible(x, y, g) || gp.IsOutlineVisible(x, y, Pens.Blue, g);
      }

      return visible;
    }

    public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
    {
      top = 0;
      bottom = 0;
    }

    public void OnDisconnected()
    {
      myLayer = null;
    }

    public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
    {
      return new DoubleRange(Double.NaN, Double.NaN);
    }

    public void OnConnected(Layer layer)
    {
      myLayer = layer;
    }
    
    /// <summary>
    /// Paints the callout only when its point's date is in view, taking the current paint mode and
    /// the forced black-and-white setting into account.
    /// </summary>
    public void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
    {
      //first test that the annotation is in the range shown to the user
      if(false == IsWithinDisplayedRange(context))
        return ;

      //get the point to paint
      ControlPoints points = this.myOwner;
      ControlPoint pt = points.GetPoint(0);

      int usefulFullWidth = DrawingTweaks.GetUsefulBarWidth(context.GetBarWidth(pt.GetDateTime()));
      int space = usefulFullWidth/2;
      // The circle is shifted right by half the useful bar width so it sits over the bar. For
      // example, a useful width of 9 gives space 4 by integer division.
      int tempX = context.DateTimeToX(pt.GetDateTime())+space;
      int tempY = (int) context.ValueToY(pt.GetValue());

      int bitmapWidth = 16;
      int bitmapHeight = 16;
      int delta = DrawingTweaks.HighlightSize/2;
      
      Rectangle ellipseRect = Rectangle.Empty;
      switch(this.myType)
      {
        case CalloutType.Down:
          ellipseRect = new Rectangle(tempX-bitmapWidth/2,tempY-bitmapHeight,bitmapWidth,bitmapHeight);
          break;

        case CalloutType.Up:
          ellipseRect = new Rectangle(tempX-bitmapWidth/2,tempY,bitmapWidth,bitmapHeight);
          break;

        case CalloutType.Plain:
          ellipseRect = new Rectangle(tempX-bitmapWidth/2,tempY-bitmapHeight/2,bitmapWidth,bitmapHeight);
          break;
      }


      // Paint modes other than Normal and Selected keep the selection state from the previous
      // draw.
      switch(mode)
      {
        case VisualObjectPaintMode.Normal:
          mySelected = false;
          break;
        case VisualObjectPaintMode.Selected:
          mySelected = true;
          break;
      }

      // In forced black-and-white rendering the circle and highlight are black and the glyph is
      // white.
      bool bw = context.RenderingContext.IsForcedBW;
      using(SolidBrush sb = new SolidBrush(bw?Color.Black:myColor))
      {
        // The caller's smoothing mode is saved here and restored after drawing, so anti-aliasing
        // does not carry over into later painting.
        SmoothingMode sm = g.SmoothingMode;

        g.SmoothingMode = SmoothingMode.AntiAlias;

        // The highlight pen is 2*delta wide and is drawn before the fill. The fill covers its
        // inner half, so only a ring shows outside the circle.
        if(mySelected)
        {
          using(Pen selPen = new Pen(bw?Color.Black:Color.FromArgb(150, context.SelectedObjectHighlightColor), delta*2))
            g.DrawEllipse(selPen, ellipseRect);
        }

        g.FillEllipse(sb, ellipseRect);
        // Plain callouts are just the filled circle; Up and Down get a Wingdings glyph drawn from
        // the circle's top-left corner.
        if(false == myType.Equals(CalloutType.Plain))
        {


          // The glyph color is read from the connected layer, so this branch relies on OnConnected
          // having run.
          using(SolidBrush sb2 = new SolidBrush(bw?Color.White:myLayer.ChartColors.Background))
          {
            Font font = new Font("Wingdings", 11);
            string arrow = myType.Equals(CalloutType.Up)?"é":"ê";
            // Down glyphs are drawn 2 pixels lower than Up glyphs.
            int delta2 = myType.Equals(CalloutType.Up)?0:2;
            g.DrawString(arrow,font,sb2,ellipseRect.Left,ellipseRect.Top+delta2);
            font.Dispose();
          }
        }
        g.SmoothingMode = sm;
      }
    }

    /// <summary>
    /// Owner and ControlPoints both return the same CalloutObject, which holds the single anchor
    /// point.
    /// </summary>
    public LayerObject Owner { get { return myOwner; } }

    public ControlPoints ControlPoints { get { return myOwner; } }

    #region IDisposable implementation
    public void Dispose()
    {
    }
    #endregion

    /// <summary>
    /// Returns the type of the callout.
    /// </summary>
    public CalloutType TypeOfCallout 
    { 
      get { return myType; }
    }

    private Color myColor;
    private Layer myLayer;
    private CalloutObject myOwner;
    private CalloutType myType;
    /// <summary>
    /// Set only by Draw from the paint mode; it decides whether the highlight ring is drawn.
    /// </summary>
    bool mySelected;
  }
}
