/*
 * Renders a text annotation inside a rectangle supplied by a data source and lets the user edit it
 * in place through a WinForms TextBox placed on the layer group's host control. ShowInPlaceEdit
 * creates and positions the editor, typing drives AdjustSize, which measures the text and resizes
 * both the editor and the owner, and Escape or a click elsewhere tears the editor down through
 * DisposeEditor. On teardown, a first-time item is removed and re-added through the undo buffer if
 * it has text, while an existing item left blank is deleted through an undo action. A nested
 * LazyFont keeps a per-item font size and falls back to the layer group's font.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using DalleZo.Utility;
    using DalleZo.Utility.Undo;
    using DalleZo.Windows.Forms.Utility;

    [Serializable]
    public class TextItem : VisualObject, IDisposable, DomObject, Colored, FontSizeable
    {
        private ColoredChanged myColoredChanged;
        /// <summary>
        /// Re-entrancy guard: while DisposeEditor runs, a nested call to it returns at once.
        /// </summary>
        private bool myIsDisposingEditor = false;

        private string myText = "";
        /// <summary>
        /// When true, DisposeEditor treats the item as newly created and re-adds its owner through
        /// an undoable action instead of deleting it.
        /// </summary>
        private bool myFirstime = false;

        /// <summary>
        /// Lower bound on the width AdjustSize assigns when the measured width changes.
        /// </summary>
        private int minWidth;
        private bool loosedFocus;

        private TextObject myOwner;

        private Color myColor;
        private TextBox myEditor;

        private bool mySelected;
        private bool myForceSelected;

        /// <summary>
        /// Set by OnConnected and cleared by OnDisconnected; InitEditor, AdjustSize and the text
        /// drawing in Draw use it without a null check, so they need the item to be connected.
        /// </summary>
        private Layer myLayer;

        private RectVisualObjectDataSource myDataSource;
        private LazyFont myFont;

        #region Constructors

        public TextItem(TextObject owner, Color color, float fontSize, RectVisualObjectDataSource dataSource)
        {
            this.myColor = color;
            this.myOwner = owner;
            this.myDataSource = dataSource;
            // A font size of -1 makes the item use the layer group's font instead of its own.
            this.myFont = new LazyFont(fontSize);
        }

        public TextItem(TextItem other)
        {
        }

        #endregion

        /// <summary>
        /// Closes the in-place editor, which can also run the undo actions in DisposeEditor, then
        /// releases the cached font.
        /// </summary>
        public void Dispose()
        {
            if (myEditor != null)
            {
                DisposeEditor();
            }

            if (myFont != null)
            {
                myFont.Dispose();
            }
        }

        #region Additional event sig

        public Color Color
        {
            get
            {
                return myColor;
            }
            set
            {
                // Only an actual change notifies the layer group and ColoredChanged subscribers,
                // so setting the same color triggers no redraw.
                if (myColor != value)
                {
                    myColor = value;
                    if (myLayer != null)
                    {
                        myLayer.LayerGroup.OnDataChanged();
                    }

                    if (myColoredChanged != null)
                    {
                        myColoredChanged(this, value);
                    }
                }
            }
        }

        public bool IsColored
        {
            get
            {
                return true;
            }
        }

        public event ColoredChanged ColoredChanged
        {
            add
            {
                myColoredChanged += value;
            }
            remove
            {
                myColoredChanged -= value;
            }
        }

        #endregion

        #region VisualObject Members

        /// <summary>
        /// Hits inside the data-source rectangle grown by 5 pixels on every side, or on its
        /// outline; e.g. a 100x20 rectangle at (10,10) tests as 110x30 at (5,5). The sentinel
        /// rectangle never hits.
        /// </summary>
        public bool IsHitAt(int x, int y, System.Drawing.Graphics g, LayerRenderingContext context)
        {
            RectangleF rectf = myDataSource.GetData(this, context);
            if (rectf == InvalidRectangleF.Instance)
            {
                return false;
            }

            using (GraphicsPath gp = new GraphicsPath())
            {
                rectf.Inflate(5, 5);
                gp.AddRectangle(rectf);
                return gp.IsVisible(x, y, g) || gp.IsOutlineVisible(x, y, Pens.Black, g);
            }
        }

        public void GetMargins(System.Drawing.Graphics g, RenderingContext context, out float top, out float bottom)
        {
            // The item adds no vertical margins to the layout.
            top = 0f;
            bottom = 0f;
        }

        public void OnDisconnected()
        {
            // The editor is closed while myLayer is still set; clearing myLayer first would make
            // DisposeEditor skip its whole teardown.
            if (myEditor != null)
            {
                DisposeEditor();
            }
            myLayer = null;
        }

        public DoubleRange GetVisibleDataRange(System.Drawing.Graphics g, RenderingContext context, DateTime from, DateTime to)
        {
            // A NaN range means the item adds nothing to the chart's visible data range.
            return new DoubleRange(double.NaN, double.NaN);
        }

        public void OnConnected(Layer layer)
        {
            myLayer = layer;
        }

        public void Draw(System.Drawing.Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
        {
            RectangleF rectf = myDataSource.GetData(this, context);
            if (rectf == InvalidRectangleF.Instance)
            {
                return;
            }

            // sync editor position with layout changes (e.g. scroll bar moving)
            TextBox editor = myEditor;
            if (editor != null)
            {
                // The editor sits 5 pixels inside the rectangle, the same inset InitEditor uses.
                editor.Left = (int)rectf.Left + 5;
                editor.Top = (int)rectf.Top + 5;
            }

            // selected
            switch (mode)
            {
            // Only these two modes update the selection flag; any other mode keeps the previous
            // value.
            case VisualObjectPaintMode.DynamicDefault:
                mySelected = false;
                break;
            case VisualObjectPaintMode.SelectedOrLocked:
                mySelected = true;
                break;
            }

            // draw text
            if (myEditor == null && myText.Length > 0)
            {
                // Reached only when no editor is open, because the TextBox shows the text while
                // editing; the text starts 4 pixels right and 5 down from the rectangle's corner.
                Font font = myFont.Font(myLayer.LayerGroup.Font);
                StringFormat format = new StringFormat(StringFormatFlags.NoFontFallback);
                float x = rectf.Left + 4f;
                float y = rectf.Top + 5f;

                // Forced black-and-white rendering overrides the item color.
                bool isForcedBW = context.RenderingContext.IsForcedBW;
                using (SolidBrush solidBrush = new SolidBrush(isForcedBW ? Color.Black : myColor))
                {
                    g.DrawString(myText, font, solidBrush, x, y);
                }
            }
        }

        public LayerObject Owner
        {
            get
            {
                return myOwner;
            }
        }

        public string Text
        {
            get
            {
                return myText;
            }
            set
            {
                myText = value;
            }
        }

        public bool Selected
        {
            get
            {
                return mySelected;
            }
        }

        public bool ForceSelected
        {
            get
            {
                return myForceSelected;
            }
            set
            {
                myForceSelected = value;
            }
        }
        #endregion

        #region EditorHolder Members
        /// <summary>
        /// Public entry points to the in-place editor; hiding runs the same teardown as Escape,
        /// including the undo actions.
        /// </summary>
        public void ShowInPlaceEdit()
        {
            InitEditor();
        }

        public void HideInPlaceEdit()
        {
            DisposeEditor();
        }
        #endregion

        public float FontSize
        {
            get { return myFont.Size; }
            set
            {
                if (myFont.Size == value)
                    return;

                // A size equal to the layer group's font size is stored as -1, so the item follows
                // the group font; e.g. with a group font of 10, setting 10 stores -1 while setting
                // 12 stores 12.
                myFont.Size = myLayer != null && myLayer.LayerGroup != null && value == myLayer.LayerGroup.Font.Size ? -1 : value;
                
                // Without a connected layer only the stored size changes; the editor font and the
                // redraw are left alone.
                if (myLayer != null && myLayer.LayerGroup != null)
                {
                    if (myEditor != null)
                    {
                        myEditor.Font = myFont.Font(myLayer.LayerGroup.Font);
                    }
                    myLayer.LayerGroup.OnDataChanged();
                }
            }
        }
        
        /// <summary>
        /// Creates the editor on the first call and reuses it afterwards, sizes it 5 pixels inside
        /// the data-source rectangle on every side (a 100x40 rectangle gives a 90x30 editor), adds
        /// it to the host control, focuses it, and registers it with EditorTracker so a click
        /// elsewhere closes it.
        /// </summary>
        private void InitEditor()
        {
            if (this.myEditor == null)
            {
                myEditor = new TextBox();
                myEditor.Text = myText;
                myEditor.TextChanged += EditorTextChanged;
                myEditor.KeyUp += EditorKeyPressed;
            }

            // The host Graphics only serves to build a rendering context for the data source and
            // is disposed right after.
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                RectangleF rectf = myDataSource.GetData(this, context);

                TextBox editor = this.myEditor;
                editor.Font = myFont.Font(myLayer.LayerGroup.Font);
                editor.SetBounds((int)rectf.Left + 5, (int)rectf.Top + 5, (int)rectf.Width - 10, (int)rectf.Height - 10);
                editor.Multiline = true;
                editor.ScrollBars = ScrollBars.None;
                editor.BorderStyle = BorderStyle.None;
                editor.Visible = true;

                // The host must be a Control, since the editor becomes its child.
                Control host = (Control)this.myLayer.LayerGroup.Host;
                host.Controls.Add(editor);

                editor.Focus();
            }

            EditorTracker.Instance.AddUser(myEditor, OnUserClickedOutsideTheEditor);
        }

        /// <summary>
        /// Called through EditorTracker with the window that took focus; it closes the editor and,
        /// if the current selection belongs to this item's owner, moves the selection to the
        /// owner's BoundRect.
        /// </summary>
        private void OnUserClickedOutsideTheEditor(IntPtr hwndThatGotFocus)
        {
            DisposeEditor();
            
            if (this.myLayer != null
                && this.myLayer.LayerGroup.SelectionManager.SelectedObject is VisualObject
                && ((VisualObject)this.myLayer.LayerGroup.SelectionManager.SelectedObject).Owner == this.myOwner)
            {
                this.myLayer.LayerGroup.SelectionManager.SelectedObject = this.myOwner.BoundRect;
            }
        }

        /// <summary>
        /// Subscribed to KeyUp. Escape closes the editor, which runs DisposeEditor's undo logic,
        /// and selects the layer group; other keys pass through untouched.
        /// </summary>
        public void EditorKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DisposeEditor();
                if (myLayer != null)
                {
                    this.myLayer.LayerGroup.SelectionManager.SelectedObject = this.myLayer.LayerGroup;
                }
                e.Handled = true;
            }
        }

        private SizeF MeasureAdjustedString(Graphics g, string s, Font font)
        {
            // Appending X makes an empty string or a final empty line count toward the measured
            // size.
            if (s.EndsWith("\r\n") || s == "")
            {
                s = s + "X"; // adding extra space in multiline mode
            }
            return g.MeasureString(s, font);
        }

        /// <summary>
        /// Measures the text and, when the rounded size differs from the current one, resizes the
        /// editor's client area and the owner, returning whether anything changed. With an editor
        /// open it first copies the editor's text into myText and compares against the editor's
        /// client size; otherwise it compares against the owner's size. Empty text changes nothing.
        /// </summary>
        public bool AdjustSize()
        {
            TextBox editor = this.myEditor;
            bool result = false;

            int curWidth, curHeight;
            if (editor != null)
            {
                myText = editor.Text;
                curWidth = editor.ClientSize.Width;
                curHeight = editor.ClientSize.Height;
            }
            else
            {
                curWidth = myOwner.GetSize().Width;
                curHeight = myOwner.GetSize().Height;
            }

            if (myText.Length == 0)
            {
                return result;
            }

            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                SizeF sizef = MeasureAdjustedString(g, myText, myFont.Font(myLayer.LayerGroup.Font));

                // Adds 0.5 before rounding plus 5 pixels of width padding; e.g. a measured 83.2 x
                // 15.1 gives 89 x 16.
                int newWidth = (int)Math.Round(sizef.Width + 0.5f + 5f, 0);
                int newHeight = (int)Math.Round(sizef.Height + 0.5f, 0);

                if (newWidth != curWidth)
                {
                    // A width at or below minWidth is raised to minWidth; e.g. a measured width of
                    // 40 with minWidth 60 gives 60.
                    curWidth = newWidth <= minWidth ? minWidth : newWidth;
                    result = true;
                }

                if (newHeight != curHeight)
                {
                    result = true;
                    curHeight = newHeight;
                }

                if (result)
                {
                    if (editor != null)
                    {
                        editor.ClientSize = new Size(curWidth, curHeight);
                        editor.Refresh();
                    }
                    // Passes the height first and then the width, each grown by 14 pixels; e.g. 89
                    // x 16 gives a height of 30 and a width of 103.
                    this.myOwner.NewSize(curHeight + 4 + 10, curWidth + 14);
                }
            }

            return result;
        }

        public void EditorTextChanged(object sender, EventArgs e)
        {
            // The layer group is redrawn only when AdjustSize changed the size.
            if (AdjustSize())
            {
                myLayer.LayerGroup.OnDataChanged();
            }
        }

        public bool LoosedFocus
        {
            set
            {
                loosedFocus = value;
            }
        }

        /// <summary>
        /// Tears down the editor only while the item is connected to a layer: it unregisters the
        /// editor from EditorTracker, unhooks its handlers and disposes it. A first-time item is
        /// removed from the layer and, if its text is not blank, re-added through an undoable
        /// AddNewObjectToExistingLayerAction, so an empty new item disappears. For an existing
        /// item, blank text deletes the owner through DeleteLayerObjectAction. The guard is reset
        /// in finally even if disposal throws.
        /// </summary>
        private void DisposeEditor()
        {
            if (myIsDisposingEditor) return;
            myIsDisposingEditor = true;
            
            try
            {
                if (myLayer != null)
                {
                    if (myEditor != null)
                    {
                        EditorTracker.Instance.RemoveUser(myEditor);
                    }
                    TextBox editor = myEditor;
                    if (editor != null)
                    {
                        editor.TextChanged -= EditorTextChanged;
                        editor.KeyUp -= EditorKeyPressed;
                        Control host = myLayer.LayerGroup.Host as Control;
                        Form parent = host.FindForm();
                        editor.Dispose();
                        myEditor = null;

                        if (myFirstime)
                        {
                            Layer layer = myLayer;
                            // The owner is taken out directly, outside the undo buffer, so only
                            // the add below is recorded as an action.
                            layer.RemoveLayerObject(myOwner);
                            // Cleared so that later editor sessions take the existing-item path.
                            myFirstime = false;
                            if (myOwner.Editor.Text.Trim() != "")
                            {
                                UndoBuffer.Get.Execute(new AddNewObjectToExistingLayerAction(layer, myOwner, "Text", layer.ChartContext.Kit, layer.ChartContext.TimeSeriesProperties));
                                myOwner.SetLayer(layer);
                            }
                        }
                        else
                        {
                            if (myOwner.Editor.Text.Trim() == "")
                            {
                                UndoBuffer.Get.Execute(new DeleteLayerObjectAction(myOwner));
                            }
                        }
                    }
                }
            }
            finally
            {
                myIsDisposingEditor = false;
            }
        }

        public RectVisualObjectDataSource GetDS
        {
            get { return myDataSource; }
        }
        public int MinWidth
        {
            set { minWidth = value; }
            get { return minWidth; }
        }
        /// <summary>
        /// Writable access to the first-time flag that DisposeEditor reads; FirstTime exposes the
        /// same flag read-only.
        /// </summary>
        public bool UndoRedo
        {
            set { myFirstime = value; }
            get { return myFirstime; }
        }
        public bool FirstTime
        {
            get{return myFirstime;}
        }
        /// <summary>
        /// Keeps an item-specific font size and builds the Font on first request; a size of -1
        /// means no font of its own, so Font returns the template passed in. Changing Size disposes
        /// the cached Font, and the next request builds a new one from that call's template. The
        /// template font itself is never disposed here.
        /// </summary>
        private class LazyFont : IDisposable
        {
            private float mySize;
            private Font myFont;

            public LazyFont(float size)
            {
                mySize = size;
            }

            public Font Font(Font templateFont)
            {
                if (mySize != -1 && myFont == null)
                {
                    // Only the template's family name is taken; the style and unit come from the
                    // Font constructor's defaults.
                    myFont = new Font(templateFont.Name, mySize);
                }

                if (myFont != null)
                {
                    return myFont;
                }

                return templateFont;
            }

            public float Size
            {
                get { return mySize; }
                set
                {
                    if (value == mySize)
                    {
                        return;
                    }
                    if (myFont != null)
                    {
                        myFont.Dispose();
                        myFont = null;
                    }
                    mySize = value;
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (myFont != null)
                {
                    myFont.Dispose();
                    myFont = null;
                }
            }

            #endregion
        }
    }
}
