using System.ComponentModel;
using System.Reflection;

namespace DalleZo.Windows.Forms.Utility.Tree.NodeControls
{
	/// <summary>
	/// A node control that shows a property of the node's model object, named by
	/// DataPropertyName.
	/// </summary>
	public abstract class BindableControl : NodeControl
	{
		private string _propertyName = string.Empty;

		[DefaultValue("")]
		public string DataPropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value ?? string.Empty; }
		}

		/// <summary>
		/// The property's value, or null when the model object has no such readable property.
		/// </summary>
		public virtual object GetValue(TreeNodeAdv node)
		{
			PropertyInfo property = GetProperty(node);
			if (property == null || !property.CanRead)
				return null;
			return property.GetValue(node.Tag, null);
		}

		/// <summary>
		/// Sets the property; a model object without such a writable property is left as it is.
		/// </summary>
		public virtual void SetValue(TreeNodeAdv node, object value)
		{
			PropertyInfo property = GetProperty(node);
			if (property != null && property.CanWrite)
				property.SetValue(node.Tag, value, null);
		}

		/// <summary>
		/// The type of the bound property, or null.
		/// </summary>
		protected System.Type GetPropertyType(TreeNodeAdv node)
		{
			PropertyInfo property = GetProperty(node);
			return (property == null) ? null : property.PropertyType;
		}

		private PropertyInfo GetProperty(TreeNodeAdv node)
		{
			if (node == null || node.Tag == null || _propertyName.Length == 0)
				return null;
			return node.Tag.GetType().GetProperty(_propertyName,
				BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
		}
	}
}
