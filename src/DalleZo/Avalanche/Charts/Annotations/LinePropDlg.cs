/*
 * A modal dialog for editing one chart line's color, width, end-point price display and extension,
 * optionally also saving them as defaults. The owner constructor copies the line's values into the
 * controls, and InitControls then calls GetData to snapshot the controls into the my* fields. Ok
 * and Apply call GetData again, which validates the width. On success, DoApply turns any
 * differences into undo actions, and the owner's layer is then invalidated. For a RayObject owner,
 * the extension checkboxes are disabled and the extension is always ThroughPoint2.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using UtilityLibrary.Old;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	public class LinePropDlg : System.Windows.Forms.Form
	{
		private UtilityLibrary.Old.EnhancedColorPicker LineColor;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.CheckBox chkExtendLeft;
		private System.Windows.Forms.CheckBox chkExtendRight;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.CheckBox chkDisplayPrices;
		private System.Windows.Forms.CheckBox saveSettings;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		private LineObject myOwner;

		/// <summary>
		/// Snapshot taken by GetData. IsChanged, IsDefaultChanged and DoApply read these fields
		/// instead of the controls, so GetData must have succeeded first.
		/// </summary>
		private Color myColor;
		private int myWidth;
		private bool myDisplayPrices;
		private LineExtension myExtension;

		/// <summary>
		/// Only builds the layout. myOwner stays null and InitControls is not run, yet every
		/// handler reads myOwner.
		/// </summary>
		public LinePropDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public LinePropDlg(LineObject owner)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must be set before InitControls, which reads the line through it.
			myOwner = owner;

			InitControls();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			LineColor = new UtilityLibrary.Old.EnhancedColorPicker();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			txtWidth = new System.Windows.Forms.TextBox();
			chkExtendLeft = new System.Windows.Forms.CheckBox();
			chkExtendRight = new System.Windows.Forms.CheckBox();
			groupBox1 = new System.Windows.Forms.GroupBox();
			btnOK = new System.Windows.Forms.Button();
			btnApply = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			chkDisplayPrices = new System.Windows.Forms.CheckBox();
			saveSettings = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// LineColor
			// 
			LineColor.BackColor = System.Drawing.Color.White;
			LineColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			LineColor.Color = System.Drawing.Color.White;
			LineColor.DroppedDown = false;
			LineColor.Is3DArrowButton = true;
			LineColor.Is3DColorDropDown = true;
			LineColor.Location = new System.Drawing.Point(48, 8);
			LineColor.Name = "LineColor";
			LineColor.Selectable = true;
			LineColor.Size = new System.Drawing.Size(48, 24);
			LineColor.TabIndex = 0;
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(8, 16);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(40, 16);
			label1.TabIndex = 1;
			label1.Text = "Color:";
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(112, 12);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(40, 16);
			label2.TabIndex = 2;
			label2.Text = "Width:";
			// 
			// txtWidth
			// 
			txtWidth.Location = new System.Drawing.Point(152, 10);
			txtWidth.MaxLength = 2;
			txtWidth.Name = "txtWidth";
			txtWidth.Size = new System.Drawing.Size(48, 20);
			txtWidth.TabIndex = 3;
			txtWidth.Text = "";
			txtWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(txtWidth_KeyPress);
			txtWidth.TextChanged += new System.EventHandler(txtWidth_TextChanged);
			// 
			// chkExtendLeft
			// 
			chkExtendLeft.FlatStyle = System.Windows.Forms.FlatStyle.System;
			chkExtendLeft.Location = new System.Drawing.Point(48, 48);
			chkExtendLeft.Name = "chkExtendLeft";
			chkExtendLeft.Size = new System.Drawing.Size(80, 16);
			chkExtendLeft.TabIndex = 4;
			chkExtendLeft.Text = "Extend Left";
			// 
			// chkExtendRight
			// 
			chkExtendRight.FlatStyle = System.Windows.Forms.FlatStyle.System;
			chkExtendRight.Location = new System.Drawing.Point(48, 72);
			chkExtendRight.Name = "chkExtendRight";
			chkExtendRight.Size = new System.Drawing.Size(88, 16);
			chkExtendRight.TabIndex = 5;
			chkExtendRight.Text = "Extend Right";
			// 
			// groupBox1
			// 
			groupBox1.Location = new System.Drawing.Point(8, 88);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(248, 8);
			groupBox1.TabIndex = 6;
			groupBox1.TabStop = false;
			// 
			// btnOK
			// 
			btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			btnOK.Location = new System.Drawing.Point(8, 104);
			btnOK.Name = "btnOK";
			btnOK.TabIndex = 7;
			btnOK.Text = "Ok";
			btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnApply
			// 
			btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			btnApply.Location = new System.Drawing.Point(96, 104);
			btnApply.Name = "btnApply";
			btnApply.TabIndex = 8;
			btnApply.Text = "Apply";
			btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnCancel
			// 
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			btnCancel.Location = new System.Drawing.Point(184, 104);
			btnCancel.Name = "btnCancel";
			btnCancel.TabIndex = 9;
			btnCancel.Text = "Cancel";
			// 
			// chkDisplayPrices
			// 
			chkDisplayPrices.FlatStyle = System.Windows.Forms.FlatStyle.System;
			chkDisplayPrices.Location = new System.Drawing.Point(152, 48);
			chkDisplayPrices.Name = "chkDisplayPrices";
			chkDisplayPrices.Size = new System.Drawing.Size(104, 16);
			chkDisplayPrices.TabIndex = 10;
			chkDisplayPrices.Text = "Display prices";
			// 
			// saveSettings
			// 
			saveSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			saveSettings.Location = new System.Drawing.Point(152, 72);
			saveSettings.Name = "saveSettings";
			saveSettings.Size = new System.Drawing.Size(104, 16);
			saveSettings.TabIndex = 11;
			saveSettings.Text = "Set as default";
			// 
			// LinePropDlg
			// 
			AcceptButton = btnOK;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(266, 135);
			Controls.Add(saveSettings);
			Controls.Add(chkDisplayPrices);
			Controls.Add(btnCancel);
			Controls.Add(btnApply);
			Controls.Add(btnOK);
			Controls.Add(groupBox1);
			Controls.Add(chkExtendRight);
			Controls.Add(chkExtendLeft);
			Controls.Add(txtWidth);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(LineColor);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "LinePropDlg";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Line Properties";
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Because it ends with GetData, the snapshot starts equal to the line, so an immediate
		/// Apply finds nothing changed.
		/// </summary>
		private void InitControls()
		{
			LineItem line = myOwner.GetLine();
			LineColor.Color = line.Color;
			txtWidth.Text = line.Width.ToString();
			chkDisplayPrices.Checked = line.DisplayEndPointPrices;
			saveSettings.Checked = false;

			if (myOwner is RayObject)
			{
				chkExtendLeft.Enabled = false;
				chkExtendRight.Enabled = false;
			}
			else
			{
				// Both checks both boxes, IntoPast only left, and IntoFuture only right. Any other
				// extension leaves both unchecked.
				chkExtendLeft.Checked = ((line.Extension == LineExtension.Both) || (line.Extension == LineExtension.IntoPast));
				chkExtendRight.Checked = ((line.Extension == LineExtension.Both) || (line.Extension == LineExtension.IntoFuture));
			}

			GetData();
		}

		/// <summary>
		/// Returns false on an invalid width. myColor has already been updated by then, but
		/// myWidth, myDisplayPrices and myExtension keep their earlier values.
		/// </summary>
		private bool GetData()
		{
			LineItem line = myOwner.GetLine();
			myColor = LineColor.Color;

			if (!DoCheckWidth(txtWidth.Text))
				return false;

			myWidth = System.Convert.ToInt32(txtWidth.Text);

			myDisplayPrices = chkDisplayPrices.Checked;

			if (myOwner is RayObject)
			{
				myExtension = LineExtension.ThroughPoint2;
			}
			else
			{
				// The reverse of the mapping in InitControls. For example, left only gives
				// IntoPast, and neither box gives None.
				if (chkExtendLeft.Checked && chkExtendRight.Checked)
					myExtension = LineExtension.Both;
				else if (chkExtendLeft.Checked)
					myExtension = LineExtension.IntoPast;
				else if (chkExtendRight.Checked)
					myExtension = LineExtension.IntoFuture;
				else
					myExtension = LineExtension.None;
			}

			return true;
		}

		/// <summary>
		/// Checks the current dialog values against the values of the
		/// line that owns this dialog and returns true if even a single
		/// dialog value has changed
		/// </summary>
		private bool IsChanged()
		{
			LineItem line = myOwner.GetLine();
			bool changed = (myColor != line.Color || myWidth != line.Width || 
				myDisplayPrices != line.DisplayEndPointPrices || myExtension != line.Extension);

			return changed;
		}

		/// <summary>
		/// Checks the current dialog values against the default values
		/// for aa LineObjeect and returns true if even a single
		/// dialog value has changed
		/// </summary>
		private bool IsDefaultChanged()
		{
			return myColor != LineObject.ourColor || myWidth != LineObject.ourLineWidth || 
				myDisplayPrices != LineObject.ourDisplayEndPointPrices || myExtension != LineObject.ourExtend;
		}

		/// <summary>
		/// Creates and executes a LinePropertiesAction for this line
		/// and passes the dialog values on to it for application against
		/// the current line. Also applies changes to the application
		/// defaults stored in LineObject if the user has checked the
		/// "Set as default" checkbox
		/// </summary>
		private void DoApply()
		{
			UserAction linePropAction = null;
			UserAction globalAction = null;

			// Building an action only when a value differs keeps a no-op Apply out of the undo
			// buffer.
			if (IsChanged())
				linePropAction = new LinePropertiesAction(myOwner.GetLine(), myColor, myWidth, 
					myExtension, myDisplayPrices);

			// The comparison with the defaults is done by the owner's IsDefaultChanged, not this
			// dialog's.
			if (saveSettings.Checked && myOwner.IsDefaultChanged(myColor, myWidth, 
				myExtension, myDisplayPrices))
				globalAction = myOwner.GetApplyGlobalAction(myColor, myWidth, 
					myExtension, myDisplayPrices);

			// Grouping the two actions makes one undo step revert both the line and the defaults.
			// A lone action is executed without a composite.
			if (linePropAction != null && globalAction != null)
				UndoBuffer.Get.BeginCompositeAction(linePropAction.GetActionName() + " and defaults");

			if (linePropAction != null)
				UndoBuffer.Get.Execute(linePropAction);
			if (globalAction != null)
				UndoBuffer.Get.Execute(globalAction);

			if (linePropAction != null && globalAction != null)
				UndoBuffer.Get.EndCompositeAction();
		}

		/// <summary>
		/// Applies the change and exits the dialog
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (GetData())
			{
				DoApply();
				myOwner.Layer.Invalidate();
			}
			else
			{
				// btnOK carries DialogResult.OK, so resetting to None keeps the form open after a
				// failed validation.
				DialogResult = DialogResult.None;
				this.txtWidth.Focus();
			}

		}

		/// <summary>
		/// Applys the change but does not exit the dialog
		/// </summary>
		private void btnApply_Click(object sender, System.EventArgs e)
		{
			if (GetData())
			{
				DoApply();
				myOwner.Layer.Invalidate();
			}
			else
			{
				this.txtWidth.Focus();
			}

		}

		/// <summary>
		/// A null or empty value becomes 0 and fails, as does text that int.Parse rejects. For
		/// example, "0" fails, while "3" passes when MaxLineWidth is at least 3. The failure
		/// message box is shown from here.
		/// </summary>
		private bool DoCheckWidth(string val)
		{
			int num = 0;
			bool hasError = false;

			try
			{
				num = (val != null && val != "" ? int.Parse(val) : 0);
			}
			catch
			{
				hasError = true;
			}

			if (num < 1 || num > LineItem.MaxLineWidth || hasError)
			{
				MessageBox.Show(this, "Line width must be between 1 and " + LineItem.MaxLineWidth.ToString() + ".", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

			return true;
		}

		private void txtWidth_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Swallows printable non-numeric keys. Control characters such as Backspace still
			// reach the box, which is limited to two characters.
			if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
				e.Handled = true;
			else
				e.Handled = false;
		}

		private void txtWidth_TextChanged(object sender, System.EventArgs e)
		{
			// Empty text is skipped, so clearing the box shows no message. Any other invalid text
			// shows a message on each change and keeps focus in the box.
			if (txtWidth.Text != "" && !DoCheckWidth(txtWidth.Text))
				this.txtWidth.Focus();
		}

	}
}
