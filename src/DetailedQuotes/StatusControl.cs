/*
 * A tiny 5x5 control that shows a StatusHolder as its background colour, with the holder's
 * StatusDescription as a tooltip, refreshed each time Status is set.
 */
using System.Windows.Forms;
using System.Drawing;
using DalleZo.Avalanche;

namespace DetailedQuotes
{
	public class StatusControl : System.Windows.Forms.UserControl
	{
		   
		private StatusHolder myStatus; 
		private System.ComponentModel.IContainer components;
        
        public StatusHolder Status 
        {
            get { return myStatus;}
		   			
	        set 
	        {
                myStatus = value; 
                // Status needs a non-null holder, because SetColorAndTooltip reads its members
                // directly.
                SetColorAndTooltip(); 
	        }
		}
            
		
		private System.Windows.Forms.ToolTip tooltip = new ToolTip();
		
		
		private void SetColorAndTooltip()
		{
			tooltip.SetToolTip(this, myStatus.StatusDescription);

			switch(myStatus.StatusCode)
			{
				case StatusCode.c_Green:
					this.BackColor = Color.Green;
					break;
					
				case StatusCode.c_Red:
					this.BackColor = Color.Red;
					break;
					
				// Yellow status is drawn with Orange, not Yellow.
				case StatusCode.c_Yellow:
					this.BackColor = Color.Orange;
					break;
					
				// Any other status code falls back to the normal control colour.
				default:
					this.BackColor = SystemColors.Control;
					break;
			}
		}
		
		public StatusControl()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// components is only disposed on an explicit Dispose, not from the finalizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "StatusControl";
			this.Size = new System.Drawing.Size(5, 5);
			this.ResumeLayout(false);
		}
		
	}
}
