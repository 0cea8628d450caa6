/*
 * Shows a chart-properties object in a property grid so it can be edited on a dialog.
 * SetProperties clones the caller's properties into myProperties and binds the grid to a
 * StructView over that same object; the grid writes edits into it by reflection, and GetProperties
 * returns a fresh clone. InitializeLayout builds the controls and is static, so other dialogs can
 * share the layout.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Edits the display properties of an option source chart: colours, grid, titles and fonts.
	/// Apply hands the edited properties to the chart at once; "Change default" makes them the
	/// properties of new charts.
	/// </summary>
	public class ChartsPropertiesDialog : Form
	{
		public Button btnApply;
		public CheckBox cbChangeDefault;
		private PropertyGrid myGrid;
		/// <summary>
		/// Held as object so the grid's StructView and GetProperties act on one shared instance,
		/// which is boxed if the type is a value type. The grid is not bound to this default until
		/// SetProperties runs.
		/// </summary>
		private object myProperties = ChartProperties.CreateDefault();

		public ChartsPropertiesDialog()
		{
			Text = "Chart Display Settings";
			InitializeLayout(this, out myGrid, out btnApply, out cbChangeDefault);
		}

		public void SetProperties(ChartProperties properties)
		{
			// Cloning keeps grid edits away from the caller's instance until it reads them back
			// through GetProperties.
			myProperties = properties.Clone();
			myGrid.SelectedObject = new StructView(myProperties);
		}

		/// <summary>
		/// A copy of the edited properties; the caller disposes it.
		/// </summary>
		public ChartProperties GetProperties()
		{
			// Cloning again means later edits in the grid never change an already returned copy.
			return ((ChartProperties)myProperties).Clone();
		}

		/// <summary>
		/// Lays out a properties dialog: the property grid, "Change default", and OK, Cancel and
		/// Apply buttons placed directly on the form.
		/// </summary>
		internal static void InitializeLayout(Form form, out PropertyGrid grid, out Button apply, out CheckBox changeDefault)
		{
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = false;
			form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			// With the default button width of 75, OK spans 112–187, Cancel 194–269 and Apply
			// 276–351, all inside the 360-wide client area.
			form.ClientSize = new Size(360, 440);

			grid = new PropertyGrid();
			grid.Location = new Point(8, 8);
			grid.Size = new Size(344, 360);
			grid.ToolbarVisible = false;
			form.Controls.Add(grid);

			changeDefault = new CheckBox();
			changeDefault.Text = "Change default";
			changeDefault.Location = new Point(8, 376);
			changeDefault.Size = new Size(200, 20);
			form.Controls.Add(changeDefault);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(112, 404);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(194, 404);
			apply = new Button();
			apply.Text = "Apply";
			// Apply has no DialogResult, so clicking it keeps the dialog open; its effect comes
			// only from handlers attached through the public btnApply.
			apply.Location = new Point(276, 404);
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.Controls.Add(apply);
			// Enter triggers OK and Escape triggers Cancel.
			form.AcceptButton = ok;
			form.CancelButton = cancel;
		}

		/// <summary>
		/// Shows the public fields and the settable properties of a boxed properties struct in a
		/// property grid; edits are written into the box.
		/// </summary>
		internal class StructView : ICustomTypeDescriptor
		{
			private object myTarget;

			public StructView(object target)
			{
				myTarget = target;
			}

			public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				ArrayList list = new ArrayList();
				// Public instance fields are listed before properties; only readable, writable,
				// non-indexed properties are added, since an editable grid row needs both get and
				// set.
				foreach (FieldInfo field in myTarget.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
					list.Add(new MemberDescriptor(field, field.FieldType));
				foreach (PropertyInfo property in myTarget.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
						list.Add(new MemberDescriptor(property, property.PropertyType));
				// PropertyDescriptorCollection needs a typed array, so the ArrayList is converted
				// first.
				return new PropertyDescriptorCollection((PropertyDescriptor[])list.ToArray(typeof(PropertyDescriptor)));
			}

			public PropertyDescriptorCollection GetProperties() { return GetProperties(null); }
			public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
			public string GetClassName() { return myTarget.GetType().Name; }
			public string GetComponentName() { return null; }
			public TypeConverter GetConverter() { return new TypeConverter(); }
			public EventDescriptor GetDefaultEvent() { return null; }
			public PropertyDescriptor GetDefaultProperty() { return null; }
			public object GetEditor(Type editorBaseType) { return null; }
			public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
			public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
			/// <summary>
			/// Returning this makes the grid pass the StructView as the component, and
			/// MemberDescriptor unwraps myTarget from it.
			/// </summary>
			public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

			private class MemberDescriptor : PropertyDescriptor
			{
				private MemberInfo myMember;
				private Type myType;

				/// <summary>
				/// No attributes are passed, so the grid shows bare member names with no category
				/// or description.
				/// </summary>
				public MemberDescriptor(MemberInfo member, Type type) : base(member.Name, null)
				{
					myMember = member;
					myType = type;
				}

				public override Type ComponentType { get { return typeof(StructView); } }
				public override bool IsReadOnly { get { return false; } }
				public override Type PropertyType { get { return myType; } }
				public override bool CanResetValue(object component) { return false; }
				public override void ResetValue(object component) { }
				public override bool ShouldSerializeValue(object component) { return false; }

				public override object GetValue(object component)
				{
					object target = ((StructView)component).myTarget;
					FieldInfo field = myMember as FieldInfo;
					// A member is either a FieldInfo or a PropertyInfo, because GetProperties
					// builds descriptors only from those two.
					return field != null ? field.GetValue(target) : ((PropertyInfo)myMember).GetValue(target, null);
				}

				public override void SetValue(object component, object value)
				{
					object target = ((StructView)component).myTarget;
					FieldInfo field = myMember as FieldInfo;
					if (field != null)
						field.SetValue(target, value);
					else
						((PropertyInfo)myMember).SetValue(target, value, null);
					// Raises the value-changed notification so listeners on this descriptor learn
					// of the edit.
					OnValueChanged(component, EventArgs.Empty);
				}
			}
		}
	}
}
