/*
 * Supplies the VWAP calculator form to the plug-in framework as a non-modal singleton, created by
 * NewForm or restored by DeserializeForm. Both paths store the form, set a validity flag and
 * record its location. OnBoundsChanged updates the location only while that flag is set, and
 * NotifyFormDisposed clears it. The last location therefore outlives the form and is reused by the
 * next NewForm.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.VWAPCalculator
{
	[OrderAttribute(30, 8)]
	public class VWAPCalculatorTemplate : FormTemplate
	{
		#region FormTemplate Implementation		
		
		public static readonly VWAPCalculatorTemplate Instance = new VWAPCalculatorTemplate();

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			// The cast throws if the stream holds a different form type.
			VWAPCalculatorForm form = (VWAPCalculatorForm) formatter.Deserialize(stream);
			form.Template = this;
			form.DoDefaultInit();
				
			// A restored form's position replaces any remembered location.
			myFormLocation = form.Location;
			myFormLocationValid = true;
				
			myFormValid = true;
			myFormInstance = form;	
			form.Icon = this.Icon;

			return form;
		} 
		
		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			formatter.Serialize(stream, form);
		}

		public override string MenuItemText
		{
			get { return "VWAP Calculator"; }
		}

		public override bool ShowInMenus 
		{
			get { return true; }
		} 

		public override bool ShowInToolbars
		{
			get { return false; }
		}
		
		public override Icon Icon 
		{
			get
			{
				return null;
			}
		}
		
		public override Shortcut MenuItemDefaultShortcut
		{
			get 
			{
				return Shortcut.None;
			}
		}		
		
		public MenuGenActionType ActionType
		{
			get { return MenuGenActionType.New; }
		}
		
		public EventHandler MainWindowActionHandler
		{
			get { return myMainWindowActionHandler;  }
			set 
			{ 
				Param.NotNull(value);
				myMainWindowActionHandler = value;		
			}
		}
		
		private EventHandler myMainWindowActionHandler;
		
		#endregion
		
		#region Calculator specific members

		// Notifies the template that the form was disposed.		
		public void NotifyFormDisposed()
		{
			myFormValid = false;	
		}
		
		// Creates a new form instance at the last known location.
		public override AvalancheForm NewForm(Kit kit)
		{
			// With the flag cleared, OnBoundsChanged ignores bounds changes until the new form is
			// fully set up.
			myFormValid = false;
			VWAPCalculatorForm form = new VWAPCalculatorForm(kit, this);
			// Only the first form ever created keeps its default position, which then becomes the
			// remembered location.
			if (myFormLocationValid)
				form.Location = myFormLocation;
			else
			{
				myFormLocation = form.Location;
				myFormLocationValid = true;
			}
				
			myFormInstance = form;
			myFormValid = true;
			form.Icon = this.Icon;

			return form;
		}
		
		public void OnBoundsChanged(Rectangle newbounds)
		{
			// After disposal the last location is kept unchanged.
			if (myFormValid)
			{
				myFormLocation = newbounds.Location;
				myFormLocationValid = true;
			}
		}
		
		public override FormTemplate.ESingletonType SingletonType
		{
			get { return FormTemplate.ESingletonType.NonModalSingleton; }
		}
		
		public MenuSymbolHandlerPosition MenuPosition
		{
			get { return MenuSymbolHandlerPosition.Tools; }
		}
		
		/// <summary>
		/// Holds a meaningful value only when myFormLocationValid is true.
		/// </summary>
		private Point myFormLocation = new Point();
		private bool myFormLocationValid = false;
		
		private bool myFormValid;
		private VWAPCalculatorForm myFormInstance;
		
		#endregion
	}
}
