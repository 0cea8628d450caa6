/*
 * Text box that turns typed ASCII letters a to z into capitals before they are handled, and turns
 * the Enter key-down into a call to EnterKeyPressed when a handler is set.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DalleZo.Utility;

namespace DalleZo.Avalanche.SymbolChoice {
	internal class AllCapsTextBox : TextBox {
		public VoidFunction EnterKeyPressed;
		public override bool PreProcessMessage(ref Message msg) {
			if ((msg.Msg == 0x102) && (0x61 <= ((int)msg.WParam)) &&
				(((int)msg.WParam) <= 0x7a)) {
				// instead of sending lowercase chars u want uppercase
				msg.WParam = (IntPtr) (((int)msg.WParam) + 0x41 - 0x61); 
			}

			// 0x100 is the key-down message and 13 is Enter. Returning true marks it handled, so
			// base processing never sees it.
			if ((msg.Msg == 0x100) && ((int)msg.WParam == 13) && (EnterKeyPressed != null)) {
				EnterKeyPressed();
				return true;
			}

			return base.PreProcessMessage(ref msg);
		}
	}
}
