using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
public delegate void WindowEvent(Window window);
public delegate void WindowLocationChanged(Window window, Point before, Point after);
public delegate void WindowSizeChanged(Window window, Rectangle before, Rectangle after);
public delegate void WindowStateChangeCommand(Window window, FormWindowState requestedState);
public delegate void WindowUpdateRequested(FormTemplate template, UpdateFormData updateData);
public delegate void WindowLinkRequested(Window window, string link);

    /// <summary>
    /// One window of a workspace page: the plug-in form made by a form template, together with
    /// what the page keeps about it while the form does not exist (its saved contents, normal
    /// bounds, state and title bar style). A suspended (hibernated) window holds only that saved
    /// state; WakeUp has the template rebuild the form from it and Suspend saves and disposes the
    /// form again. The window is the form's environment: its parent environment is the page.
    /// The window turns the form's user gestures into events for the main form, which records
    /// them as undoable actions.
    /// </summary>
    [Serializable]
    public class Window : ISerializable, IDisposable, SuspendableDomObject, DomObjectContainer, AvalancheEnvironmentForms
    {
        #region Static

        private static FormTitleBarStyle ourDefaultFormTitleBarStyle = FormTitleBarStyle.Normal;

        /// <summary>
        /// Title bar style new windows start with.
        /// </summary>
        public static FormTitleBarStyle DefaultFormTitleBarStyle
        {
            get { return ourDefaultFormTitleBarStyle; }
            set { ourDefaultFormTitleBarStyle = value; }
        }

        #endregion

        #region Private Data

        private string myTemplateMoniker;
        /// <summary>
        /// The form's contents as the template serialized them, kept while the window sleeps.
        /// </summary>
        private string myFormData = null;
        private string myCaption = "";
        private Rectangle myNormalBounds = Rectangle.Empty;
        private FormWindowState myWindowState = FormWindowState.Normal;
        private bool myHasMinLocation = false;
        private Point myMinLocation = Point.Empty;
        private FormTitleBarStyle myFormTitleBarStyle = ourDefaultFormTitleBarStyle;

        [NonSerialized] private AvalancheForm myForm = null;
        [NonSerialized] private bool myIsPlaceholderForm = false;
        [NonSerialized] private Workspace myOwner = null;
        [NonSerialized] private Kit myKit = null;
        [NonSerialized] private bool myBlockWindowPlacement = false;
        [NonSerialized] private bool myIsDisposing = false;
        /// <summary>
        /// The border the form was designed with, which the Normal title bar style keeps.
        /// </summary>
        [NonSerialized] private FormBorderStyle myDesignedBorderStyle = FormBorderStyle.Sizable;

        #endregion

        #region Events

        public event WindowEvent UserClosingWindow;
        public event WindowLocationChanged LocationChangedByUser;
        public event WindowSizeChanged SizeChangedByUser;
        public event WindowStateChangeCommand WindowStateChangeCommandIssuedByUser;
        public event WindowEvent WindowActivatedByUser;
        public event WindowUpdateRequested WindowUpdateRequested;
        public event WindowLinkRequested LinkRequested;

        #endregion

        #region Construction

        /// <summary>
        /// Wraps a form just made by its template; the window starts awake with the given normal
        /// bounds.
        /// </summary>
        public Window(AvalancheForm form, Kit kit, Rectangle normalBounds)
        {
            myKit = kit;
            myTemplateMoniker = form.Template == null ? null : form.Template.Moniker;
            myNormalBounds = normalBounds;
            AttachForm(form);
        }

        /// <summary>
        /// Duplicates a window: the new form is rebuilt from the source form's saved contents and
        /// placed one caption height lower and to the right.
        /// </summary>
        public Window(Window source, Kit kit)
        {
            myKit = kit;
            myTemplateMoniker = source.myTemplateMoniker;
            myFormData = source.CurrentFormData;
            myCaption = source.Caption;
            source.SavePositionData();
            int offset = SystemInformation.CaptionHeight;
            myNormalBounds = source.myNormalBounds;
            if (!myNormalBounds.IsEmpty)
                myNormalBounds.Offset(offset, offset);
            myWindowState = source.WindowState == FormWindowState.Minimized ? FormWindowState.Normal : source.WindowState;
            myFormTitleBarStyle = source.myFormTitleBarStyle;
            CreateForm();
        }

        /// <summary>
        /// A restored window starts asleep; the kit for rebuilding its form comes from the
        /// streaming context's dictionary (key typeof(Kit)).
        /// </summary>
        protected Window(SerializationInfo info, StreamingContext context)
        {
            myTemplateMoniker = info.GetString("TemplateMoniker");
            myFormData = info.GetString("FormData");
            myCaption = info.GetString("Caption");
            myNormalBounds = (Rectangle)info.GetValue("NormalBounds", typeof(Rectangle));
            myWindowState = (FormWindowState)info.GetValue("WindowState", typeof(FormWindowState));
            myHasMinLocation = info.GetBoolean("HasMinLocation");
            myMinLocation = (Point)info.GetValue("MinLocation", typeof(Point));
            myFormTitleBarStyle = (FormTitleBarStyle)info.GetValue("FormTitleBarStyle", typeof(FormTitleBarStyle));
            IDictionary dictionary = context.Context as IDictionary;
            if (dictionary != null)
                myKit = dictionary[typeof(Kit)] as Kit;
        }

        /// <summary>
        /// Live contents are saved first, so the stream always holds the form as it is now.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SavePositionData();
            info.AddValue("TemplateMoniker", myTemplateMoniker);
            info.AddValue("FormData", CurrentFormData);
            info.AddValue("Caption", Caption);
            info.AddValue("NormalBounds", myNormalBounds);
            info.AddValue("WindowState", myWindowState);
            info.AddValue("HasMinLocation", myHasMinLocation);
            info.AddValue("MinLocation", myMinLocation);
            info.AddValue("FormTitleBarStyle", myFormTitleBarStyle);
        }

        /// <summary>
        /// A sleeping copy holding the window's current contents and placement, for putting on
        /// the clipboard without touching the live window.
        /// </summary>
        public Window CreateShallowCopy()
        {
            SavePositionData();
            Window copy = (Window)MemberwiseClone();
            copy.myFormData = CurrentFormData;
            copy.myCaption = Caption;
            copy.myForm = null;
            copy.myOwner = null;
            copy.UserClosingWindow = null;
            copy.LocationChangedByUser = null;
            copy.SizeChangedByUser = null;
            copy.WindowStateChangeCommandIssuedByUser = null;
            copy.WindowActivatedByUser = null;
            copy.WindowUpdateRequested = null;
            copy.LinkRequested = null;
            return copy;
        }

        #endregion

        #region Properties

        public Form Form
        {
            get { return myForm as Form; }
        }

        /// <summary>
        /// The plug-in form, or null while the window sleeps.
        /// </summary>
        public AvalancheForm AvalancheForm
        {
            get { return myForm; }
        }

        public string TemplateMoniker
        {
            get { return myTemplateMoniker; }
        }

        public string Caption
        {
            get { return myForm != null ? myForm.Caption : myCaption; }
        }

        public Workspace Owner
        {
            get { return myOwner; }
        }

        public void SetOwner(Workspace owner)
        {
            myOwner = owner;
        }

        /// <summary>
        /// While set, the window ignores moves and activations of its form, so the main form can
        /// hide, re-parent and place forms without recording user actions.
        /// </summary>
        public bool BlockWindowPlacement
        {
            get { return myBlockWindowPlacement; }
            set { myBlockWindowPlacement = value; }
        }

        public FormWindowState WindowState
        {
            get { return Form != null ? Form.WindowState : myWindowState; }
            set
            {
                myWindowState = value;
                if (Form != null)
                    Form.WindowState = value;
            }
        }

        /// <summary>
        /// The window's bounds in the Normal state; they apply to the form at once when it is in
        /// that state.
        /// </summary>
        public Rectangle NormalBounds
        {
            get
            {
                SavePositionData();
                return myNormalBounds;
            }
            set
            {
                myNormalBounds = value;
                if (Form != null && Form.WindowState == FormWindowState.Normal)
                    PlaceForm(value);
            }
        }

        public Point Location
        {
            get { return NormalBounds.Location; }
            set { NormalBounds = new Rectangle(value, myNormalBounds.Size); }
        }

        public FormTitleBarStyle FormTitleBarStyle
        {
            get { return myFormTitleBarStyle; }
            set
            {
                myFormTitleBarStyle = value;
                UpdateFormTitlebarStyle();
            }
        }

        /// <summary>
        /// The form's contents: freshly saved from a live form, else what was saved last.
        /// </summary>
        private string CurrentFormData
        {
            get
            {
                if (myForm != null && !myIsPlaceholderForm)
                {
                    FormTemplate template = FindTemplate();
                    if (template != null)
                        myFormData = SerializeForm(template, myForm, FormattingContext);
                }
                return myFormData;
            }
        }

        private StreamingContext FormattingContext
        {
            get
            {
                Hashtable context = new Hashtable();
                context[typeof(Kit)] = myKit != null ? myKit : ApplicationMain.Kit;
                return new StreamingContext(StreamingContextStates.File, context);
            }
        }

        #endregion

        #region Form (de)serialization

        private FormTemplate FindTemplate()
        {
            if (myForm != null && myForm.Template != null)
                return myForm.Template;
            return myTemplateMoniker == null ? null : PlugInManager.Instance.FindFormTemplate(myTemplateMoniker);
        }

        internal static string SerializeForm(FormTemplate template, AvalancheForm form, StreamingContext context)
        {
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            formatter.Context = context;
            formatter.BeginWrite("Window");
            template.SerializeForm(formatter, formatter.WriteStream, form);
            formatter.EndWrite();
            return formatter.ContentAsXml;
        }

        internal static AvalancheForm DeserializeForm(FormTemplate template, string formData, StreamingContext context)
        {
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            formatter.Context = context;
            formatter.BeginRead(formData);
            try
            {
                return template.DeserializeForm(formatter, formatter.ReadStream);
            }
            finally
            {
                formatter.EndRead();
            }
        }

        /// <summary>
        /// Rebuilds the form from the saved contents, or makes a new one when there are none. A
        /// template that is disabled or missing gets a placeholder form, and the saved contents
        /// are kept for when it comes back.
        /// </summary>
        private void CreateForm()
        {
            FormTemplate template = myTemplateMoniker == null ? null : PlugInManager.Instance.FindFormTemplate(myTemplateMoniker);
            AvalancheForm form;
            if (template == null)
            {
                form = new PlaceholderForm(myCaption);
                myIsPlaceholderForm = true;
            }
            else
            {
                form = myFormData != null
                    ? DeserializeForm(template, myFormData, FormattingContext)
                    : template.NewForm(myKit != null ? myKit : ApplicationMain.Kit);
                if (form.Template == null)
                    form.Template = template;
                myIsPlaceholderForm = false;
            }
            AttachForm(form);
        }

        private void AttachForm(AvalancheForm form)
        {
            myForm = form;
            form.AvalancheEnvironment = this;
            form.CaptionChanged += new AvalancheFormEvent(OnFormCaptionChanged);
            form.UpdateRequested += new AvalancheUpdateFormEvent(OnFormUpdateRequested);
            form.LinkRequest += new AvalancheFormLinkRequestEvent(OnFormLinkRequest);
            form.FormWindowStateChangeCommandIssuedByUser += new FormWindowStateChangeCommandIssuedByUser(OnFormStateChangeCommand);
            form.FormBoundsChangedByUser += new FormBoundsChangedByUser(OnFormBoundsChangedByUser);
            Form f = Form;
            if (f != null)
            {
                myDesignedBorderStyle = f.FormBorderStyle;
                f.Activated += new EventHandler(OnFormActivated);
                f.FormClosing += new FormClosingEventHandler(OnFormClosing);
                f.ParentChanged += new EventHandler(OnFormParentChanged);
                f.StartPosition = FormStartPosition.Manual;
            }
            UpdateFormTitlebarStyle();
        }

        /// <summary>
        /// Saves what the form shows, unhooks it and closes and disposes it.
        /// </summary>
        private void DetachAndDisposeForm(bool saveContents)
        {
            if (myForm == null)
                return;
            if (saveContents)
            {
                myFormData = CurrentFormData;
                myCaption = Caption;
                SavePositionData();
            }
            AvalancheForm form = myForm;
            myForm.CaptionChanged -= new AvalancheFormEvent(OnFormCaptionChanged);
            myForm.UpdateRequested -= new AvalancheUpdateFormEvent(OnFormUpdateRequested);
            myForm.LinkRequest -= new AvalancheFormLinkRequestEvent(OnFormLinkRequest);
            myForm.FormWindowStateChangeCommandIssuedByUser -= new FormWindowStateChangeCommandIssuedByUser(OnFormStateChangeCommand);
            myForm.FormBoundsChangedByUser -= new FormBoundsChangedByUser(OnFormBoundsChangedByUser);
            Form f = Form;
            myForm = null;
            myIsDisposing = true;
            try
            {
                form.CallOnClosed();
                // Under Mono an MDI child's OnClosed already disposes it; a second Dispose would
                // run the form's own cleanup again over its disposed controls.
                if (f != null && !f.IsDisposed)
                {
                    f.Activated -= new EventHandler(OnFormActivated);
                    f.FormClosing -= new FormClosingEventHandler(OnFormClosing);
                    f.ParentChanged -= new EventHandler(OnFormParentChanged);
                    f.Hide();
                    f.MdiParent = null;
                    f.Dispose();
                }
            }
            finally
            {
                myIsDisposing = false;
            }
        }

        #endregion

        #region Hibernation

        public bool Suspended
        {
            get { return myForm == null; }
        }

        /// <summary>
        /// Saves the form's contents and disposes it; forms that refuse hibernation stay alive.
        /// </summary>
        public void Suspend()
        {
            AvalancheFormBase formBase = myForm as AvalancheFormBase;
            if (myForm == null || (formBase != null && !formBase.AllowHibernation()))
                return;
            DetachAndDisposeForm(true);
        }

        /// <summary>
        /// Rebuilds a sleeping window's form, hidden and without a parent.
        /// </summary>
        public void WakeUp()
        {
            if (myForm != null)
                return;
            CreateForm();
        }

        public void Dispose()
        {
            DetachAndDisposeForm(false);
        }

        #endregion

        #region Placement

        private void PlaceForm(Rectangle bounds)
        {
            if (bounds.IsEmpty)
                return;
            bool block = myBlockWindowPlacement;
            myBlockWindowPlacement = true;
            try
            {
                Form.Bounds = bounds;
            }
            finally
            {
                myBlockWindowPlacement = block;
            }
        }

        /// <summary>
        /// Records the form's current state, normal bounds and, when minimized, its icon position.
        /// </summary>
        public void SavePositionData()
        {
            Form f = Form;
            if (f == null || !f.IsHandleCreated)
                return;
            myWindowState = f.WindowState;
            switch (f.WindowState)
            {
                case FormWindowState.Normal:
                    myNormalBounds = f.Bounds;
                    break;
                case FormWindowState.Minimized:
                    myHasMinLocation = true;
                    myMinLocation = f.Location;
                    myNormalBounds = f.RestoreBounds;
                    break;
                default:
                    myNormalBounds = f.RestoreBounds;
                    break;
            }
        }

        /// <summary>
        /// Puts the form back at its saved normal bounds and in its saved state.
        /// </summary>
        public void RestoreBoundsAndState()
        {
            Form f = Form;
            if (f == null)
                return;
            bool block = myBlockWindowPlacement;
            myBlockWindowPlacement = true;
            try
            {
                if (f.WindowState != FormWindowState.Normal)
                    f.WindowState = FormWindowState.Normal;
                if (!myNormalBounds.IsEmpty)
                    f.Bounds = myNormalBounds;
                if (myWindowState != FormWindowState.Normal)
                    f.WindowState = myWindowState;
            }
            finally
            {
                myBlockWindowPlacement = block;
            }
        }

        /// <summary>
        /// Moves a minimized form's icon back to where it was last left.
        /// </summary>
        public void RestoreMinLocation()
        {
            Form f = Form;
            if (f != null && myHasMinLocation && f.WindowState == FormWindowState.Minimized)
            {
                bool block = myBlockWindowPlacement;
                myBlockWindowPlacement = true;
                f.Location = myMinLocation;
                myBlockWindowPlacement = block;
            }
        }

        /// <summary>
        /// Called once the form is shown in its main window.
        /// </summary>
        public void OnFormShown()
        {
            UpdateFormTitlebarStyle();
        }

        public void SetWindowState(FormWindowState state, bool activate)
        {
            WindowState = state;
            if (activate && Form != null)
                Form.Activate();
        }

        /// <summary>
        /// Another window of the page changed state (MDI maximizes or restores the others with
        /// it), so the saved placement is brought up to date.
        /// </summary>
        public void OnTopWindowStateChanged(Window window, FormWindowState oldState, FormWindowState newState)
        {
            SavePositionData();
        }

        public void Activate()
        {
            if (Form != null)
            {
                Form.Activate();
                Form.BringToFront();
            }
        }

        /// <summary>
        /// Position of the form in its parent's stacking order; 0 is the top.
        /// </summary>
        public int GetZOrderDepth()
        {
            Form f = Form;
            if (f == null || f.Parent == null)
                return 0;
            return f.Parent.Controls.GetChildIndex(f);
        }

        /// <summary>
        /// Stacks this form directly beneath the other window's form.
        /// </summary>
        public void PlaceBelow(Window other)
        {
            Form f = Form;
            Form o = other.Form;
            if (f == null || o == null || f.Parent == null || f.Parent != o.Parent)
                return;
            Control.ControlCollection controls = f.Parent.Controls;
            int otherIndex = controls.GetChildIndex(o);
            int myIndex = controls.GetChildIndex(f);
            controls.SetChildIndex(f, myIndex < otherIndex ? otherIndex : otherIndex + 1);
        }

        #endregion

        #region Title bar

        /// <summary>
        /// Normal: the form's own border and caption; Small: a tool-window caption; Hidden: the
        /// border without a caption.
        /// </summary>
        public void UpdateFormTitlebarStyle()
        {
            Form f = Form;
            if (f == null)
                return;
            bool sizable = myDesignedBorderStyle == FormBorderStyle.Sizable || myDesignedBorderStyle == FormBorderStyle.SizableToolWindow;
            bool block = myBlockWindowPlacement;
            myBlockWindowPlacement = true;
            Rectangle bounds = f.Bounds;
            try
            {
                switch (myFormTitleBarStyle)
                {
                    case FormTitleBarStyle.Small:
                        f.FormBorderStyle = sizable ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedToolWindow;
                        f.ControlBox = true;
                        f.Text = Caption;
                        break;
                    case FormTitleBarStyle.Hidden:
                        // Mono draws a caption on every bordered MDI child, even one without text
                        // or control box: there the border goes with it while the form is in its
                        // MDI client, and comes back as it leaves, before Mono's MDI handling
                        // lets go of it.
                        f.FormBorderStyle = Environment.OSVersion.Platform == PlatformID.Win32NT || f.Parent == null ? myDesignedBorderStyle : FormBorderStyle.None;
                        f.ControlBox = false;
                        f.Text = "";
                        break;
                    default:
                        f.FormBorderStyle = myDesignedBorderStyle;
                        f.ControlBox = true;
                        f.Text = Caption;
                        break;
                }
                // Mono sizes the window anew for its new border: it keeps its place and size.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT && f.WindowState == FormWindowState.Normal)
                    f.Bounds = bounds;
            }
            finally
            {
                myBlockWindowPlacement = block;
            }
        }

        private void OnFormParentChanged(object sender, EventArgs e)
        {
            if (myFormTitleBarStyle == FormTitleBarStyle.Hidden)
                UpdateFormTitlebarStyle();
        }

        #endregion

        #region Form event handlers

        private void OnFormCaptionChanged(AvalancheForm form)
        {
            if (Form != null && myFormTitleBarStyle != FormTitleBarStyle.Hidden)
                Form.Text = form.Caption;
        }

        /// <summary>
        /// The page keeps the data as the latest update for the template, for forms added later.
        /// </summary>
        private void OnFormUpdateRequested(AvalancheForm form, UpdateFormData updateData)
        {
            if (myOwner != null)
                myOwner.SetLastUpdateFormData(form.Template, updateData);
            if (WindowUpdateRequested != null)
                WindowUpdateRequested(form.Template, updateData);
        }

        private void OnFormLinkRequest(AvalancheForm form, string link)
        {
            if (LinkRequested != null)
                LinkRequested(this, link);
        }

        private void OnFormStateChangeCommand(AvalancheForm form, FormWindowState requestedState)
        {
            if (WindowStateChangeCommandIssuedByUser != null)
                WindowStateChangeCommandIssuedByUser(this, requestedState);
            else
                SetWindowState(requestedState, true);
        }

        /// <summary>
        /// A new size is reported as a resize, a new position alone as a move.
        /// </summary>
        private void OnFormBoundsChangedByUser(AvalancheForm form, Rectangle newBounds)
        {
            if (myBlockWindowPlacement)
                return;
            Rectangle before = myNormalBounds;
            myNormalBounds = newBounds;
            if (before.Size != newBounds.Size)
            {
                if (SizeChangedByUser != null)
                    SizeChangedByUser(this, before, newBounds);
            }
            else if (before.Location != newBounds.Location)
            {
                if (LocationChangedByUser != null)
                    LocationChangedByUser(this, before.Location, newBounds.Location);
            }
        }

        private void OnFormActivated(object sender, EventArgs e)
        {
            if (!myBlockWindowPlacement && WindowActivatedByUser != null)
                WindowActivatedByUser(this);
        }

        /// <summary>
        /// The user's close is handed to the main form, which removes the window through an
        /// undoable action; the form itself does not close here.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (myIsDisposing || e.CloseReason != CloseReason.UserClosing || UserClosingWindow == null)
                return;
            e.Cancel = true;
            // Mono's caption close button repaints the form after it asks to close, so there the
            // window is removed once the click is done.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                UserClosingWindow(this);
            else
                ((Form)sender).BeginInvoke(UserClosingWindow, this);
        }

        #endregion

        #region DOM and environment

        /// <summary>
        /// The template names the form's undoable parts.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            FormTemplate template = myIsPlaceholderForm ? null : FindTemplate();
            if (myForm != null && template != null)
                template.GetDomSubObjects(myForm, collection);
        }

        public AvalancheEnvironmentForms ParentEnvironment
        {
            get { return myOwner; }
        }

        public string AvalancheEnvironmentName
        {
            get { return "This Window"; }
        }

        public AvalancheForm[] FormSet
        {
            get
            {
                WakeUp();
                return new AvalancheForm[] { myForm };
            }
        }

        public AvalancheForm[] ActiveFormSet
        {
            get { return myForm == null ? new AvalancheForm[0] : new AvalancheForm[] { myForm }; }
        }

        #endregion

        #region PlaceholderForm

        /// <summary>
        /// Stands in for a form whose template is disabled or not installed, so the window keeps
        /// its place and contents until the template is back.
        /// </summary>
        private class PlaceholderForm : AvalancheFormBase
        {
            public PlaceholderForm(string caption)
            {
                Caption = caption;
                Label label = new Label();
                label.Dock = DockStyle.Fill;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Text = "The plug-in that shows this window is not available.";
                Controls.Add(label);
            }

            public override bool AllowHibernation()
            {
                return true;
            }
        }

        #endregion
    }
}
