using System;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable creation of a new window from a form template: the template makes the form, the
	/// window goes on the workspace within the MDI client area and is activated. The template is
	/// kept by moniker, so the action can be stored with the undo history.
	/// </summary>
	[Serializable()]
	public class NewWindowFromTemplateUserAction : UserAction
	{
		[SerializeReferenceOnly()]
		Workspace myWorkspace;
		string myTemplateMoniker;
		[AppDomainLifetime()]
		Kit myKit;
		string myActionName;
		Rectangle myMdiClientBounds;
		Rectangle myWindowBounds;

		public NewWindowFromTemplateUserAction(Workspace workspace, FormTemplate template, Kit kit, string actionName, Rectangle mdiClientBounds, Rectangle windowBounds)
		{
			Param.NotNull(workspace, template);
			myWorkspace = workspace;
			myTemplateMoniker = template.Moniker;
			myKit = kit;
			myActionName = actionName;
			myMdiClientBounds = mdiClientBounds;
			myWindowBounds = windowBounds;
		}

		public string GetActionName()
		{
			return myActionName;
		}

		/// <summary>
		/// A template that is gone or makes no form (having told the user why, as the weather map
		/// does before its map list arrives) creates nothing, and nothing is recorded. The menu
		/// asks the template's CanCreateForm before this runs, so it is not asked again here.
		/// </summary>
		public UndoAction PerformUserAction()
		{
			FormTemplate template = PlugInManager.Instance.FindFormTemplate(myTemplateMoniker);
			if (template == null)
				return null;
			AvalancheForm form = template.NewForm(myKit);
			if (form == null)
				return null;
			if (form.Template == null)
				form.Template = template;
			// A form designed with a fixed border (a dialog such as the VWAP calculator) keeps its
			// designed size.
			Rectangle bounds = myWindowBounds;
			System.Windows.Forms.Form f = form as System.Windows.Forms.Form;
			if (f != null && f.FormBorderStyle != System.Windows.Forms.FormBorderStyle.Sizable && f.FormBorderStyle != System.Windows.Forms.FormBorderStyle.SizableToolWindow)
				bounds.Size = f.Size;
			Window window = new Window(form, myKit, FitInto(bounds, myMdiClientBounds));
			myWorkspace.Windows.Add(window);
			InitializeForm(form);
			if (window.Form != null)
				window.Form.Activate();
			return new UndoNewWindowAction(window, this, template.DeserializeOnRedo);
		}

		/// <summary>
		/// Every new form gets its default initialisation.
		/// </summary>
		protected virtual void InitializeForm(AvalancheForm form)
		{
			form.DoDefaultInit();
		}

		/// <summary>
		/// Moves the bounds inside the client area, shrinking them if they do not fit; empty
		/// client bounds leave them as they are.
		/// </summary>
		internal static Rectangle FitInto(Rectangle bounds, Rectangle client)
		{
			if (client.IsEmpty || bounds.IsEmpty)
				return bounds;
			int width = System.Math.Min(bounds.Width, client.Width);
			int height = System.Math.Min(bounds.Height, client.Height);
			int x = System.Math.Max(client.Left, System.Math.Min(bounds.Left, client.Right - width));
			int y = System.Math.Max(client.Top, System.Math.Min(bounds.Top, client.Bottom - height));
			return new Rectangle(x, y, width, height);
		}
	}
}
