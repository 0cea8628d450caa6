/*
 * Hooks a control's KeyDown, KeyUp and KeyPress events to the inherited Process methods, and marks
 * an event handled when a mapped action ran. Dispose detaches the same three handlers.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.KeyboardMapper {
    public class LocalKeyboardControlMapper: LocalKeyboardMapper, System.IDisposable {
        Control myControl;
        /// <summary>
        /// A null control is accepted and simply leaves the mapper unhooked.
        /// </summary>
        public LocalKeyboardControlMapper(string context, Control control): base(context) {            
            this.myControl = control;
            if (this.myControl!=null) {
                this.myControl.KeyDown += new KeyEventHandler(this.OnKeyDown);
                this.myControl.KeyUp += new KeyEventHandler(this.OnKeyUp);
                this.myControl.KeyPress += new KeyPressEventHandler(this.OnKeyPress);                
            }
        }
        public void Dispose() {
            if (this.myControl!=null) {
                // Removal with a fresh delegate works because delegates compare equal by target
                // and method; until Dispose runs, the control's events keep this mapper reachable.
                this.myControl.KeyDown -= new KeyEventHandler(this.OnKeyDown);
                this.myControl.KeyUp -= new KeyEventHandler(this.OnKeyUp);
                this.myControl.KeyPress -= new KeyPressEventHandler(this.OnKeyPress);                
            }
        }
        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (this.ProcessKeyDown(e.KeyData)) {
                e.Handled = true;
            }
        }
        private void OnKeyUp(object sender, KeyEventArgs e) {
            if (this.ProcessKeyUp(e.KeyData)) {
                e.Handled = true;
            }
        }
        private void OnKeyPress(object sender, KeyPressEventArgs e) {
            if (this.ProcessKeyPress(e.KeyChar)) {
                e.Handled = true;
            }
        }
        

    }
}
