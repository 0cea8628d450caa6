/*
 * Keeps one color for a group of toolbar color pickers. The setter stores it and, when attached,
 * pushes it through the controller to every picker. The getter reads the current picker if there
 * is one, otherwise the stored value. PropagateState and PickState copy the stored color into a
 * control and back. The controller calls OnColorChanged to re-raise a picker's change.
 */
using System.Windows.Forms;
using System.Drawing;

namespace LorleZo
{
    public class ToolbarColorPickerProxy : ToolbarControlProxy
    {
        #region Constructor
        public ToolbarColorPickerProxy(string name)
            : base(name)
        {
        }
        #endregion

        #region Events
        public event ColorChangedHandler ColorChanged;
        /// <summary>
        /// The sender passed on is the picker that changed, not this proxy.
        /// </summary>
        internal void OnColorChanged(object sender, Color color)
        {
            if (ColorChanged != null)
                ColorChanged(sender, color);
        }
        #endregion

        #region Current
        protected ToolbarColorPickerController ColorPickerController
        {
            get
            {
                // The cast throws if the attached controller is not a
                // ToolbarColorPickerController.
                return (ToolbarColorPickerController)Controller;
            }
        }

        public ToolbarColorPicker CurrentColorPicker
        {
            get
            {
                return (ToolbarColorPicker)CurrentItem;
            }
        }
        #endregion

        #region Changable Member: Color
        public Color Color
        {
            get
            {
                // With no current picker it returns the stored color, which is Color.Empty until
                // set or picked.
                if (HasCurrentItem)
                    return CurrentColorPicker.Color;
                else
                    return myColor;
            }
            set
            {
                // Stored even when detached, so PropagateState can apply it to a control later.
                myColor = value;
                if (IsAttached)
                {
                    ColorPickerController.SetColor(value);
                }
            }
        }
        #endregion
        #region Propagate / Pick
        protected internal override void PropagateState(Control control)
        {
            base.PropagateState(control);
            ToolbarColorPicker colorPicker = (ToolbarColorPicker)control;
            colorPicker.Color = myColor;
        }

        protected internal override void PickState(Control control)
        {
            base.PickState(control);
            ToolbarColorPicker colorPicker = (ToolbarColorPicker)control;
            myColor = colorPicker.Color;
        }
        #endregion

        #region State
        // State information
        private Color myColor = Color.Empty;
        #endregion
    }
}
