using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;

using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.TradingQUAREVIA
{
    /// <summary>
    /// form template for the trading form
    /// </summary>
    [Serializable]
    [Order(101)]
    public class TradingQUAREVIATemplate : FormTemplate, MenuGenerator
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TradingQUAREVIATemplate()
        {
        }

        private Icon myIcon;

        /// <summary>
        /// Get menu item text
        /// </summary>
        public override string MenuItemText
        {
            get
            {
                return "Trade";
            }
        }

        /// <summary>
        /// Whether to auto show in menu
        /// </summary>
        public override bool ShowInMenus
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Get Icon
        /// </summary>
        public override Icon Icon
        {
            get
            {
                return AvalancheResources.AvalancheIcons.PlugInIcons.TradingQUAREVIA;
            }
        }

        /// <summary>
        /// get the default shortcut assigned to this form
        /// </summary>
        public override Shortcut MenuItemDefaultShortcut
        {
            get
            {
                return Shortcut.None;
            }
        }

        /// <summary>
        /// get main menu item to insert into the main window menu
        /// </summary>
        public MenuItem[] MainMenuItems
        {
            get
            {
                return new MenuItem[] 
                    {
                        new MenuItem("&View", 
                            new MenuItem[] 
                            {
                                new MenuItem(@"Trade", myMainWindowActionHandler)
                            }
                        ),
                    };
            }
        }


        /// <summary>
        /// the type of action that should be taken when the user selects
        /// the option specified by <see cref="MenuItemText"/> from the main menu
        /// </summary>
        public MenuGenActionType ActionType
        {
            get
            {
                return MenuGenActionType.Handle;
            }
        }

        /// <summary>
        /// delegate that should be called if <see cref="ActionType"/> is <see cref="MenuGenActionType.Handle"/>
        /// which will have been adjusted to execute on the main user interface thread
        /// </summary>
        public EventHandler MainWindowActionHandler
        {
            set
            {
                // A null handler is rejected, because the handler given to the View menu item is
                // the one stored here.
                Param.NotNull(value);
                myMainWindowActionHandler = value;
            }

            get
            {
                return myMainWindowActionHandler;
            }
        }


        /// <summary>
        /// called when a new user window is being created
        /// </summary>
        /// <param name="kit">the kit in use by the new user window</param>
        public override AvalancheForm NewForm(Kit kit)
        {
            // The valid flag stays false while the form is constructed and sized, so
            // OnBoundsChanged ignores the move and size events raised by the constructor and by
            // setting Bounds below.
            myFormValid = false;
            TradingQUAREVIAForm form = new TradingQUAREVIAForm(kit, this);

            // The first form takes its own default bounds, 740 by 360 client area, as the
            // remembered bounds; every later form reopens at the last recorded position and size.
            if (myFormBoundsValid)
            {
                form.Bounds = myFormBounds;
            }
            else
            {
                myFormBounds = form.Bounds;
                myFormBoundsValid = true;
            }

            form.ApplyProperties();

            myFormInstance = form;
            // From here on, moves and resizes of this form update the remembered bounds until
            // NotifyFormDisposed clears the flag.
            myFormValid = true;

            form.Icon = this.Icon;

            return form;
        }


        /// <summary>
        /// deserialize the objects stored in the stream and return the form object
        /// </summary>
        /// <param name="formatter">the formatter to user to deserialize the form</param>
        /// <param name="stream">the stream to load the objects from</param>
        /// <returns></returns>
        public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
        {
            TradingQUAREVIAForm form = (TradingQUAREVIAForm) formatter.Deserialize(stream);
            // The deserialisation constructor does not keep a template, so it is assigned here
            // before the form is used.
            form.Template = this;

            // A restored form's bounds replace any remembered bounds, even when they were already
            // valid.
            myFormBounds = form.Bounds;
            myFormBoundsValid = true;
            form.ApplyProperties();
            myFormValid = true;
            myFormInstance = form;

            form.Icon = this.Icon;

            return form;
        }


        /// <summary>
        /// serialize the given AvalancheForm into the given stream
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        /// <param name="form"></param>
        public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
        {
            formatter.Serialize(stream, form);
        }


        private System.EventHandler myMainWindowActionHandler;
        private System.Drawing.Rectangle myFormBounds  = new System.Drawing.Rectangle();
        private bool myFormBoundsValid = false;
        private bool myFormValid = false;
        private TradingQUAREVIAForm myFormInstance = null;

        /// <summary>
        /// Notification when the form is disposed
        /// </summary>
        public void NotifyFormDisposed()
        {
            myFormValid = false;
        }

        /// <summary>
        /// Notification that the user has logged in
        /// </summary>
        public void UserLoggedIn()
        {
        }


        /// <summary>
        /// User has changed the form bounds 
        /// </summary>
        public void OnBoundsChanged(Rectangle newbounds)
        {
            // Updates made while no form is valid, during construction or after disposal, are
            // dropped so a closing or half-built form cannot overwrite the stored bounds.
            if (myFormValid)
            {
                myFormBounds = newbounds;
                myFormBoundsValid = true;
            }
        }

        /// <summary>
        /// What kind of singleton do we want to make ? (i.e. *maximum* instances we want open)
        /// This affects all instances of the same template, but across different kits..
        /// </summary>
        public override ESingletonType SingletonType
        {
            get
            {
                // At most one form from this template is open across the whole application, which
                // is why a single shared Instance keeps one set of bounds.
                return ESingletonType.SingleApp;
            }
        }

        /// <summary>
        /// Instance of this class
        /// </summary>
        public static readonly TradingQUAREVIATemplate Instance = new TradingQUAREVIATemplate();
    }
}
