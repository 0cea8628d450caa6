/*
 * Properties dialog for a Fibonacci fan annotation that reuses the arc dialog's price, time,
 * percent and control-line controls and adds a line-width box. InitControls fills the controls
 * from the owner object. GetData reads the values back into the inherited fields and validates the
 * width. ApplySettings then runs them through the undo buffer, optionally grouped with a change to
 * the defaults. Only the constructor that takes an owner calls InitControls.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using DalleZo.Avalanche.Charts;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Utility.Undo;
	
	public class FibonacciFanPropDlg : FibonacciArcPropertyDlg
	{
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.Label label12;
		private System.ComponentModel.IContainer components;

		private FibonacciFanObject myOwner;
		/// <summary>
		/// Set by GetData only when the width passes validation, so after a failed check it keeps
		/// its earlier value.
		/// </summary>
		private int myWidth;

		
		public FibonacciFanPropDlg()
		{
			InitializeComponent();
		}

		public FibonacciFanPropDlg(FibonacciFanObject owner) : base()
		{
			InitializeComponent();
			
			myOwner = owner;
			InitControls();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize (this);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.txtWidth = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Name = "label1";
			// 
			// label2
			// 
			this.label2.Name = "label2";
			// 
			// label3
			// 
			this.label3.Name = "label3";
			// 
			// label4
			// 
			this.label4.Name = "label4";
			// 
			// txtBprice
			// 
			this.txtBprice.Name = "txtBprice";
			// 
			// txtBtime
			// 
			this.txtBtime.Name = "txtBtime";
			// 
			// txtEprice
			// 
			this.txtEprice.Name = "txtEprice";
			// 
			// txtEtime
			// 
			this.txtEtime.Name = "txtEtime";
			// 
			// label5
			// 
			this.label5.Name = "label5";
			this.label5.Text = "Line 1:";
			// 
			// label6
			// 
			this.label6.Name = "label6";
			this.label6.Text = "Line 2:";
			// 
			// label7
			// 
			this.label7.Name = "label7";
			this.label7.Text = "Line 3:";
			// 
			// label8
			// 
			this.label8.Name = "label8";
			// 
			// label9
			// 
			this.label9.Name = "label9";
			// 
			// label10
			// 
			this.label10.Name = "label10";
			// 
			// groupBox1
			// 
			this.groupBox1.Name = "groupBox1";
			// 
			// groupBox2
			// 
			this.groupBox2.Name = "groupBox2";
			// 
			// txtArc1
			// 
			this.txtArc1.Name = "txtArc1";
			// 
			// txtArc2
			// 
			this.txtArc2.Name = "txtArc2";
			// 
			// txtArc3
			// 
			this.txtArc3.Name = "txtArc3";
			// 
			// label11
			// 
			this.label11.Name = "label11";
			// 
			// btnOK
			// 
			this.btnOK.Name = "btnOK";
			// 
			// btnApply
			// 
			this.btnApply.Name = "btnApply";
			// 
			// btnCancel
			// 
			this.btnCancel.Name = "btnCancel";
			// 
			// chkControlLine
			// 
			this.chkControlLine.Name = "chkControlLine";
			// 
			// ecpControlLineColor
			// 
			this.ecpControlLineColor.Name = "ecpControlLineColor";
			// 
			// saveSettings
			// 
			this.saveSettings.Name = "saveSettings";
			// 
			// txtWidth
			// 
			this.txtWidth.Location = new System.Drawing.Point(296, 88);
			this.txtWidth.MaxLength = 2;
			this.txtWidth.Name = "txtWidth";
			this.txtWidth.Size = new System.Drawing.Size(56, 20);
			this.txtWidth.TabIndex = 25;
			this.txtWidth.Text = "";
			this.txtWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWidth_KeyPress);
			this.txtWidth.TextChanged += new System.EventHandler(this.txtWidth_TextChanged);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(256, 88);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(40, 16);
			this.label12.TabIndex = 26;
			this.label12.Text = "Width:";
			// 
			// FibonacciFanPropDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(388, 210);
			this.Controls.Add(this.txtWidth);
			this.Controls.Add(this.label12);
			this.Name = "FibonacciFanPropDlg";
			this.Text = "Fibonacci Fan Properties";
			this.Controls.SetChildIndex(this.label12, 0);
			this.Controls.SetChildIndex(this.txtWidth, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this.label4, 0);
			this.Controls.SetChildIndex(this.txtBprice, 0);
			this.Controls.SetChildIndex(this.txtBtime, 0);
			this.Controls.SetChildIndex(this.txtEprice, 0);
			this.Controls.SetChildIndex(this.txtEtime, 0);
			this.Controls.SetChildIndex(this.label5, 0);
			this.Controls.SetChildIndex(this.label6, 0);
			this.Controls.SetChildIndex(this.label7, 0);
			this.Controls.SetChildIndex(this.txtArc1, 0);
			this.Controls.SetChildIndex(this.txtArc2, 0);
			this.Controls.SetChildIndex(this.txtArc3, 0);
			this.Controls.SetChildIndex(this.label8, 0);
			this.Controls.SetChildIndex(this.label9, 0);
			this.Controls.SetChildIndex(this.label10, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.groupBox2, 0);
			this.Controls.SetChildIndex(this.chkControlLine, 0);
			this.Controls.SetChildIndex(this.label11, 0);
			this.Controls.SetChildIndex(this.ecpControlLineColor, 0);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.saveSettings, 0);
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// Null or empty text counts as 0 and fails, as does text int.Parse rejects. For example,
		/// "0" or "abc" both show the error box and return false. Only values from 1 to
		/// LineItem.MaxLineWidth pass.
		/// </summary>
		private bool DoCheckWidth(string val)
		{
			bool bError = false;
			int iVal = 0;
			
			try
			{
				iVal = (val != null && val != "") ? int.Parse(val) : 0;
			}
			catch
			{
				bError = true;
			}
			
			if (iVal < 1 || iVal > LineItem.MaxLineWidth || bError)
			{
				MessageBox.Show(this, "Line width must be between 1 and " + LineItem.MaxLineWidth + ".", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}
		
		//================================================================
		protected override bool GetData()
		{
			bool bRet = false;

			//--- Get Data
			try
			{
				// Unparsable percent text becomes 0.0 instead of failing the dialog, so only the
				// width check decides the return value.
				myPercents[0] = double.Parse(this.txtArc1.Text);
			}
			catch	
			{	
				myPercents[0] = 0.0;
			}

			try
			{
				myPercents[1] = double.Parse(this.txtArc2.Text);
			}
			catch	
			{	
				myPercents[1] = 0.0;
			}

			try
			{
				myPercents[2] = double.Parse(this.txtArc3.Text);
			}
			catch	
			{	
				myPercents[2] = 0.0;
			}
			
			bRet = DoCheckWidth(this.txtWidth.Text);
			if (bRet)
			{
				myWidth = int.Parse(this.txtWidth.Text);
			}
			
			myShowControlLine  = this.chkControlLine.Checked;
			myControlLineColor = this.ecpControlLineColor.Color;
			return bRet;
		}
	
		//====================================================================
		protected override void ApplySettings()
		{
			// apply graph settings right now
			UserAction myOwnerAction = new FibonacciFanPropertyAction(myOwner,myWidth,
				myShowControlLine,myControlLineColor,myPercents);

			UserAction myDefaultAction = null;
			// Saving defaults wraps both actions in one composite, so a single undo reverts both
			// the object change and the defaults change. EndCompositeAction must come after the
			// second Execute.
			if(saveSettings.Checked)
			{
				// need to change the table from double to float	
				float[] percents=new float[myPercents.Length];	
				// The defaults action takes float percents, so each double is narrowed.
				for(int i=0;i < myPercents.Length;i++)
				{
					percents[i]=(float)myPercents[i];		
				}           
				myDefaultAction=new DefaultFibonacciFanPropertyAction(myShowControlLine,
					percents,myWidth,myControlLineColor);
					
					
				UndoBuffer.Get.BeginCompositeAction(myOwnerAction.GetActionName() + " and defaults");
			}
			
			UndoBuffer.Get.Execute(myOwnerAction);
			if(myDefaultAction != null)
			{
				UndoBuffer.Get.Execute(myDefaultAction);
				UndoBuffer.Get.EndCompositeAction();
			}
		}
		
		protected override void InitControls()
		{
			ControlPoints myPoints = myOwner;

			// The "####.##" format drops leading zeros, so 0.5 shows as ".5" and 0 shows as an
			// empty string.
			txtBprice.Text = myPoints.GetPoint(0).GetValue().ToString("####.##");
			txtBtime.Text  = myPoints.GetPoint(0).GetDateTime().ToString("d");
			txtEprice.Text = myPoints.GetPoint(1).GetValue().ToString("####.##");
			txtEtime.Text  = myPoints.GetPoint(1).GetDateTime().ToString("d");

			txtArc1.Text  = myOwner.Percents[0].ToString();
			txtArc2.Text  = myOwner.Percents[1].ToString();
			txtArc3.Text  = myOwner.Percents[2].ToString();
			
			// The width shown comes from the first fan line only.
			int width = myOwner.GetFanLine(0).Width;
			txtWidth.Text = width.ToString();
			
			chkControlLine.Checked = myOwner.ShowControlLine;
			ecpControlLineColor.Color = myOwner.ControlLine.Color;
			
			// Saving defaults is unchecked each time the controls are filled.
			saveSettings.Checked = false;
		}
		
		private void txtWidth_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Only digit and control keys, such as backspace, reach the box.
			e.Handled = !(Char.IsNumber(e.KeyChar) || Char.IsControl(e.KeyChar));			
		}

		private void txtWidth_TextChanged(object sender, System.EventArgs e)
		{
			// Empty text is skipped so the user can clear the box while typing. Any other change
			// is checked at once, and a bad value puts focus back on the box.
			if (this.txtWidth.Text != "")
			{
				if(!DoCheckWidth(this.txtWidth.Text))
				{
					txtWidth.Focus();
				}
			}
		}
	}
}
