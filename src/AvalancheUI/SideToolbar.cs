/*
 * A 23-by-800 pixel user control with no child controls, set up only by its designer method.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI {
	public class SideToolbar : System.Windows.Forms.UserControl {

		System.ComponentModel.Container components = null;

		public SideToolbar ()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				GC.SuppressFinalize(this);

			// components is never assigned here, so this check keeps Dispose from being called on
			// null.
			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			// 
			// SideToolbar
			// 
			this.Name = "SideToolbar";
			this.Size = new System.Drawing.Size(23, 800);

		}
	}
}
