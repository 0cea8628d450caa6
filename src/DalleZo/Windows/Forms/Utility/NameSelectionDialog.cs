/*
 * Shows a grid of buttons, one per name, and reports which one the user picked. The caller sets
 * Names and any layout or tooltip options, calls CreateButtonGrid, then shows the form.
 * CreateButtonGrid sizes every button to its text and picks a column count and cell width within
 * MaxFormSize.Width. It then lays the cells out row by row and focuses InitialName. A click stores
 * the button's index and closes with OK, Escape clears the selection and closes with Cancel, and
 * arrow keys move focus between cells.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
    /// <summary>
    /// Класс, показывающий кнопки с именами и дающий возможность выбрать одно из них.
    /// Может отображаться в виде сетки несколькими колонками.
    /// Может автоматически подстраиваться по размеру под текст и под размер экрана.
    /// </summary>
    public class NameSelectionDialog : Form
    {
        private class NameButton : Button
        {
            private const int BTN_BORDER_WIDTH = 4;
            public NameButton()
            {
            }

            /// <summary>
            /// Arrow keys count as input keys so they arrive as KeyDown instead of being used for
            /// focus movement.
            /// </summary>
            protected override bool IsInputKey(Keys keyData)
            {
                //Enable arrow keys to all cells
                switch (keyData) {
                    case Keys.Left:  return true;
                    case Keys.Up:    return true;
                    case Keys.Right: return true;
                    case Keys.Down:  return true;
                }
                return base.IsInputKey(keyData);
            }

            public void SetOptimalSize(Graphics g)
            {
                // The client area is the measured text plus 4 px on each side; text measuring 50 ×
                // 13 gives 58 × 21.
                Size fontSize = Size.Ceiling(g.MeasureString(Text, Font));
                Size buttonSize = new Size(fontSize.Width + BTN_BORDER_WIDTH*2,
                                           fontSize.Height + BTN_BORDER_WIDTH*2);
                ClientSize = buttonSize;
            }

            public void SetOptimalSize()
            {
                Graphics g = CreateGraphics();
                SetOptimalSize(g);
                g.Dispose();
            }
        }

        //Entire dialog
        private string[] myNames;      // Available names to be displayed on this dialog

        //Publibly available
        private int mySelectedIndex = -1;

        //Initial name
        private string myInitialName; // Name which be focused when show dialog


        /// <summary>
        /// Выбранное имя
        /// </summary>
        public string SelectedName
        {
            // Returns the full name even when the button shows it truncated, and null when nothing
            // was chosen or the dialog was cancelled.
            get {
                if (mySelectedIndex < 0) return null;
                return myNames[mySelectedIndex];
            }
        }
        
        /// <summary>
        /// Индекс выбранного имени в массиве
        /// </summary>
        public int SelectedIndex
        {
            get { return mySelectedIndex; }
        }

        //Grid behaviour
        private int myMinCellsPerRow = 5;
        private int myMaxCellsPerRow = 10;

        public int MinCellsPerRow
        {
            get { return myMinCellsPerRow; }
            set { myMinCellsPerRow = value; }
        }

        public int MaxCellsPerRow
        {
            get { return myMaxCellsPerRow; }
            set { myMaxCellsPerRow = value; }
        }


        /// <summary>
        /// Column count chosen by CreateButtonGrid; Up and Down move by this many cells. It stays
        /// -1 until CreateButtonGrid runs.
        /// </summary>
        private int myCellsPerRow = -1; // Allocated columns
        /// <summary>
        /// Only Width is read.
        /// </summary>
        private Size myMaxFormSize = Size.Empty;
        /// <summary>
        /// Zero or less shows names in full.
        /// </summary>
        private int myMaxDisplayNameLength = -1;

        //При отображении всплывающей подсказки

        private string myToolTipPrefix;
        private ToolTip myToolTip;

        /// <summary>
        /// Конструктор
        /// </summary>
        public NameSelectionDialog()
        {
            Text = "";
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.Fixed3D;
            BackColor = Color.White;
            ShowInTaskbar = false;
            // KeyPreview lets OnKeyDown handle Escape and the arrows before the focused button
            // does.
            KeyPreview = true;

            myToolTip = new ToolTip();
        }

        public string[] Names
        {
            get { return myNames; }
            set { myNames = value; }
        }

        public string InitialName {
            set { myInitialName = value; } 
        }

        public Size MaxFormSize
        {
            get { return myMaxFormSize; }
            set { myMaxFormSize = value; }
        }

        public string ToolTipPrefix
        {
            get { return myToolTipPrefix; }
            set { myToolTipPrefix = value; }
        }

        public int MaxDisplayNameLength
        {
            get {
                return myMaxDisplayNameLength;
            }
            set {
                myMaxDisplayNameLength = value;
            }
        }

        public void CreateButtonGrid()
        {
            // Names must be set before this call. Buttons go into Controls in Names order and
            // nothing else is added, because later code casts every control to NameButton and maps
            // a Controls index to a Names index.
            CreateButtons();

            // Every cell gets the largest button width and the largest button height, so the grid
            // is uniform.
            Size maxCellSize = CalcOptimalCellSize();
            
            int htmlWidth, cellsPerRow;
            CalcWidthInfo(myMaxFormSize.Width, myMinCellsPerRow, myMaxCellsPerRow, maxCellSize.Width, 
                out htmlWidth, out cellsPerRow);
            // Kept for arrow navigation, which moves a whole row at a time.
            myCellsPerRow = cellsPerRow;

            // The cell width can be smaller than the optimal one when the form width limit is
            // tight.
            Size cellSize = new Size(htmlWidth, maxCellSize.Height); 
            AlignButtons(cellSize, cellsPerRow);

            FocusName(myInitialName);
        }

        private void CreateButtons()
        {
            //Создание кнопок
            for (int i = 0; i < myNames.Length; i++) {
                string name = myNames[i];

                string dispName;
                // Example: with MaxDisplayNameLength 8, Introduction is shown as Introduc; the
                // tooltip and SelectedName still use the full name.
                if (myMaxDisplayNameLength > 0 && name.Length > myMaxDisplayNameLength) {
                    dispName = name.Substring(0, myMaxDisplayNameLength);
                } else {
                    dispName = name;
                }

                NameButton nameButton = new NameButton();
                nameButton.Text = dispName;
                nameButton.BackColor = BackColor;
                nameButton.ForeColor = ForeColor;
                Controls.Add(nameButton);

                //Tool Tip
                string nameForToolTip = (myToolTipPrefix == null ? "" : myToolTipPrefix) + name;
                // A null prefix counts as empty, so the tooltip is then just the name.
                myToolTip.SetToolTip(nameButton, nameForToolTip);

                //Событие щелчка
                nameButton.Click += new EventHandler(OnButtonClicked);
            }
        }

        private Size CalcOptimalCellSize()
        {
            Size maxCellSize = Size.Empty;

            // Each button is first sized to its text; the largest width and the largest height are
            // taken separately.
            foreach (NameButton nameButton in Controls) {
                nameButton.SetOptimalSize();

                maxCellSize.Width = Math.Max(maxCellSize.Width, nameButton.Width);
                maxCellSize.Height = Math.Max(maxCellSize.Height, nameButton.Height);
            }

            return maxCellSize;
        }

        /// <summary>
        /// Example with optimal cell width 80, min 5 and max 10 columns: a limit of 300 is below
        /// 400, giving 5 columns of 60 px; 600 is below 800, giving as many 80 px columns as fit,
        /// 7; 1000 or no limit gives 10 columns of 80 px.
        /// </summary>
        private void CalcWidthInfo(int maxFormWidth, int minCellsPerRow, 
            int maxCellsPerRow, int optimalCellWidth, out int cellWidth, out int cellsPerRow)
        {
            //Определяется макисмальное число ячеек колонок 
            //cellsPerColumn

            int optimalWidth = optimalCellWidth * maxCellsPerRow;
            int minWidth = optimalCellWidth * minCellsPerRow;

            // With MaxFormSize left as Size.Empty, the width is 0 and is treated as no limit.
            if (maxFormWidth <= 0) maxFormWidth = int.MaxValue;
            if (minWidth > maxFormWidth) {
                 cellsPerRow = minCellsPerRow;
                 cellWidth = maxFormWidth/cellsPerRow;
                 return;
            }
            
            if (optimalWidth > maxFormWidth) {
                cellWidth = optimalCellWidth;
                cellsPerRow = maxFormWidth / cellWidth;
                return;
            }

            //все устраивает
            cellsPerRow = maxCellsPerRow;
            cellWidth = optimalCellWidth;
        }

        private void AlignButtons(Size cellSize, int cellsPerRow)
        {
            int cellCount = Controls.Count;

            // There are never more columns than buttons. For example, 3 names with 10 allowed
            // columns gives a 3x1 grid. With no names, colCount is kept at 1 and the grid is
            // empty.
            int colCount = Math.Max(1, Math.Min(cellsPerRow, cellCount));
            // Rows round up: 12 buttons in 7 columns give 2 rows, the second holding 5.
            int rowCount = (cellCount + colCount - 1) / colCount;

            int w = colCount * cellSize.Width;
            int h = rowCount * cellSize.Height;

            // The form's client area is exactly the grid, with no margin.
            ClientSize = new Size(w, h);

            for (int cellIndex = 0; cellIndex < cellCount; cellIndex++) {
                // Cells fill left to right, then top to bottom; with 7 columns, index 7 lands at
                // column 0, row 1.
                int col = cellIndex % colCount;
                int row = cellIndex / colCount;

                Point leftTop = new Point(col * cellSize.Width, row * cellSize.Height);
                Rectangle bounds = new Rectangle(leftTop, cellSize);

                Control btnControl = Controls[cellIndex];
                btnControl.Bounds = bounds;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Matching on KeyData means a key pressed with a modifier, such as Shift+Up, is not
            // handled here and goes to the base.
            switch (e.KeyData) {
                case Keys.Escape:
                    OnEscape();
                    e.Handled = true;
                    break;
                case Keys.Up:
                    OnUpArrow();
                    e.Handled = true;
                    break;
                case Keys.Down:
                    OnDownArrow();
                    e.Handled = true;
                    break;
                case Keys.Left:
                    OnLeftArrow();
                    e.Handled = true;
                    break;
                case Keys.Right:
                    OnRightArrow();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Arrows are input keys for the form as well, for when the form itself has focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData) {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            NameButton btn = sender as NameButton;
            // A button's position in Controls equals its name's index in Names.
            mySelectedIndex = Controls.IndexOf(btn);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnEscape()
        {
            // SelectedIndex is -1 after Escape, so SelectedName returns null.
            mySelectedIndex = -1;
            DialogResult = DialogResult.Cancel;
            Close();
        }  

        private void OnUpArrow()
        {
            // Moves up a whole row. The setter clamps, so Up from the first row goes to cell 0.
            FocusedCellIndex -= ColumnCount;
        }

        private void OnDownArrow()
        {
            // Down from the last row lands on the last cell: with 12 cells in 7 columns, 9 + 7 =
            // 16 is clamped to 11.
            FocusedCellIndex += ColumnCount;
        }

        private void OnLeftArrow()
        {
            // With nothing focused the getter yields -1, so Left asks for -2, which clamps to the
            // first cell.
            FocusedCellIndex--;
        }
        
        private void OnRightArrow()
        {
            FocusedCellIndex++;
        }

        private int CellCount
        {
            get { return Controls.Count; }
        }

        private int ColumnCount
        {
            get { return myCellsPerRow; }
        }

        private int RowCount
        {
            get { return (CellCount + ColumnCount - 1) / ColumnCount; }
        }

        private int FocusedCellIndex
        {
            // Index of the focused button, or -1 when no button has focus.
            get {
                for (int i = 0; i < CellCount; i++) {
                    Control ctl = Controls[i];
                    if (ctl.Focused) return i;
                }
                return -1;
            }
            // Does nothing when there are no cells.
            set {
                //контроль диапазона
                if (CellCount == 0) return;
                // Out-of-range indices are clamped to the first or last cell rather than wrapping.
                int newIndex;
                if (value < 0) {
                    newIndex = 0;
                } else if (value >= CellCount) {
                    newIndex = CellCount - 1;
                } else {
                    newIndex = value;
                }
                
                Control ctl = Controls[newIndex];
                ctl.Select();
            }
        }
        
        private void FocusName(string name)
        {
            // With no initial name, the first cell gets focus.
            if (name == null) {
                FocusedCellIndex = 0;
                return;    
            }
            for (int i = 0; i < CellCount; i++) {
                // Compares full names, not the truncated captions; if no name matches, this method
                // selects nothing.
                if (myNames[i] != name) continue;
                Control ctl = Controls[i];
                ctl.Select();
                return;
            }
        }
    }
}
