/*
 * Base class for plug-in templates. Each subclass describes one kind of AvalancheForm: how it
 * appears in menus and toolbars, how its forms are created and serialized, and how the template's
 * own settings persist. Those settings are written and read by reflection over public fields
 * marked with PersistentTemplateFieldAttribute, in the same field order in both directions.
 * Toolbar queries all go to EasyToolbarGroup when one is assigned; otherwise they fall back to one
 * common slot with no toolbars or items.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Utility.Undo;
using DalleZo.Serialization.CleanXml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Toolbars;
using LorleZo;

namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	///  Abstract class that defines 
	///  1) What window factory should handle by defining its menu item name and 
	///  2) How that window should behave by defining its methods.
	/// </summary>
	public abstract class FormTemplate : IDisposable, IToolbarDefiner
	{
		public abstract string MenuItemText { get; }

		public abstract Shortcut MenuItemDefaultShortcut { get; }

		public abstract Icon Icon { get; }

		public abstract AvalancheForm NewForm(Kit kit);

		public abstract AvalancheForm DeserializeForm(IFormatter formatter, Stream stream);

		public abstract void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form);

		/// <summary>
		/// The full type name identifies the template by its class, so two instances of the same
		/// class share a moniker.
		/// </summary>
		public string Moniker
		{
			get
			{
				return GetType().FullName;
			}
		}

		public virtual bool ShowInMenus
		{
			get
			{
				return true;
			}
		}

		public virtual bool ShowInToolbars
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// ButtonText and GroupText both default to MenuItemText.
		/// </summary>
		public virtual string ButtonText
		{
			get
			{
				return MenuItemText;
			}
		}

		public virtual string GroupText
		{
			get
			{
				return MenuItemText;
			}
		}

		public virtual void Dispose()
		{
		}
		/// <summary>
		///  Serializes the template data. By default this will serialize all fields with PersistentTemplateFieldAttribute custom attribute 
		///  in the template. Thus the easiest way to persist the fields which should be kept persistent is to attach the custom attribute
		///  and have the base implementation of the function serialize those fields. There is no need to implement a serialization routine
		///  in that case. Using the base implementation for serialization has an additional advantage of being to to save the fields in
		///  the same order as other plug-ins, which allows any modified template data to be ignored (well, perhaps we will do something
		///  with it, but we don't break the plug-in :-)).
		/// </summary>
		public virtual void SerializeTemplateData(IFormatter formatter, Stream stream)
		{
			// Here write all fields which need to be persistent
			System.Reflection.FieldInfo[] props = this.GetType().GetFields();
			// GetFields returns only public fields, inherited ones included. The stream holds just
			// the marked values, without names, so DeserializeTemplateData must meet the same
			// marked fields in the same order. Only that order links each value back to its field.
			for (int p = 0; p < props.Length; p++)
			{
				foreach (object attr in props[p].GetCustomAttributes(true))
				{
					if (attr is PersistentTemplateFieldAttribute)
					{
						formatter.Serialize(stream, props[p].GetValue(this));
						// Leaving the attribute loop here writes each field once, however many of
						// its attributes match.
						break;
					}
				}
			}
		}
		/// <summary>
		///  Deserializes the template data. By default this will deserialize all fields with PersistentTemplateFieldAttribute custom attribute 
		///  in the template. Thus the easiest way to persist the fields which should be kept persistent is to attach the custom attribute
		///  and have the base implementation of the function deserialize those fields. There is no need to implement a deserialization routine
		///  in that case. Using the base implementation for serialization has an additional advantage of being to to save the fields in
		///  the same order as other plug-ins, which allows any modified template data to be ignored (well, perhaps we will do something
		///  with it, but we don't break the plug-in :-)).
		/// </summary> 
		public virtual void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			// Here read back template data
			System.Reflection.FieldInfo[] props = this.GetType().GetFields();
			for (int p = 0; p < props.Length; p++)
			{
				foreach (object attr in props[p].GetCustomAttributes(true))
				{
					if (attr is PersistentTemplateFieldAttribute)
					{
						// Each marked field takes the next value from the stream. A stream written
						// by a class with different marked fields would fill the wrong fields.
						props[p].SetValue(this, formatter.Deserialize(stream));
						break;
					}
				}
			}
		}

		/// <summary>
		///  This function resets template persistent data, it will be probably used when the plug-in is unloaded.
		///  In that case all persistent elements of the memory are released and the class may be used again by a new instance.
		/// </summary>
		public virtual void ResetTemplateData()
		{
		}

        /// <summary>
        ///  This function will allow to extend functionality of the Undo, 
        ///  by this function it is possible to register any undo-able objects which are assigned to the form object
        ///  for the Undo mechanism to be aware of.
        /// </summary>
        /// <param name="form">The the applicable form</param>
        /// <param name="collection">This is the Undo collection which the consummer should add any undo-able objects ot</param>
        public virtual void GetDomSubObjects(AvalancheForm form, DomObjectCollection collection)
        {
            // Registers the form itself under the key "form". An override that does not call the
            // base loses this registration.
            collection.Add("form", form);
        }

		/// <summary>
		///  Singleton type a plug-in uses.
		/// </summary>
		public enum ESingletonType : int
		{
			/// <summary>
			///  The plug-in cannot be considered a singleton, it will not appear under the window
			///  menu.
			/// </summary>
			None = 0,
			/// <summary>
			///  Plug-in is a singleton of a workspace, it will appear under the window menu.
			/// </summary>
			Workspace = 1,
			/// <summary>
			///  Plug-in is a singleton of the application, it will not appear in the Window menu.
			///  It is the plug-in developer's responsibility to have the form added to the
			///  necessary workspaces.
			/// </summary>
			Application = 2,
			/// <summary>
			/// The rest are aliases that share a value with one of the three members, so they
			/// cannot be told apart at run time. WORKSPACE equals Application, and FORM equals
			/// Workspace.
			/// </summary>
			Multiple = None,
			ReopenSelf = Workspace,
			NonModalSingleton = Workspace,
			AssetClass = Workspace,
			NONE = None,
			FORM = Workspace,
			CreateNewOrChooseExisting = Workspace,
			WORKSPACE = Application,
			ChooseExisting = Application,
			Global = Application,
			SingleApp = Application
		}

		/// <summary>
		///  Determines the singleton type of the plug-in.
		/// </summary>
		public virtual ESingletonType SingletonType
		{
			// Templates are non-singletons unless they override this.
			get { return ESingletonType.None; }
		}

		#region IToolbarDefiner specific implementation

		/// <summary>
		/// Null by default. Assigning a group redirects every toolbar method below to it.
		/// </summary>
		private IEasyToolbarGroup myEasyToolbarGroup = null;

		public IEasyToolbarGroup EasyToolbarGroup
		{
			get { return myEasyToolbarGroup; }
			set { myEasyToolbarGroup = value; }
		}

		/// <summary>
		/// The only slot a template offers when it has no EasyToolbarGroup.
		/// </summary>
		public const string COMMON_TOOLBAR_SLOT_NAME = "Active Plug-in";
		private static readonly string[] COMMON_TOOLBAR_SLOT_NAMES = { COMMON_TOOLBAR_SLOT_NAME };

		public virtual string[] DefinedToolbarSlotNames()
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.DefinedToolbarSlotNames();
			}
			else
			{
				return COMMON_TOOLBAR_SLOT_NAMES;
			}
		}

		public virtual ToolbarInfo[] DefinedToolbars()
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.DefinedToolbars();
			}
			else
			{
				return new ToolbarInfo[0];
			}
		}

		public virtual string GetToolbarNameForSlot(string slotName)
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.GetToolbarNameForSlot(slotName);
			}
			// Without a group, the common slot maps to the name of the single defined toolbar;
			// zero or several toolbars give null, as does any other slot. The base DefinedToolbars
			// returns an empty array, so this yields null unless a subclass overrides
			// DefinedToolbars.
			if (slotName == COMMON_TOOLBAR_SLOT_NAME)
			{
				ToolbarInfo[] defns = this.DefinedToolbars();
				if (defns.Length != 1)
                {
					return null;
                }
				else
                {
					return defns[0].Name;
                }
			}
            else
            {
                return null;
            }
		}

		public virtual ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.DefinedToolbarItemGroups();
			}
			else
			{
				return new ToolbarItemGroupInfo[0];
			}
		}

		public virtual string[] DefinedToolbarItemNames(string groupName)
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.DefinedToolbarItemNames(groupName);
			}
			else
			{
				return new string[0];
			}
		}

		public virtual ControlledToolbarItem CreateToolbarItem(string name)
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.CreateToolbarItem(name);
			}
			else
			{
				// Returns the shared empty item instead of null when no group is assigned.
				return ControlledToolbarItem.EMPTY;
			}
		}

		public virtual IToolbarItemController CreateToolbarItemController(string name)
		{
			if (this.EasyToolbarGroup != null)
			{
				return this.EasyToolbarGroup.CreateToolbarItemController(name);
			}
			else
			{
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Checks whether this form can be created by the factory. This method can thus
		/// perform all type of checks and if it returns false, the factory won't allow the
		/// form to be created. 
		/// </summary>
		/// <param name="kit">Kit the form is to be created for</param>
		/// <returns>True if this form can be created; false otherwise</returns>
		public virtual bool CanCreateForm(Kit kit)
		{
			// Every form may be created unless a subclass vetoes it here.
			return true;
		}

		/// <summary>
		///  Indicates whether upon undo/redo of a form created by this template
		///  we should deserialize the form so that it preserves its contents. If false,
		///  the standard template mechanism creates a new empty form and undo/redo
		///  only work on its title text. 
		/// </summary>
		public virtual bool DeserializeOnRedo
		{
			get
			{
				// By default undo and redo recreate an empty form and restore only its title.
				return false;
			}
		}
	}
}
