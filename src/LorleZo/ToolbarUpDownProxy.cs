/*
 * Holds a decimal value for a group of toolbar numeric up-down controls and re-raises their
 * ValueChanged and KeyPress events. A controller forwards those events through OnValueChanged and
 * OnKeyPress, keeping the original control as sender. Value reads the current control when one
 * exists, otherwise the stored field. Setting it stores the field and, if attached, hands it to
 * the controller's SetValue. PropagateState and PickState copy the stored value into a control and
 * back.
 */
using System;
using System.Windows.Forms;

namespace LorleZo
{
    public class ToolbarUpDownProxy : ToolbarControlProxy
    {
        public ToolbarUpDownProxy(string name)
            : base(name)
        {
        }

        #region Events
        public event EventHandler ValueChanged;
        internal void OnValueChanged(object sender, EventArgs args)
        {
            if (ValueChanged != null)
                ValueChanged(sender, args);
          }

        public event KeyPressEventHandler KeyPress;
        internal void OnKeyPress(object sender, KeyPressEventArgs args)
        {
            if (KeyPress != null)
                KeyPress(sender, args);
        }
        #endregion

        #region Controller
        protected ToolbarUpDownController UpDownController
        {
            get
            {
                // The cast throws if the attached controller is not a ToolbarUpDownController.
                return (ToolbarUpDownController)Controller;
            }
        }
        #endregion

        public ToolbarNumericUpDown CurrentUpDown
        {
            get
            {
                // The cast throws if the current item is not a ToolbarNumericUpDown.
                return (ToolbarNumericUpDown)CurrentItem;
            }
        }

        #region State

        // State information
        private decimal myValue;
        #endregion

        #region Value

        public decimal Value
        {
            get
            {
                if (HasCurrentItem)
                    return CurrentUpDown.Value;
                // With no current control this is the stored value, which is 0 until set or
                // picked.
                return myValue;
            }
            set
            {
                // Stored before the attached check, so a detached proxy still keeps the value for
                // PropagateState.
                myValue = value;
                if (IsAttached)
                {
                    UpDownController.SetValue(value);
                }
            }
        }
        #endregion
        #region PropagateState / PickState
        protected internal override void PropagateState(Control control)
        {
            // The base call runs first, then the cast throws if the control is not a
            // ToolbarNumericUpDown.
            base.PropagateState(control);
            ToolbarNumericUpDown updown = (ToolbarNumericUpDown)control;
            updown.Value = myValue;
        }

        protected internal override void PickState(Control control)
        {
            base.PickState(control);
            ToolbarNumericUpDown updown = (ToolbarNumericUpDown)control;
            myValue = updown.Value;
        }
        #endregion
    }
}
