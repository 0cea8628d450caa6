/*
 * Lets the user pick, for each observation mapping, the record field that should receive it. The
 * private constructor reads the record fields from the Kit context of the undo buffer and groups
 * their names by needed type, with numeric and Price types folded into double. The public
 * constructor shows the given mappings in the grid. Choosing a row refills the combo box with the
 * sorted names that match that observation's needed type, and Map writes the chosen name into the
 * mapping's FieldName. OK closes with DialogResult.OK, after which the caller reads
 * ObservationMapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ObservationMappingForm : Form
    {
        private IContainer components;
        private Label label1;
        private ContextMenuStrip contextMenuStrip1;
        private Button btnOK;
        private Button btnCancel;
        private Label lblObservation;
        private ComboBox cbDesiredFields;
        private DataGridView dgvObservations;
        private Button btnMap;
        private DataGridViewTextBoxColumn dgvtbcObservation;
        private DataGridViewTextBoxColumn dgvtbcTargetField;

        /// <summary>
        /// Keyed by the result of GetNeededType, never by a raw numeric or Price type, so every
        /// lookup must also pass its type through GetNeededType.
        /// </summary>
        protected Dictionary<Type, List<String>> myFields;

        /// <summary>
        /// Wraps the list given to the public constructor rather than copying it, so FieldName
        /// edits made here change the caller's own mapping objects.
        /// </summary>
        protected BindingList<ZEObservationMapping> myObservationMappings;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            label1 = new Label();
            contextMenuStrip1 = new ContextMenuStrip(components);
            btnOK = new Button();
            btnCancel = new Button();
            lblObservation = new Label();
            cbDesiredFields = new ComboBox();
            dgvObservations = new DataGridView();
            dgvtbcObservation = new DataGridViewTextBoxColumn();
            dgvtbcTargetField = new DataGridViewTextBoxColumn();
            btnMap = new Button();
            ((System.ComponentModel.ISupportInitialize)dgvObservations).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(299, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(71, 13);
            label1.TabIndex = 2;
            label1.Text = "Desired Field:";
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // btnOK
            // 
            btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnOK.Location = new System.Drawing.Point(344, 275);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 7;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(425, 275);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 6;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblObservation
            // 
            lblObservation.AutoSize = true;
            lblObservation.Location = new System.Drawing.Point(12, 12);
            lblObservation.Name = "lblObservation";
            lblObservation.Size = new System.Drawing.Size(72, 13);
            lblObservation.TabIndex = 8;
            lblObservation.Text = "Observations:";
            // 
            // cbDesiredFields
            // 
            cbDesiredFields.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            cbDesiredFields.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDesiredFields.FormattingEnabled = true;
            cbDesiredFields.Location = new System.Drawing.Point(302, 31);
            cbDesiredFields.Name = "cbDesiredFields";
            cbDesiredFields.Size = new System.Drawing.Size(196, 21);
            cbDesiredFields.Sorted = false;
            cbDesiredFields.TabIndex = 9;
            // 
            // dgvObservations
            // 
            dgvObservations.AllowUserToAddRows = false;
            dgvObservations.AllowUserToDeleteRows = false;
            dgvObservations.AllowUserToResizeRows = false;
            dgvObservations.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            dgvObservations.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvObservations.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvObservations.Columns.AddRange(new DataGridViewColumn[] {
            dgvtbcObservation,
            dgvtbcTargetField});
            dgvObservations.Location = new System.Drawing.Point(15, 31);
            dgvObservations.MultiSelect = false;
            dgvObservations.Name = "dgvObservations";
            dgvObservations.RowHeadersVisible = false;
            dgvObservations.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvObservations.Size = new System.Drawing.Size(262, 229);
            dgvObservations.TabIndex = 10;
            dgvObservations.SelectionChanged += new EventHandler(dgvObservations_SelectionChanged);
            // 
            // dgvtbcObservation
            // 
            dgvtbcObservation.DataPropertyName = "DisplayObservation";
            dgvtbcObservation.FillWeight = 140F;
            dgvtbcObservation.HeaderText = "Observation";
            dgvtbcObservation.Name = "dgvtbcObservation";
            // 
            // dgvtbcTargetField
            // 
            dgvtbcTargetField.DataPropertyName = "DisplayField";
            dgvtbcTargetField.FillWeight = 140F;
            dgvtbcTargetField.HeaderText = "Desired Field";
            dgvtbcTargetField.Name = "dgvtbcTargetField";
            // 
            // btnMap
            // 
            btnMap.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            btnMap.Location = new System.Drawing.Point(423, 58);
            btnMap.Name = "btnMap";
            btnMap.Size = new System.Drawing.Size(75, 23);
            btnMap.TabIndex = 11;
            btnMap.Text = "Map";
            btnMap.UseVisualStyleBackColor = true;
            btnMap.Click += new EventHandler(btnMap_Click);
            // 
            // ObservationMappingForm
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(512, 310);
            Controls.Add(btnMap);
            Controls.Add(dgvObservations);
            Controls.Add(cbDesiredFields);
            Controls.Add(lblObservation);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            Controls.Add(label1);
            Name = "ObservationMappingForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Observation Mapping";
            ((System.ComponentModel.ISupportInitialize)dgvObservations).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Chained from the public constructor, so the field map is built before the grid is bound
        /// and before SelectionChanged, which reads it, can run.
        /// </summary>
        private ObservationMappingForm()
        {
            InitializeComponent();
            // Only the two designer columns should show, bound to DisplayObservation and
            // DisplayField. This must be set before DataSource is assigned in the public
            // constructor.
            dgvObservations.AutoGenerateColumns = false;

            //context browser needs to know all the available observation fields
            RecordFacet records = UndoBuffer.Get.GetImbuedContext()[typeof(Kit)] as RecordFacet;
            RecordField[] fields = records.GetFields();
            // Builds, once per dialog, a map from each needed type to the names of record fields
            // of that type.
            myFields = new Dictionary<Type, List<string>>();
            foreach (var field in fields)
            {
                Type t = GetNeededType(field.FieldType);

                List<String> tFields;
                // The first field of a needed type creates its list, and later fields of that type
                // append to the same list.
                if (!myFields.TryGetValue(t, out tFields))
                {
                    tFields = new List<string>();
                    myFields.Add(t, tFields);
                }

                tFields.Add(field.Name);
            }
        }

        /// <summary>
        /// Collapses every numeric type and Price to double, so all of them share one list of field
        /// names. For example, an int field and a Price field both end up under double, while a
        /// string field stays under string.
        /// </summary>
        private Type GetNeededType(Type type)
        {
            if (MiscHelper.IsNumericType(type) || type.Equals(typeof(Price)))
            {
                return typeof(double);
            }

            return type;
        }
    
        public List<ZEObservationMapping> ObservationMapping
        {
            get
            {
                // Each call returns a new list holding the current mappings.
                return myObservationMappings.ToList();
            }
        }

        public ObservationMappingForm(List<ZEObservationMapping> observationMappings) : this()
        {
            myObservationMappings = new BindingList<ZEObservationMapping>(observationMappings);
            myObservationMappings.RaiseListChangedEvents = true;
            //these are the observations that we have the capability to deal with
            dgvObservations.DataSource = myObservationMappings;

            // With no selected row, for example when the list is empty, mapping stays disabled.
            btnMap.Enabled = cbDesiredFields.Enabled = (SelectedMapping != null);
        }

        /// <summary>
        /// Returns the mapping bound to the first selected row, or null when no row is selected.
        /// MultiSelect is off, so at most one row can be selected.
        /// </summary>
        protected ZEObservationMapping SelectedMapping
        {
            get
            {
                if (dgvObservations.SelectedRows.Count == 0)
                {
                    return null;
                }
                // OfType skips rows whose bound item is not a ZEObservationMapping, and in that
                // case the result is null as well.
                return dgvObservations.SelectedRows.OfType<DataGridViewRow>().Select(d => d.DataBoundItem).OfType<ZEObservationMapping>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Only reachable with a row selected, because the button is disabled whenever
        /// SelectedMapping is null.
        /// </summary>
        private void btnMap_Click(object sender, EventArgs e)
        {
            // The cast yields null when the combo box has no selected item, and that null then
            // clears the mapping's FieldName.
            SelectedMapping.FieldName = (String)cbDesiredFields.SelectedItem;
        }


        private void dgvObservations_SelectionChanged(object sender, EventArgs e)
        {
            if (SelectedMapping != null)
            {
                //changed the selected observation to another one
                //we need to see what the context browser has to offer in this situation
                List<String> vals;
                // Looks up the observation's needed type, so only fields whose needed type equals it
                // are offered.
                if (myFields.TryGetValue(GetNeededType(SelectedMapping.Observation.ObservationType), out vals))
                {
                    // Sorting a copy leaves the lists in myFields in record-field order.
                    cbDesiredFields.DataSource = vals.OrderBy(v => v).ToList();
                    // Preselects the mapping's current field, so pressing Map without choosing
                    // anything keeps it.
                    cbDesiredFields.SelectedItem = SelectedMapping.FieldName;
                }
            }
            // When the selection becomes empty, both controls turn off, but the combo box keeps
            // its last list.
            btnMap.Enabled = cbDesiredFields.Enabled = (SelectedMapping != null);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The OK button sets no DialogResult of its own, so it is set here to close the dialog
            // with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
