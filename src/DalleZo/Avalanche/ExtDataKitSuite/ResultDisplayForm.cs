/*
 * Displays an XML query result in a form. A Profile document's DataSource elements become
 * observation columns and attribute header labels. Each ResultSet under DataSourceData becomes one
 * list row. The observation objects serve as mutable value holders that each row overwrites and
 * then copies into a ListViewItem. Attribute labels are collected in myHeaderLabels and only
 * positioned when FillHeaderPanel runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ResultDisplayForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel myInfoPanel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ListView myListView;

		/// <summary>
		/// Labels collected here stay off screen until FillHeaderPanel stacks them into
		/// myInfoPanel.
		/// </summary>
		private List<System.Windows.Forms.Label> myHeaderLabels = new List<System.Windows.Forms.Label>();


		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ResultDisplayForm(XmlDocument xml, bool isTimeSeries)
		{
			InitializeComponent();

			// InitializeComponent must run first, because both parsers write into myListView and
			// myInfoPanel.
			if (isTimeSeries)
				ParseTSXml(xml);
			else
				ParseAQXml(xml);
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void ParseTSXml(XmlDocument doc)
		{
		}
		private void ParseAQXml(XmlDocument doc)
		{
			// The Profile element is expected as the second top-level node, after the document's
			// first child; any other shape leaves the list empty.
			XmlNode root = doc.FirstChild.NextSibling;
			if (root == null || root.Name != "Profile")
				return;

			Dictionary<int, ZEAttributeDataSource> attrList =
				new Dictionary<int, ZEAttributeDataSource>();
			Dictionary<int, ZEObservationDataSource> obsList =
				new Dictionary<int, ZEObservationDataSource>();
			// Column 0 always exists for the row timestamp. A DataSource whose ID is 0 would
			// collide with it, and Dictionary.Add would throw.
			ZEObservationDataSource date = new ZEObservationDataSource { ID = 0, Name = "Date" };
			obsList.Add(0, date);

			XmlNode next = root.FirstChild;
			// The loop stops at the first sibling that is not a DataSource, leaving next on it so
			// the DataSourceData check below can inspect it.
			for (; next != null && next.Name == "DataSource"; next = next.NextSibling)
			{
				// Only the first Attribute or Observation child decides the kind; the whole
				// DataSource node is then deserialized.
				foreach (XmlNode child in next.ChildNodes)
				{
					if (child.Name == "Attribute")
					{
						ZEAttributeDataSource ds =
							ZEAttributeDataSource.Deserialize(next);
						attrList.Add(ds.ID, ds);
						break;
					}
					else if (child.Name == "Observation")
					{
						ZEObservationDataSource ds =
							ZEObservationDataSource.Deserialize(next);
						obsList.Add(ds.ID, ds);
						break;
					}
				}
			}
			//Initialize columns based on values from obsList, which will be reused to
			//store the resultset values
			foreach (ZEObservationDataSource ds in obsList.Values)
			{
				myListView.Columns.Add(ds.Name);
			}
			// No labels exist yet at this point, so this call collapses the info panel to height
			// 0.
			FillHeaderPanel();

			if (next == null || next.Name != "DataSourceData")
				return;
			// Attribute values are read from the first ResultSet only and shown once in the
			// header.
			bool attrsFilled = false;
			foreach (XmlNode resSet in next.ChildNodes)
			{
				if (resSet.Name == "ResultSet")
				{
					DateTime date2;
					Dictionary<int, string> dict = GetDataValues(resSet, out date2);
					// This shared Date object is enumerated with the other observations, so each
					// row picks up its own timestamp.
					date.Value = date2.ToString();
					foreach (KeyValuePair<int, string> kvp in dict)
						if (obsList.ContainsKey(kvp.Key))
							obsList[kvp.Key].Value = kvp.Value;
						else if (!attrsFilled && attrList.ContainsKey(kvp.Key))
							attrList[kvp.Key].Value = kvp.Value;
					attrsFilled = true;

					// Cells come from the same obsList.Values enumeration as the columns, so cell
					// and column order match.
					ListViewItem lvi = new ListViewItem(obsList.Values.Select(
						(ZEObservationDataSource ov) =>
					{
						return ov.Value;
					}).ToArray());
					myListView.Items.Add(lvi);
				}
			}

			foreach (ZEAttributeDataSource attr in attrList.Values)
			{
				AddHeaderLabel(attr);
			}
			FillHeaderPanel();
		}
		void FillHeaderPanel()
		{
			if (myHeaderLabels.Count == 0)
			{
				myInfoPanel.Height = 0;
				return;
			}

			int lh = myHeaderLabels[0].Height;
			// Labels are assumed to share the first label's height; three 13-pixel labels give
			// 3*13+8 = 47.
			this.myInfoPanel.Height = myHeaderLabels.Count * lh + 8;

			for(int i = 0; i < myHeaderLabels.Count;i++)
			{
				myHeaderLabels[i].Location =
				new Point(4, 4 + i * lh);
				this.myInfoPanel.Controls.Add(this.myHeaderLabels[i]);
			}
		}

		private void AddHeaderLabel(ZEAttributeDataSource prop)
		{
			Label l = new Label();
			l.Font = this.Font;
			l.AutoSize = true;
			l.Text = prop.Name + ": " + prop.Value;
			myHeaderLabels.Add(l);
		}
		private void AddAttrHeaderLabel(XmlNode attr)
		{
			XmlNode caption = attr.FirstChild;
			if (caption.Name != "Caption")
				return;
			XmlNode label = caption.NextSibling;
			if(label != null && label.Name!= "Label")
				label = null;

			Label l = new Label();
			l.AutoSize = true;
			l.Text = caption.InnerText +
					(label == null? "" : ": " + label.InnerText);
			myHeaderLabels.Add(l);
		}
		/// <summary>
		/// Keys are child positions, not IDs read from the XML: for children Date, hour, Result,
		/// Result the results get keys 2 and 3. Those keys are matched against data source IDs.
		/// </summary>
		private Dictionary<int, string> GetDataValues(XmlNode dp, out DateTime dateTime)
		{
			XmlNode resSnap = dp.FirstChild;
			XmlNode attSnap = resSnap.NextSibling;

			Dictionary<int, string> retDict =
				new Dictionary<int, string>();
			int cntr = 0;
			DateTime date = DateTime.MinValue;
			int hour = 0, min = 0;

			foreach (XmlNode nd in dp.ChildNodes)
			{
				switch (nd.Name)
				{
					case "Date":
						DateTime.TryParse(nd.InnerText, out date);
						break;
					case "Result":
						retDict.Add(cntr, nd.InnerText);
						break;
                    case "hour":
                        int.TryParse(nd.InnerText, out hour);
                        // An hour of 24 or more wraps around, so 25 becomes 1.
                        hour = hour % 24;
                        break;
					case "minute":
						int.TryParse(nd.InnerText, out min);
						break;
				}
				// The counter advances for every child, including Date and time nodes, which is
				// what makes the keys positional.
				cntr++;
			}
			// If Date is missing or cannot be parsed, the date stays at DateTime.MinValue with
			// only the hour and minute applied.
			dateTime = new DateTime(date.Year, date.Month, date.Day, hour, min, 0);
			return retDict;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.myInfoPanel = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnClose = new System.Windows.Forms.Button();
			this.myListView = new System.Windows.Forms.ListView();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// myInfoPanel
			// 
			this.myInfoPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.myInfoPanel.Location = new System.Drawing.Point(0, 0);
			this.myInfoPanel.Name = "myInfoPanel";
			this.myInfoPanel.Size = new System.Drawing.Size(648, 95);
			this.myInfoPanel.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 382);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(648, 25);
			this.panel1.TabIndex = 2;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(561, 3);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(86, 21);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// myListView
			// 
			this.myListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myListView.Location = new System.Drawing.Point(0, 95);
			this.myListView.Name = "myListView";
			this.myListView.Size = new System.Drawing.Size(648, 287);
			this.myListView.TabIndex = 3;
			this.myListView.UseCompatibleStateImageBehavior = false;
			this.myListView.View = System.Windows.Forms.View.Details;
			// 
			// ResultDisplayForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(648, 407);
			this.Controls.Add(this.myListView);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.myInfoPanel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "ResultDisplayForm";
			this.ShowIcon = false;
			this.Text = "Query Results";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
