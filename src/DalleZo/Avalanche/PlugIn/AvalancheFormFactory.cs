/*
 * Keeps one process-wide factory, which a concrete subclass assigns and callers read through
 * Instance. It also gives shortcuts to the active Windows Forms form and its template. Subclasses
 * implement Create and Change, receiving a FormAction or ReversibleFormAction to run on the new or
 * changed form.
 */
#region Using
#endregion

namespace DalleZo.Avalanche.PlugIn
{
    /// <summary>
    /// AvalancheFormFactory is responsible for creating
    /// and modifying forms of AvalancheForm type as per
    /// user requests and then give that some to the caller.
    /// The factory is always a singleton.
    /// </summary>
    public abstract class AvalancheFormFactory
    {
        #region Factory singleton management

        private static AvalancheFormFactory myInstance;

        public static AvalancheFormFactory Instance
        {
            get
            {
                return myInstance;
            }
            set
            {
                // Null is ignored, so once set the instance can be replaced but never cleared.
                if (value != null)
                {
                    myInstance = value;
                }
            }
        }

        public static AvalancheForm ActiveAvalancheForm
        {
            get
            {
                // Null when no form of the application is active or the active form is not an
                // AvalancheForm.
                return System.Windows.Forms.Form.ActiveForm as AvalancheForm;
            }
        }

        public static FormTemplate ActiveFormTemplate
        {
            get
            {
                AvalancheForm form = ActiveAvalancheForm;
                if (form == null)
                    return null;
                return form.Template;
            }
        }

        #endregion Factory singleton management

        #region Factory specific methods

        public interface FormAction
        {
            void Do(AvalancheForm oldForm);
        }

        /// <summary>
        /// Adds Undo, which receives the form that Do produced.
        /// </summary>
        public interface ReversibleFormAction : FormAction
        {
            void Undo(AvalancheForm newForm);
        }

        public abstract void Create(string templateName, FormAction onFormCreated, string actionName);

        public abstract void Change(AvalancheForm form, ReversibleFormAction action, string actionName);

        #endregion Factory specific methods

        protected AvalancheFormFactory()
        {
        }
    }
}
