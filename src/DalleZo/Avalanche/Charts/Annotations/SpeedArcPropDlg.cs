/*
 * Properties dialog for a speed arc annotation. It fills the inherited begin and end price and
 * date boxes, the color picker and an added "Display control Line" check box from the owning
 * object, and on apply it pushes any changes through the undo buffer. It reuses the
 * resistance-lines dialog's controls but hides the line-width box and its label. Build it with an
 * owner, because InitControls reads myOwner.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Summary description for SpeedArcPropDlg.
	/// </summary>
	public class SpeedArcPropDlg : SpeedResistanceLinesPropDlg
	{
		private System.Windows.Forms.CheckBox chkControlLine;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		SpeedArcObject myOwner;
	
		/// <summary>
		/// Leaves myOwner null and never calls InitControls, so the fields stay at their designer
		/// values.
		/// </summary>
		public SpeedArcPropDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		public SpeedArcPropDlg(SpeedArcObject owner)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			myOwner = owner;
			InitControls();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				System.GC.SuppressFinalize(this);
			}
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkControlLine = new System.Windows.Forms.CheckBox();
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
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(160, 152);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(32, 16);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(160, 0);
			this.label6.Name = "label6";
			this.label6.Visible = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Name = "groupBox1";
			// 
			// groupBox2
			// 
			this.groupBox2.Name = "groupBox2";
			// 
			// LineColor
			// 
			this.LineColor.Location = new System.Drawing.Point(200, 148);
			this.LineColor.Name = "LineColor";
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
			// txtLineWidth
			// 
			this.txtLineWidth.Location = new System.Drawing.Point(200, 0);
			this.txtLineWidth.Name = "txtLineWidth";
			this.txtLineWidth.Visible = false;
			// 
			// btnOK
			// 
			this.btnOK.Name = "btnOK";
			// 
			// btnApply
			// 
			this.btnApply.Name = "btnApply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Name = "btnCancel";
			// 
			// saveSettings
			// 
			this.saveSettings.Name = "saveSettings";
			// 
			// chkControlLine
			// 
			this.chkControlLine.Location = new System.Drawing.Point(16, 152);
			this.chkControlLine.Name = "chkControlLine";
			this.chkControlLine.Size = new System.Drawing.Size(128, 16);
			this.chkControlLine.TabIndex = 17;
			this.chkControlLine.Text = "Display control Line";
			// 
			// SpeedArcPropDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(274, 239);
			this.Controls.Add(this.chkControlLine);
			this.Name = "SpeedArcPropDlg";
			this.Text = "Speed Arc Properties";
			this.Controls.SetChildIndex(this.chkControlLine, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this.label4, 0);
			this.Controls.SetChildIndex(this.label5, 0);
			this.Controls.SetChildIndex(this.label6, 0);
			this.Controls.SetChildIndex(this.txtBprice, 0);
			this.Controls.SetChildIndex(this.txtBtime, 0);
			this.Controls.SetChildIndex(this.txtEprice, 0);
			this.Controls.SetChildIndex(this.txtEtime, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.txtLineWidth, 0);
			this.Controls.SetChildIndex(this.groupBox2, 0);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.saveSettings, 0);
			this.Controls.SetChildIndex(this.LineColor, 0);
			this.ResumeLayout(false);

		}
		#endregion
		protected override void InitControls()
		{
			ControlPoints theParentObject = myOwner;
			// The "####.##" format rounds to two decimals and drops a leading zero, so 0.5 shows
			// as ".5" and 1234.567 shows as "1234.57".
			txtBprice.Text = theParentObject.GetPoint(0).GetValue().ToString("####.##");
			txtBtime.Text = theParentObject.GetPoint(0).GetDateTime().ToString("d");
			txtEprice.Text = theParentObject.GetPoint(1).GetValue().ToString("####.##");
			txtEtime.Text = theParentObject.GetPoint(1).GetDateTime().ToString("d");
			LineColor.Color = myOwner.ControlLine.Color;
			chkControlLine.Checked = myOwner.ShowControlLine;
			saveSettings.Checked = false;
		}

		protected override bool ApplySettings()
		{
			DalleZo.Utility.Undo.UserAction changeAction = null;
			DalleZo.Utility.Undo.UserAction applyGlobal	= null;

			// A per-object action is built only when the check box or color differs from the
			// owner's current values, so an unchanged apply adds nothing to the undo history.
			if ( myOwner.ShowControlLine != chkControlLine.Checked
				|| myOwner.ControlLine.Color != LineColor.Color
			)
			{
				changeAction = new SpeedArcPropertyAction(myOwner,
					chkControlLine.Checked, 
					LineColor.Color);
			}
			if (saveSettings.Checked)
			{
				// Defaults are compared with the static class-wide values, not the owner's, so
				// they can be saved even when the object itself is unchanged.
				if(		chkControlLine.Checked != SpeedArcObject.ourSpeedDisplayControlLine
					||	LineColor.Color != SpeedArcObject.ourSpeedControlLineColor
				)
				{
					applyGlobal = myOwner.GetApplyGlobalAction(
						chkControlLine.Checked,
						LineColor.Color,
						null
					);
				}
			}
	
			// When both actions exist, they are wrapped in one composite so a single undo reverts
			// both; the Begin and End calls must bracket the two Execute calls.
			if ( changeAction != null && applyGlobal!= null )
			{
				DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction(changeAction.GetActionName() + " and defaults");
			}
			if ( changeAction != null )
			{
				DalleZo.Utility.Undo.UndoBuffer.Get.Execute(changeAction);
			}
			if ( applyGlobal != null )
			{
				DalleZo.Utility.Undo.UndoBuffer.Get.Execute(applyGlobal);
			}
			if ( changeAction != null 
				&& applyGlobal != null
			)
			{
				DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction();
			}
			return true;
		}

		private void btnApply_Click(object sender, System.EventArgs e)
		{
			myOwner.Layer.LayerGroup.OnDataChanged();
		}
	}
}
