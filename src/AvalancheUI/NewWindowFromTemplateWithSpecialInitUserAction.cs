using System;
using System.Drawing;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;

namespace AvalancheUI
{
	/// <summary>
	/// New window from a template for AvalancheFormFactory.Create: after its default
	/// initialisation the new form is handed to the caller's action, e.g. to load a symbol.
	/// </summary>
	[Serializable()]
	public class NewWindowFromTemplateWithSpecialInitUserAction : NewWindowFromTemplateUserAction
	{
		AvalancheFormFactory.FormAction myOnFormCreated;

		public NewWindowFromTemplateWithSpecialInitUserAction(Workspace workspace, FormTemplate template, Kit kit, AvalancheFormFactory.FormAction onFormCreated, string actionName, Rectangle windowBounds)
			: base(workspace, template, kit, actionName, Rectangle.Empty, windowBounds)
		{
			myOnFormCreated = onFormCreated;
		}

		protected override void InitializeForm(AvalancheForm form)
		{
			base.InitializeForm(form);
			if (myOnFormCreated != null)
				myOnFormCreated.Do(form);
		}
	}
}
