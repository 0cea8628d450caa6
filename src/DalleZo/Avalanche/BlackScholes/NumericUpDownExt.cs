/*
 * A user control that pairs a NumericUpDown for the value with a DomainUpDown listing step sizes
 * as strings. Choosing a step parses it into the numeric box's Increment. Text and Value both read
 * from the numeric box. The control's own ValueChanged fires on every numeric change and again
 * when the numeric box loses focus. Range, decimal places and alignment pass straight through to
 * the numeric box, while ReadOnly sets both boxes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using UtilityLibrary;
using DalleZo.Utility;

namespace DalleZo.Avalanche.BlackScholes
{
	public class NumericUpDownExt : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.DomainUpDown domainUpDown1;
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public NumericUpDownExt()
		{
			// This call is required by the Windows.Forms designer.
			InitializeComponent();
		}
		
		/* ********************************************************************** */
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if ( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.domainUpDown1 = new System.Windows.Forms.DomainUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.numericUpDown1.Location = new System.Drawing.Point(0, 0);
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(144, 20);
			this.numericUpDown1.TabIndex = 0;
			this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			this.numericUpDown1.Leave += new System.EventHandler(this.numericUpDown1_Leave);
			// 
			// domainUpDown1
			// 
			this.domainUpDown1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.domainUpDown1.Location = new System.Drawing.Point(152, 0);
			this.domainUpDown1.Name = "domainUpDown1";
			this.domainUpDown1.Size = new System.Drawing.Size(64, 20);
			this.domainUpDown1.TabIndex = 1;
			this.domainUpDown1.Text = "domainUpDown1";
			this.domainUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.domainUpDown1.SelectedItemChanged += new System.EventHandler(this.domainUpDown1_SelectedItemChanged);
			this.domainUpDown1.Leave += new System.EventHandler(this.domainUpDown1_Leave);
			// 
			// NumericUpDownExt
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.domainUpDown1);
			this.Controls.Add(this.numericUpDown1);
			this.Name = "NumericUpDownExt";
			this.Size = new System.Drawing.Size(216, 24);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			// Goes through the Text override; the parsed value equals the current one (1.5 gives
			// "1.5", which parses back to 1.5), so this is a no-op.
			Text = numericUpDown1.Value.ToString();
			OnValueChanged();
		}

		private void domainUpDown1_SelectedItemChanged(object sender, System.EventArgs e)
		{
			// A step that cannot be parsed, or a null selection, throws inside the try and leaves
			// Increment as it was.
			string s = (string)domainUpDown1.SelectedItem;
			try
			{
				numericUpDown1.Increment = decimal.Parse( s );
			}
			catch
			{}
		}

		private void numericUpDown1_Leave(object sender, System.EventArgs e)
		{
			// Fires even when nothing changed, so listeners also see focus leaving as a commit
			// point.
			OnValueChanged();
		}

		private void domainUpDown1_Leave(object sender, System.EventArgs e)
		{
			// A step typed by hand is added to the list if it is new, selected, and applied as the
			// increment.
			SelectedStepSize = domainUpDown1.Text;
		}
		
		public override string Text
		{
			get
			{
				// Always the numeric value's string; base.Text is never read.
				return numericUpDown1.Value.ToString();
			} // get .Text
			set
			{
				try
				{
					// OnTextChanged fires only for a different value. Setting Value also triggers
					// numericUpDown1_ValueChanged and so ValueChanged. A string that cannot be
					// parsed, or a value out of range, resets the value to 0.
					decimal newval = decimal.Parse( value );
					if ( newval != numericUpDown1.Value )
					{
						numericUpDown1.Value = newval;
						OnTextChanged( null );
					} // if
				}
				catch
				{
					numericUpDown1.Value = 0;
				} // catch
			} // set .Text
		}
		
		public decimal Value
		{
			get
			{
				return numericUpDown1.Value;
			}
			set
			{
				numericUpDown1.Value = value;
			}
		}
		
		public event EventHandler ValueChanged;
		
		protected virtual void OnValueChanged()
		{
			if ( ValueChanged != null )
			{
				// Raised with null event arguments.
				ValueChanged( this, null );
			}
		}
		
		// *****************************************************************   
		
		public string[] StepSizeDomain
		{
			get
			{
				string[] result = new string[domainUpDown1.Items.Count];
				for ( int iIndex = 0; iIndex < result.Length; iIndex ++ )
				{
					// Each item is cast to string, as the items are added from string arrays or
					// string values.
					result[iIndex] = (string)domainUpDown1.Items[iIndex];
				} // for iIndex
				return result;
			}
			set
			{
				domainUpDown1.Items.Clear();
				domainUpDown1.Items.AddRange( value );
				// The last entry becomes the active step; an empty array leaves nothing selected
				// and Increment unchanged.
				if ( value.Length > 0 )
				{
					SelectedStepSize = value[value.Length - 1];
				} // if
			}
		}
		
		
		public string SelectedStepSize
		{
			get
			{
				return (string)domainUpDown1.SelectedItem;
			}
			set
			{
				// Unknown steps are added first, so the selection can always be made.
				if ( ! domainUpDown1.Items.Contains( value ))
				{
					domainUpDown1.Items.Add( value );
				} // if
				domainUpDown1.SelectedItem = value;
				// Called directly so that Increment is applied even when the selected item does
				// not actually change.
				domainUpDown1_SelectedItemChanged( domainUpDown1, null );
			}
		}
		
		public int DecimalPlaces
		{
			get
			{
				return numericUpDown1.DecimalPlaces;
			}
			set
			{
				numericUpDown1.DecimalPlaces = value;
			}
		}

		public decimal Maximum
		{
			get
			{
				return numericUpDown1.Maximum;
			}
			set
			{
				numericUpDown1.Maximum = value;
			}
		}
		public decimal Minimum
		{
			get
			{
				return numericUpDown1.Minimum;
			}
			set
			{
				numericUpDown1.Minimum = value;
			}
		}
		public System.Windows.Forms.HorizontalAlignment TextAlign
		{
			get
			{
				return numericUpDown1.TextAlign;
			}
			set
			{
				numericUpDown1.TextAlign = value;
			}
		}
		public bool ReadOnly
		{
			get
			{
				return numericUpDown1.ReadOnly;
			}
			set
			{
				// Both the value box and the step box are made read-only together.
				numericUpDown1.ReadOnly = domainUpDown1.ReadOnly = value;
			}
		}
	}
}
