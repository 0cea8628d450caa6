using System;

namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Names, at assembly level, a form template type that the plug-in assembly provides.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class CreateFormTemplateDelegateAttribute : Attribute
	{
		private Type myTemplateType;

		public CreateFormTemplateDelegateAttribute(Type templateType)
		{
			myTemplateType = templateType;
		}

		public Type TemplateType
		{
			get { return myTemplateType; }
		}
	}
}
