namespace DalleZo.Avalanche.ExtDataKitSuite
{
	partial class ZEDataSelectionControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.cbReports = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbDataSources = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lbAttributeValues = new System.Windows.Forms.ListBox();
			this.btnTryAdvQuery = new System.Windows.Forms.Button();
			this.btnMap = new System.Windows.Forms.Button();
			this.gbSource = new System.Windows.Forms.GroupBox();
			this.gbAttributes = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnClearAttribute = new System.Windows.Forms.Button();
			this.btnAutoSetAttribute = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.lbAttributes = new System.Windows.Forms.ListBox();
			this.panel6 = new System.Windows.Forms.Panel();
			this.panel7 = new System.Windows.Forms.Panel();
			this.lblSymbol = new System.Windows.Forms.Label();
			this.lblCategory = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.tbSymbol = new System.Windows.Forms.TextBox();
			this.tbCategory = new System.Windows.Forms.TextBox();
			this.tbDescription = new System.Windows.Forms.TextBox();
			this.pnlZEControls = new System.Windows.Forms.Panel();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbDenominator = new System.Windows.Forms.ComboBox();
			this.cbNumerator = new System.Windows.Forms.ComboBox();
			this.cbAggregationMethod = new System.Windows.Forms.ComboBox();
			this.lblDenominator = new System.Windows.Forms.Label();
			this.lblNumerator = new System.Windows.Forms.Label();
			this.lblAggregationMethod = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lblCommodityValue = new System.Windows.Forms.Label();
			this.lblDate = new System.Windows.Forms.Label();
			this.lblCommodity = new System.Windows.Forms.Label();
			this.lblDateValue = new System.Windows.Forms.Label();
			this.lblIntervalValue = new System.Windows.Forms.Label();
			this.lblInterval = new System.Windows.Forms.Label();
			this.panel8 = new System.Windows.Forms.Panel();
			this.tvAttributes = new DalleZo.Avalanche.ExtDataKitSuite.TriangleTreeView();
			this.gbSource.SuspendLayout();
			this.gbAttributes.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel6.SuspendLayout();
			this.panel7.SuspendLayout();
			this.pnlZEControls.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.panel8.SuspendLayout();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(146, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Select Report:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbReports
			// 
			this.cbReports.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cbReports.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbReports.Enabled = false;
			this.cbReports.FormattingEnabled = true;
			this.cbReports.Location = new System.Drawing.Point(160, 50);
			this.cbReports.Name = "cbReports";
			this.cbReports.Size = new System.Drawing.Size(500, 21);
			this.cbReports.TabIndex = 6;
			this.cbReports.SelectionChangeCommitted += new System.EventHandler(this.cbReports_SelectionChangeCommitted);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(146, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Select Data Source:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbDataSources
			// 
			this.cbDataSources.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cbDataSources.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDataSources.FormattingEnabled = true;
			this.cbDataSources.Location = new System.Drawing.Point(160, 19);
			this.cbDataSources.Name = "cbDataSources";
			this.cbDataSources.Size = new System.Drawing.Size(500, 21);
			this.cbDataSources.TabIndex = 4;
			this.cbDataSources.SelectionChangeCommitted += new System.EventHandler(this.cbDataSources_SelectionChangeCommitted);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(0, 5);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(115, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "Attributes to set:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(0, 5);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(144, 13);
			this.label6.TabIndex = 33;
			this.label6.Text = "Set Attributes:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(3, 5);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(112, 13);
			this.label5.TabIndex = 29;
			this.label5.Text = "Values:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbAttributeValues
			// 
			this.lbAttributeValues.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbAttributeValues.Enabled = false;
			this.lbAttributeValues.FormattingEnabled = true;
			this.lbAttributeValues.HorizontalScrollbar = true;
			this.lbAttributeValues.Location = new System.Drawing.Point(0, 0);
			this.lbAttributeValues.Name = "lbAttributeValues";
			this.lbAttributeValues.Size = new System.Drawing.Size(201, 176);
			this.lbAttributeValues.TabIndex = 28;
			this.lbAttributeValues.DoubleClick += new System.EventHandler(this.lbAttributeValues_DoubleClick);
			// 
			// btnTryAdvQuery
			// 
			this.btnTryAdvQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnTryAdvQuery.Location = new System.Drawing.Point(738, 457);
			this.btnTryAdvQuery.Name = "btnTryAdvQuery";
			this.btnTryAdvQuery.Size = new System.Drawing.Size(90, 21);
			this.btnTryAdvQuery.TabIndex = 37;
			this.btnTryAdvQuery.Text = "Preview";
			this.btnTryAdvQuery.UseVisualStyleBackColor = true;
			this.btnTryAdvQuery.Click += new System.EventHandler(this.btnTryAdvQuery_Click);
			// 
			// btnMap
			// 
			this.btnMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnMap.Location = new System.Drawing.Point(10, 457);
			this.btnMap.Name = "btnMap";
			this.btnMap.Size = new System.Drawing.Size(75, 23);
			this.btnMap.TabIndex = 38;
			this.btnMap.Text = "Map";
			this.btnMap.UseVisualStyleBackColor = true;
			this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
			// 
			// gbSource
			// 
			this.gbSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.gbSource.Controls.Add(this.cbDataSources);
			this.gbSource.Controls.Add(this.label1);
			this.gbSource.Controls.Add(this.cbReports);
			this.gbSource.Controls.Add(this.label2);
			this.gbSource.Location = new System.Drawing.Point(7, 12);
			this.gbSource.Name = "gbSource";
			this.gbSource.Size = new System.Drawing.Size(821, 86);
			this.gbSource.TabIndex = 40;
			this.gbSource.TabStop = false;
			this.gbSource.Text = "Source";
			// 
			// gbAttributes
			// 
			this.gbAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.gbAttributes.Controls.Add(this.tableLayoutPanel1);
			this.gbAttributes.Location = new System.Drawing.Point(7, 98);
			this.gbAttributes.Name = "gbAttributes";
			this.gbAttributes.Padding = new System.Windows.Forms.Padding(10);
			this.gbAttributes.Size = new System.Drawing.Size(821, 244);
			this.gbAttributes.TabIndex = 41;
			this.gbAttributes.TabStop = false;
			this.gbAttributes.Text = "Attributes";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 4;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.57143F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.57142F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 42.85714F));
			this.tableLayoutPanel1.Controls.Add(this.panel4, 3, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel3, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel5, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel6, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel7, 3, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 23);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(15);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 29F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(801, 211);
			this.tableLayoutPanel1.TabIndex = 40;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.label6);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(492, 3);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(306, 23);
			this.panel4.TabIndex = 3;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.btnClearAttribute);
			this.panel3.Controls.Add(this.btnAutoSetAttribute);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(417, 3);
			this.panel3.Name = "panel3";
			this.tableLayoutPanel1.SetRowSpan(this.panel3, 2);
			this.panel3.Size = new System.Drawing.Size(69, 205);
			this.panel3.TabIndex = 2;
			// 
			// btnClearAttribute
			// 
			this.btnClearAttribute.Enabled = false;
			this.btnClearAttribute.Location = new System.Drawing.Point(0, 100);
			this.btnClearAttribute.Name = "btnClearAttribute";
			this.btnClearAttribute.Size = new System.Drawing.Size(66, 24);
			this.btnClearAttribute.TabIndex = 49;
			this.btnClearAttribute.Text = "<";
			this.btnClearAttribute.UseVisualStyleBackColor = true;
			this.btnClearAttribute.Click += new System.EventHandler(this.btnClearAttribute_Click);
			// 
			// btnAutoSetAttribute
			// 
			this.btnAutoSetAttribute.Enabled = false;
			this.btnAutoSetAttribute.Location = new System.Drawing.Point(0, 71);
			this.btnAutoSetAttribute.Name = "btnAutoSetAttribute";
			this.btnAutoSetAttribute.Size = new System.Drawing.Size(66, 24);
			this.btnAutoSetAttribute.TabIndex = 50;
			this.btnAutoSetAttribute.Text = ">";
			this.btnAutoSetAttribute.UseVisualStyleBackColor = true;
			this.btnAutoSetAttribute.Click += new System.EventHandler(this.btnAutoSetAttribute_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.label5);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(210, 3);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(201, 23);
			this.panel2.TabIndex = 1;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label4);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(3, 3);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(201, 23);
			this.panel1.TabIndex = 0;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.lbAttributes);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(3, 32);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(201, 176);
			this.panel5.TabIndex = 4;
			// 
			// lbAttributes
			// 
			this.lbAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbAttributes.Enabled = false;
			this.lbAttributes.FormattingEnabled = true;
			this.lbAttributes.Location = new System.Drawing.Point(0, 0);
			this.lbAttributes.Name = "lbAttributes";
			this.lbAttributes.Size = new System.Drawing.Size(201, 176);
			this.lbAttributes.TabIndex = 49;
			this.lbAttributes.SelectedIndexChanged += new System.EventHandler(this.lbAttributes_SelectedIndexChanged);
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.lbAttributeValues);
			this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel6.Location = new System.Drawing.Point(210, 32);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(201, 176);
			this.panel6.TabIndex = 5;
			// 
			// panel7
			// 
			this.panel7.Controls.Add(this.tvAttributes);
			this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel7.Location = new System.Drawing.Point(492, 32);
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(306, 176);
			this.panel7.TabIndex = 6;
			// 
			// lblSymbol
			// 
			this.lblSymbol.AutoSize = true;
			this.lblSymbol.Location = new System.Drawing.Point(23, 15);
			this.lblSymbol.Name = "lblSymbol";
			this.lblSymbol.Size = new System.Drawing.Size(72, 13);
			this.lblSymbol.TabIndex = 42;
			this.lblSymbol.Text = "Symbol: ZE@";
			// 
			// lblCategory
			// 
			this.lblCategory.AutoSize = true;
			this.lblCategory.Location = new System.Drawing.Point(41, 41);
			this.lblCategory.Name = "lblCategory";
			this.lblCategory.Size = new System.Drawing.Size(52, 13);
			this.lblCategory.TabIndex = 43;
			this.lblCategory.Text = "Category:";
			// 
			// lblDescription
			// 
			this.lblDescription.AutoSize = true;
			this.lblDescription.Location = new System.Drawing.Point(30, 67);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(63, 13);
			this.lblDescription.TabIndex = 44;
			this.lblDescription.Text = "Description:";
			// 
			// tbSymbol
			// 
			this.tbSymbol.Location = new System.Drawing.Point(97, 12);
			this.tbSymbol.Name = "tbSymbol";
			this.tbSymbol.Size = new System.Drawing.Size(263, 20);
			this.tbSymbol.TabIndex = 45;
			// 
			// tbCategory
			// 
			this.tbCategory.Location = new System.Drawing.Point(97, 38);
			this.tbCategory.Name = "tbCategory";
			this.tbCategory.Size = new System.Drawing.Size(263, 20);
			this.tbCategory.TabIndex = 46;
			// 
			// tbDescription
			// 
			this.tbDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tbDescription.Location = new System.Drawing.Point(97, 64);
			this.tbDescription.Name = "tbDescription";
			this.tbDescription.Size = new System.Drawing.Size(695, 20);
			this.tbDescription.TabIndex = 47;
			// 
			// pnlZEControls
			// 
			this.pnlZEControls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlZEControls.Controls.Add(this.tableLayoutPanel3);
			this.pnlZEControls.Controls.Add(this.gbSource);
			this.pnlZEControls.Controls.Add(this.gbAttributes);
			this.pnlZEControls.Controls.Add(this.btnTryAdvQuery);
			this.pnlZEControls.Controls.Add(this.btnMap);
			this.pnlZEControls.Location = new System.Drawing.Point(10, 97);
			this.pnlZEControls.Name = "pnlZEControls";
			this.pnlZEControls.Size = new System.Drawing.Size(831, 487);
			this.pnlZEControls.TabIndex = 48;
			this.pnlZEControls.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlZEControls_Paint);
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel3.ColumnCount = 2;
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel3.Controls.Add(this.groupBox1, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.groupBox2, 1, 0);
			this.tableLayoutPanel3.Location = new System.Drawing.Point(4, 345);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 1;
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49.24242F));
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.75758F));
			this.tableLayoutPanel3.Size = new System.Drawing.Size(829, 106);
			this.tableLayoutPanel3.TabIndex = 49;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cbDenominator);
			this.groupBox1.Controls.Add(this.cbNumerator);
			this.groupBox1.Controls.Add(this.cbAggregationMethod);
			this.groupBox1.Controls.Add(this.lblDenominator);
			this.groupBox1.Controls.Add(this.lblNumerator);
			this.groupBox1.Controls.Add(this.lblAggregationMethod);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(408, 100);
			this.groupBox1.TabIndex = 48;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Options";
			// 
			// cbDenominator
			// 
			this.cbDenominator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cbDenominator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDenominator.FormattingEnabled = true;
			this.cbDenominator.Location = new System.Drawing.Point(119, 68);
			this.cbDenominator.Name = "cbDenominator";
			this.cbDenominator.Size = new System.Drawing.Size(283, 21);
			this.cbDenominator.TabIndex = 5;
			this.cbDenominator.SelectionChangeCommitted += new System.EventHandler(this.cbDenominator_SelectionChangeCommitted);
			// 
			// cbNumerator
			// 
			this.cbNumerator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cbNumerator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNumerator.FormattingEnabled = true;
			this.cbNumerator.Location = new System.Drawing.Point(119, 42);
			this.cbNumerator.Name = "cbNumerator";
			this.cbNumerator.Size = new System.Drawing.Size(283, 21);
			this.cbNumerator.TabIndex = 4;
			this.cbNumerator.SelectionChangeCommitted += new System.EventHandler(this.cbNumerator_SelectionChangeCommitted);
			// 
			// cbAggregationMethod
			// 
			this.cbAggregationMethod.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cbAggregationMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAggregationMethod.FormattingEnabled = true;
			this.cbAggregationMethod.Location = new System.Drawing.Point(119, 16);
			this.cbAggregationMethod.Name = "cbAggregationMethod";
			this.cbAggregationMethod.Size = new System.Drawing.Size(283, 21);
			this.cbAggregationMethod.TabIndex = 3;
			this.cbAggregationMethod.SelectionChangeCommitted += new System.EventHandler(this.cbAggregationMethod_SelectionChangeCommitted);
			// 
			// lblDenominator
			// 
			this.lblDenominator.AutoSize = true;
			this.lblDenominator.Location = new System.Drawing.Point(43, 71);
			this.lblDenominator.Name = "lblDenominator";
			this.lblDenominator.Size = new System.Drawing.Size(70, 13);
			this.lblDenominator.TabIndex = 2;
			this.lblDenominator.Text = "Denominator:";
			// 
			// lblNumerator
			// 
			this.lblNumerator.AutoSize = true;
			this.lblNumerator.Location = new System.Drawing.Point(54, 45);
			this.lblNumerator.Name = "lblNumerator";
			this.lblNumerator.Size = new System.Drawing.Size(59, 13);
			this.lblNumerator.TabIndex = 1;
			this.lblNumerator.Text = "Numerator:";
			// 
			// lblAggregationMethod
			// 
			this.lblAggregationMethod.AutoSize = true;
			this.lblAggregationMethod.Location = new System.Drawing.Point(7, 19);
			this.lblAggregationMethod.Name = "lblAggregationMethod";
			this.lblAggregationMethod.Size = new System.Drawing.Size(106, 13);
			this.lblAggregationMethod.TabIndex = 0;
			this.lblAggregationMethod.Text = "Aggregation Method:";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.lblCommodityValue);
			this.groupBox2.Controls.Add(this.lblDate);
			this.groupBox2.Controls.Add(this.lblCommodity);
			this.groupBox2.Controls.Add(this.lblDateValue);
			this.groupBox2.Controls.Add(this.lblIntervalValue);
			this.groupBox2.Controls.Add(this.lblInterval);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(417, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(409, 100);
			this.groupBox2.TabIndex = 49;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Information";
			// 
			// lblCommodityValue
			// 
			this.lblCommodityValue.AutoSize = true;
			this.lblCommodityValue.Location = new System.Drawing.Point(90, 71);
			this.lblCommodityValue.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblCommodityValue.Name = "lblCommodityValue";
			this.lblCommodityValue.Size = new System.Drawing.Size(26, 13);
			this.lblCommodityValue.TabIndex = 47;
			this.lblCommodityValue.Text = "Gas";
			this.lblCommodityValue.Visible = false;
			// 
			// lblDate
			// 
			this.lblDate.AutoSize = true;
			this.lblDate.Location = new System.Drawing.Point(11, 19);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new System.Drawing.Size(76, 13);
			this.lblDate.TabIndex = 42;
			this.lblDate.Text = "Available from:";
			// 
			// lblCommodity
			// 
			this.lblCommodity.AutoSize = true;
			this.lblCommodity.Location = new System.Drawing.Point(26, 71);
			this.lblCommodity.Name = "lblCommodity";
			this.lblCommodity.Size = new System.Drawing.Size(61, 13);
			this.lblCommodity.TabIndex = 46;
			this.lblCommodity.Text = "Commodity:";
			// 
			// lblDateValue
			// 
			this.lblDateValue.AutoSize = true;
			this.lblDateValue.Location = new System.Drawing.Point(90, 19);
			this.lblDateValue.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblDateValue.Name = "lblDateValue";
			this.lblDateValue.Size = new System.Drawing.Size(120, 13);
			this.lblDateValue.TabIndex = 43;
			this.lblDateValue.Text = "[1/1/2013 - 10/7/2013]";
			this.lblDateValue.Visible = false;
			// 
			// lblIntervalValue
			// 
			this.lblIntervalValue.AutoSize = true;
			this.lblIntervalValue.Location = new System.Drawing.Point(90, 45);
			this.lblIntervalValue.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblIntervalValue.Name = "lblIntervalValue";
			this.lblIntervalValue.Size = new System.Drawing.Size(30, 13);
			this.lblIntervalValue.TabIndex = 45;
			this.lblIntervalValue.Text = "Daily";
			this.lblIntervalValue.Visible = false;
			// 
			// lblInterval
			// 
			this.lblInterval.AutoSize = true;
			this.lblInterval.Location = new System.Drawing.Point(6, 45);
			this.lblInterval.Name = "lblInterval";
			this.lblInterval.Size = new System.Drawing.Size(81, 13);
			this.lblInterval.TabIndex = 44;
			this.lblInterval.Text = "Source interval:";
			// 
			// panel8
			// 
			this.panel8.Controls.Add(this.lblSymbol);
			this.panel8.Controls.Add(this.pnlZEControls);
			this.panel8.Controls.Add(this.lblCategory);
			this.panel8.Controls.Add(this.tbDescription);
			this.panel8.Controls.Add(this.lblDescription);
			this.panel8.Controls.Add(this.tbCategory);
			this.panel8.Controls.Add(this.tbSymbol);
			this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel8.Location = new System.Drawing.Point(0, 0);
			this.panel8.Name = "panel8";
			this.panel8.Size = new System.Drawing.Size(860, 587);
			this.panel8.TabIndex = 49;
			// 
			// tvAttributes
			// 
			this.tvAttributes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvAttributes.Location = new System.Drawing.Point(0, 0);
			this.tvAttributes.Name = "tvAttributes";
			this.tvAttributes.ShowLines = false;
			this.tvAttributes.Size = new System.Drawing.Size(306, 176);
			this.tvAttributes.TabIndex = 39;
			// 
			// ZEDataSelectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel8);
			this.Name = "ZEDataSelectionControl";
			this.Size = new System.Drawing.Size(860, 587);
			this.gbSource.ResumeLayout(false);
			this.gbAttributes.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.pnlZEControls.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.panel8.ResumeLayout(false);
			this.panel8.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbReports;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbDataSources;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ListBox lbAttributeValues;
		private System.Windows.Forms.Button btnTryAdvQuery;
		private System.Windows.Forms.Button btnMap;
		private TriangleTreeView tvAttributes;
		private System.Windows.Forms.GroupBox gbSource;
		private System.Windows.Forms.GroupBox gbAttributes;
		private System.Windows.Forms.Label lblSymbol;
		private System.Windows.Forms.Label lblCategory;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.TextBox tbSymbol;
		private System.Windows.Forms.TextBox tbCategory;
		private System.Windows.Forms.TextBox tbDescription;
		private System.Windows.Forms.Panel pnlZEControls;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnClearAttribute;
		private System.Windows.Forms.Button btnAutoSetAttribute;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.ListBox lbAttributes;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.Label lblInterval;
		private System.Windows.Forms.Label lblDateValue;
		private System.Windows.Forms.Label lblDate;
		private System.Windows.Forms.Label lblCommodity;
		private System.Windows.Forms.Label lblIntervalValue;
		private System.Windows.Forms.Label lblCommodityValue;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblDenominator;
		private System.Windows.Forms.Label lblNumerator;
		private System.Windows.Forms.Label lblAggregationMethod;
		private System.Windows.Forms.ComboBox cbDenominator;
		private System.Windows.Forms.ComboBox cbNumerator;
		private System.Windows.Forms.ComboBox cbAggregationMethod;
	}
}
