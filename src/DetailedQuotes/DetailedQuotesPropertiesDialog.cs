using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.DynamicPropertyDialogs;
using UtilityLibrary.Old;

namespace DetailedQuotes
{
	/// <summary>
	/// The detailed quotes display settings: one row for each setting of DetailedQuotesProperties
	/// (fonts, colours, what is shown, orientation, chart bars, change colouring). OK applies them
	/// to the window it was opened from, "Apply to" to every detailed quotes window of a chosen
	/// level; both go through ApplyTo, with the default check box asking to change the settings of
	/// new windows too.
	/// </summary>
	public class DetailedQuotesPropertiesDialog : AutoLayoutDialog
	{
		public delegate void ApplyToHandler(AvalancheEnvironmentForms env, DetailedQuotesProperties newcp, bool isChangeDefaultChecked);

		public ApplyToHandler ApplyTo;

		private DetailedQuotesForm myForm;
		private DetailedQuotesProperties myProperties;
		private List<MemberInfo> myMembers = new List<MemberInfo>();
		private List<Control> myEditors = new List<Control>();
		private Hashtable myMenuToEnvMap = new Hashtable();
		private PopupButton btnApplyTo = new PopupButton();

		public DetailedQuotesPropertiesDialog(DetailedQuotesForm form)
		{
			myForm = form;
			Caption = "Detailed Quotes Display Settings";
			UseDefaultCheckbox("Use these settings for new windows");
			List<string> prompts = new List<string>();
			List<MemberInfo> members = new List<MemberInfo>();
			members.AddRange(typeof(DetailedQuotesProperties).GetFields(BindingFlags.Public | BindingFlags.Instance));
			foreach (PropertyInfo property in typeof(DetailedQuotesProperties).GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
					members.Add(property);
			}
			foreach (MemberInfo member in members)
			{
				Control editor = createEditor(memberType(member));
				if (editor == null)
					continue;
				myMembers.Add(member);
				myEditors.Add(editor);
				prompts.Add(Regex.Replace(member.Name, "(?<=[a-z])(?=[A-Z])", " "));
			}

			btnApplyTo.Text = "Apply";
			ArrayList items = new ArrayList();
			for (AvalancheEnvironmentForms env = form.AvalancheEnvironment as AvalancheEnvironmentForms; env != null; env = env.ParentEnvironment)
			{
				MenuItem item = new MenuItem("Apply Settings To " + env.AvalancheEnvironmentName, new EventHandler(OnApplyTo));
				myMenuToEnvMap.Add(item, env);
				items.Add(item);
			}
			btnApplyTo.PopupItems = (MenuItem[])items.ToArray(typeof(MenuItem));
			btnApplyTo.Enabled = items.Count > 0;
			btnApplyTo.Click += new EventHandler(OnApply);
			prompts.Add("Apply to");
			List<Control> controls = new List<Control>(myEditors);
			controls.Add(btnApplyTo);
			SetControls(prompts.ToArray(), controls.ToArray());
		}

		/// <summary>
		/// Shows the settings of properties; the object itself is not changed.
		/// </summary>
		public void SetData(DetailedQuotesProperties properties)
		{
			myProperties = properties.Clone();
			for (int i = 0; i < myMembers.Count; i++)
				setEditorValue(myEditors[i], getValue(myMembers[i], myProperties));
		}

		/// <summary>
		/// A copy of the properties handed in, with the dialog's settings.
		/// </summary>
		public DetailedQuotesProperties GetData()
		{
			DetailedQuotesProperties result = myProperties.Clone();
			for (int i = 0; i < myMembers.Count; i++)
			{
				object value = getEditorValue(myEditors[i], memberType(myMembers[i]));
				if (value != null)
					setValue(myMembers[i], result, value);
			}
			return result;
		}

		private static Type memberType(MemberInfo member)
		{
			return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
		}

		private static object getValue(MemberInfo member, object target)
		{
			return member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target, null);
		}

		private static void setValue(MemberInfo member, object target, object value)
		{
			if (member is FieldInfo)
				((FieldInfo)member).SetValue(target, value);
			else
				((PropertyInfo)member).SetValue(target, value, null);
		}

		private static Control createEditor(Type type)
		{
			if (type == typeof(Color))
				return new EnhancedColorPicker();
			if (type == typeof(Font))
				return new FontPickerControl();
			if (type == typeof(bool))
				return new CheckBox();
			if (type == typeof(int))
			{
				NumericUpDown upDown = new NumericUpDown();
				upDown.Maximum = 10000;
				return upDown;
			}
			if (type.IsEnum)
			{
				ComboBox combo = new ComboBox();
				combo.DropDownStyle = ComboBoxStyle.DropDownList;
				combo.Items.AddRange(new ArrayList(Enum.GetValues(type)).ToArray());
				return combo;
			}
			return null;
		}

		private static void setEditorValue(Control editor, object value)
		{
			if (editor is EnhancedColorPicker)
				((EnhancedColorPicker)editor).Color = (Color)value;
			else if (editor is FontPickerControl)
				((FontPickerControl)editor).SelectedFont = (Font)value;
			else if (editor is CheckBox)
				((CheckBox)editor).Checked = (bool)value;
			else if (editor is NumericUpDown)
			{
				NumericUpDown upDown = (NumericUpDown)editor;
				upDown.Value = Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, (int)value));
			}
			else if (editor is ComboBox)
				((ComboBox)editor).SelectedItem = value;
		}

		private static object getEditorValue(Control editor, Type type)
		{
			if (editor is EnhancedColorPicker)
				return ((EnhancedColorPicker)editor).Color;
			if (editor is FontPickerControl)
				return ((FontPickerControl)editor).SelectedFont;
			if (editor is CheckBox)
				return ((CheckBox)editor).Checked;
			if (editor is NumericUpDown)
				return (int)((NumericUpDown)editor).Value;
			if (editor is ComboBox)
				return ((ComboBox)editor).SelectedItem;
			return null;
		}

		protected override void OnClosed(EventArgs e)
		{
			if (DialogResult == DialogResult.OK && ApplyTo != null)
				ApplyTo(new WindowEnvironment(myForm), GetData(), DefaultChecked);
			base.OnClosed(e);
		}

		private void OnApply(object sender, EventArgs e)
		{
			MenuItem[] items = btnApplyTo.PopupItems;
			if (items.Length > 0)
				OnApplyTo(items[0], e);
		}

		private void OnApplyTo(object sender, EventArgs e)
		{
			AvalancheEnvironmentForms env = (AvalancheEnvironmentForms)myMenuToEnvMap[sender];
			if (env != null && ApplyTo != null)
				ApplyTo(env, GetData(), DefaultChecked);
		}

		/// <summary>
		/// The window the dialog was opened from, as the lowest level settings apply to.
		/// </summary>
		private class WindowEnvironment : AvalancheEnvironmentForms
		{
			private AvalancheForm myForm;

			public WindowEnvironment(AvalancheForm form)
			{
				myForm = form;
			}

			public AvalancheEnvironmentForms ParentEnvironment
			{
				get { return myForm.AvalancheEnvironment as AvalancheEnvironmentForms; }
			}

			public string AvalancheEnvironmentName
			{
				get { return "This Window"; }
			}

			public AvalancheForm[] FormSet
			{
				get { return new AvalancheForm[] { myForm }; }
			}

			public AvalancheForm[] ActiveFormSet
			{
				get { return FormSet; }
			}
		}
	}
}
