/*
 * A compact composite control for choosing a line's colour, dash style and width, laid out as
 * three child controls in one row. Its three properties read and write straight through to those
 * children and keep no state of their own.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using UtilityLibrary.Old;
using UtilityLibrary;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    class ColorAndLineStyleControl : UserControl
    {
        private EnhancedColorPicker myColorPicker;
        private DashStyleCombo myDashStyleCombo;
        private LineWidthCombo myLineWidthCombo;

        public ColorAndLineStyleControl()
        {
            myColorPicker = new EnhancedColorPicker();
            myColorPicker.BackColor = Color.White;
            myColorPicker.BorderStyle = BorderStyle.Fixed3D;
            myColorPicker.Color = Color.White;
            myColorPicker.DroppedDown = false;
            myColorPicker.Is3DArrowButton = true;
            myColorPicker.Is3DColorDropDown = true;
            myColorPicker.Selectable = true;
            myColorPicker.Location = new Point(0, 0);
            myColorPicker.Size = new Size(40, 21);
            myColorPicker.TabIndex = 0;

            myDashStyleCombo = new DashStyleCombo();
            // Positions chain left to right with 5-pixel gaps: the picker spans 0 to 40, so this
            // combo runs from 45 to 115, and the width combo from 120 to 210, inside the 220-pixel
            // control. Each Location reads the previous control's Right, so that control's size
            // must already be set.
            myDashStyleCombo.Location = new Point(myColorPicker.Right + 5, 0);
            myDashStyleCombo.Size = new Size(70, 21);
            myDashStyleCombo.TabIndex = 1;

            // The offered widths are 0, then 1 to 5 in steps of 0.5.
            myLineWidthCombo = new LineWidthCombo(new float[] { 0.0F, 1.0F, 1.5F, 2.0F, 2.5F, 3.0F, 3.5F, 4.0F, 4.5F, 5.0F });
            myLineWidthCombo.Location = new Point(myDashStyleCombo.Right + 5, 0);
            myLineWidthCombo.Size = new Size(90, 21);
            myLineWidthCombo.TabIndex = 2;

            this.Controls.AddRange(new Control[] { myColorPicker, myDashStyleCombo, myLineWidthCombo });
            this.Size = new Size(220, 22);
        }

        public Color Color
        {
            get { return myColorPicker.Color; }
            set { myColorPicker.Color = value; }
        }

        public DashStyle DashStyle
        {
            get { return myDashStyleCombo.SelectedStyle; }
            set { myDashStyleCombo.SelectedStyle = value; }
        }

        public float LineWidth
        {
            get { return myLineWidthCombo.SelectedWidth; }
            set { myLineWidthCombo.SelectedWidth = value; }
        }
    }
}
