using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.Alerts
{
    #region AlertsTemplate
    [OrderAttribute(100)]
    [Serializable()]
    public class AlertsTemplate : FormTemplate, MenuGenerator, IMenuFormSingleSymbolHandler, IMenuFormSingleRecordSourceHandler
    {

        public AlertsTemplate()
        {
            
            // Subscribing here ties every AlertsTemplate, including the static Instance, to log
            // changes for the manager's lifetime.
            AlertsManager.Instance.LogChangedEvent+=new LogChanged(OnLogChanged);
        }


        public static readonly AlertsTemplate Instance = new AlertsTemplate();

        #region MenuGenerator Members

        public override string MenuItemText
        {
            get { return "Alerts"; }
        }

        public override bool ShowInMenus
        {
            get { return true; }
        }

        public override System.Drawing.Icon Icon
        {
            get { return AvalancheResources.AvalancheIcons.PlugInIcons.Alerts; }
        }

        public override System.Windows.Forms.Shortcut MenuItemDefaultShortcut
        {
            get { return System.Windows.Forms.Shortcut.None; }
        }

        public MenuItem[] MainMenuItems
        {
            get
            {
                MenuItem menuItem1 = new MenuItem("Alerts Window", this.myMainWindowActionHandler);
                MenuItem[] menuItems3 = new MenuItem[] { menuItem1 };
                MenuItem menuItem2 = new MenuItem("&View", menuItems3);

                return new MenuItem[] { menuItem2 };
            }
        }

        public MenuGenActionType ActionType
        {
            get
            {
                return MenuGenActionType.MainMenu;
            }
        }

        #endregion

        #region Main window action handler
        private EventHandler myMainWindowActionHandler = null;
        /// <summary>
        /// This delegate is assigned by the form interface and called when the user hits the main menu item.
        /// </summary>
        /// <value>Assigned an instance of the EventHandler delegate. Must be non-null.</value>
        public EventHandler MainWindowActionHandler { 
            get { return myMainWindowActionHandler; }
            set { 
                Param.NotNull(value); 
                myMainWindowActionHandler = value;
            } 
        }

        #endregion

        #region Form Instantiation

        // This object is a singleton; NewForm and DeserializeForm are passed instances of the mutable type.
        // - The first time the user chooses the main menu item, NewForm is called.
        // - When the application state serializes, an AlertsForm is handed to SerializeForm, 
        // - When the application state restores, DeserializeForm is called.

        /// <summary>
        /// Called the first time the user hits the main menu item.
        /// </summary>
        public override AvalancheForm NewForm(KitSupport.Kit kit)
        {
            // Cleared while the form is built so that bounds changes raised during construction or
            // ApplyProperties are not recorded by OnBoundsChanged.
            myFormValid = false;
            AlertsForm frm = new AlertsForm(kit, this);

            if (myFormBoundsValid)
                frm.Bounds = myFormBounds;
            else
            {
                // On the first open the form's default bounds become the remembered bounds; later
                // opens reuse whatever was last recorded.
                myFormBounds = frm.Bounds;
                myFormBoundsValid = true;
            }


            frm.ApplyProperties();
            myFormInstance = frm;
            myFormValid = true;
            frm.Icon = Icon;
            return frm;
        }
        /// <summary>
        /// Called during the process of state restoration. If the user has ever opened an AlertsForm, then 
        /// an AlertsForm will be restored during the process of state restoration.
        /// </summary>

        public override AvalancheForm DeserializeForm(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            AlertsForm frm = (AlertsForm)formatter.Deserialize(stream);

            // The template reference is set again after deserialization, so the restored form
            // talks to this template instance.
            frm.Template = this;

            // The restored form's bounds are taken as the remembered position before the form is
            // marked valid.
            myFormBounds = frm.Bounds;
            myFormBoundsValid = true;
            frm.ApplyProperties();
            myFormValid = true;
            myFormInstance = frm;
            frm.Icon = Icon;
            return frm;
        }



        /// <summary>
        /// Called during the process of state serialization to store the alerts form.
        /// </summary>
        /// <param name="form">The form to be serialized.</param>
        /// <param name="formatter">The serializer.</param>
        /// <param name="stream">The stream to write the object to.</param>
        public override void SerializeForm(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream, AvalancheForm form)
        {
            formatter.Serialize(stream, form);
        }

        #endregion

        #region AlertLog

        /// <summary>
        /// Static, so one pop-up log is shared by all template instances and created lazily on
        /// first use.
        /// </summary>
        private static AlertsPopUpLogView ourLogView = null;

        private Form LogForm
        {
            get 
            {
                if (ourLogView == null)
                {
                    ourLogView = new AlertsPopUpLogView();
                    // Docks the pop-up at the bottom-right corner of the working area. For a
                    // 1600x1000 area this gives X 1200, Y 800, width 400 and height 200.
                    ourLogView.Bounds = new Rectangle(
                        SystemInformation.WorkingArea.Width*3/4,
                        SystemInformation.WorkingArea.Height*4/5,
                        SystemInformation.WorkingArea.Width/4,
                        SystemInformation.WorkingArea.Height/5);
                }
                return ourLogView;
            }
        }

        #endregion

        #region Form events

        public void NotifyFormDisposed()
        {
            myFormValid = false;
        }

        private void OnLogChanged()
        {
            // Nothing is shown or closed unless window notification is enabled in the manager's
            // settings.
            if (!AlertsManager.Instance.NotificationParams.NotifyWindow)
                return;

            // An empty log hides the pop-up; any entry shows it.
            if (AlertsManager.Instance.AlertsLog.Count==0)
            {
                if (LogForm.Visible)
                    LogForm.Close();
            }
            else
            {
                // The previously active form is remembered so showing the log does not keep focus
                // away from the user's window.
                Form wasActive = Form.ActiveForm;
                LogForm.Show();
                // Turning TopMost off and back on pushes the already-visible pop-up above other
                // top-most windows again.
                LogForm.TopMost = false;
                LogForm.TopMost = true;
                if (wasActive!=null && wasActive != LogForm)
                    wasActive.Activate();
            }
        }

        private bool myFormBoundsValid = false;
        private Rectangle myFormBounds = new Rectangle();
        private bool myFormValid = false;

        /// <summary>
        /// Called when the alerts form has moved; this records the position so that the alerts form can 
        /// be restored to that position next time it is opened.
        /// </summary>
        public void OnBoundsChanged(Rectangle newbounds)
        {
            // Moves are ignored while no valid form exists, so a disposed or half-built form
            // cannot overwrite the saved position.
            if (myFormValid)
            {
                myFormBounds = newbounds;
                myFormBoundsValid = true;
            }
        }

        #endregion

        #region Storable properties

        [PersistentTemplateField()]
        public AlertsFormProperties FormProperties = new AlertsFormProperties();
        #endregion

        public override FormTemplate.ESingletonType SingletonType
        {
            get
            {
                // ReopenSelf means choosing the menu again reuses the single form instead of
                // creating a second.
                return FormTemplate.ESingletonType.ReopenSelf;
            }
        }

        public MenuSymbolHandlerPosition MenuPosition
        {
            get { return MenuSymbolHandlerPosition.Last; }
        }

        string myOnAddPriceAlertSymbol = null;
        AlertsForm myFormInstance = null;

        #region Menu handling for single symbols
        public MenuItem[] QueryMenuSingle(object QueryingTemplate, String Symbol)
        {
            // The alerts window does not offer an alert entry for its own symbols.
            if (QueryingTemplate.GetType()==typeof(AlertsTemplate))
                return new MenuItem[] { };

            // Only the most recently queried symbol is kept; the menu click uses whichever symbol
            // was queried last.
            myOnAddPriceAlertSymbol = Symbol;

            MenuItem menuItem1 = new MenuItem("Add Price Alert for " + Symbol, OnShowFormFromOther);

            MenuItem[] menuItems = new MenuItem[] { menuItem1 };

            return menuItems;
        }

        private void OnShowFormFromOther(object sender, EventArgs e)
        {
            // The main window action runs first so the form is opened or reopened and
            // myFormInstance is set before the alert is added.
            if (myMainWindowActionHandler != null)
                myMainWindowActionHandler(sender, e);

            // If no form exists after the action, the request is dropped.
            if (myFormInstance != null)
                myFormInstance.AddPriceAlertExternal(myOnAddPriceAlertSymbol);
        }

        #endregion

        public MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression)
        {
            // Record-source expressions are handled exactly like symbols.
            return QueryMenuSingle(QueryingTemplate, Expression);
        }

        public override void DeserializeTemplateData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            try
            {
                object obj = formatter.Deserialize(stream);
                // Both the SAlertsFormData layout and AlertsFormProperties are accepted; any other
                // object or a failed read falls back to default properties.
                if (obj is SAlertsFormData)
                    FormProperties = new AlertsFormProperties((SAlertsFormData)obj);
                else if (obj is AlertsFormProperties)
                    FormProperties = obj as AlertsFormProperties;
                else
                    FormProperties = new AlertsFormProperties();
            }
            catch (System.Exception)
            {
                FormProperties = new AlertsFormProperties();
            }
        }

        public override void ResetTemplateData()
        {
            FormProperties = new AlertsFormProperties();
            // Grid states are reset only on a live form; a disposed one is left alone.
            if(null != myFormInstance && !myFormInstance.IsDisposed)
                myFormInstance.ResetGridsStates();
        }
    }
    #endregion
}
