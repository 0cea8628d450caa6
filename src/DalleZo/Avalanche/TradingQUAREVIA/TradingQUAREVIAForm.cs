/*
 * Hosts an ActiveX trading control in a form, but keeps it inside its panel only while the form is
 * shown. SetVisibleCore removes the control from the panel before the form hides. It adds the
 * control back once the form is visible, has a handle and has an MDI parent. Moves and resizes in
 * the normal window state are reported to the shared TradingQUAREVIATemplate.Instance. Dispose
 * tells that template the form is gone.
 */
using System;
using System.Runtime.Serialization;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.TradingQUAREVIA
{
	/// <summary>
	/// A window hosting the trading control
	/// </summary>
	[Serializable]
	public class TradingQUAREVIAForm 
		: AvalancheFormBase
		, ISerializable
		, DomObjectContainer 
		, DomObject
	{
        /// <summary>
        /// Created in InitializeComponent but not added to any container there; its parent is set
        /// and cleared only by AttachAx and DetachAx.
        /// </summary>
        private AxDradaLix.AxQUAREVIATraderXCommon axQUAREVIATraderXCommon;
        /// <summary>
        /// The only container the ActiveX control is placed in; IsAxAttached tests membership in
        /// this panel's Controls.
        /// </summary>
        private Panel myAxPanel;
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructor
		/// </summary>
		public TradingQUAREVIAForm()
		{
			InitializeComponent();
            Caption = "Trade";
            ConnectAxEvents();
		}

        private void ConnectAxEvents()
        {
		}

		private void OnaxQUAREVIATraderXCommon_Log(object sender, AxDradaLix._DCQGTraderXCommonEvents_LogEvent e)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="kit"></param>
		/// <param name="template"></param>
		public TradingQUAREVIAForm(Kit kit, FormTemplate template)
		{
			InitializeComponent();
            Caption = "Trade";
			myTemplate = template;
            ConnectAxEvents();
		}

		/// <summary>
		/// user window deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public TradingQUAREVIAForm(SerializationInfo info, StreamingContext context) 
		{	
			// Nothing is read from info, so a restored window starts from the designer layout; the
			// template then takes its Bounds.
			InitializeComponent();
            Caption = "Trade";
            ConnectAxEvents();
		}

        #region DomObjectContainer
        /// <summary>
        /// No values are written, so serialization stores none of this form's own state.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        public void GetDomSubObjects(DomObjectCollection collection)
        {
        }

        public void ApplyProperties()
        {
        }
        #endregion



		private void ConnectHeadersEvents()
		{
		}

        public override bool AllowHibernation()
        {
            // currently any typical page setup will not allow hibernation
            return false;
        }

        [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                System.GC.SuppressFinalize(this);
            }

            if (disposing)
            {
                // Release the form instance from the template
                TradingQUAREVIATemplate.Instance.NotifyFormDisposed();

                // An attached control is a child of myAxPanel, which is in this form's Controls
                // and is disposed with them by base.Dispose. Only a detached control must be
                // disposed here. Nulling the field makes AttachAx refuse to attach it again.
                if (!IsAxAttached)
                {
                    axQUAREVIATraderXCommon.Dispose();
                    axQUAREVIATraderXCommon = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TradingQUAREVIAForm));
            this.axQUAREVIATraderXCommon = new AxDradaLix.AxQUAREVIATraderXCommon();
            this.myAxPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.axQUAREVIATraderXCommon)).BeginInit();
            this.SuspendLayout();
            this.axQUAREVIATraderXCommon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axQUAREVIATraderXCommon.Enabled = true;
            this.axQUAREVIATraderXCommon.Location = new System.Drawing.Point(0, 0);
            this.axQUAREVIATraderXCommon.Name = "axQUAREVIATraderXCommon";
            this.axQUAREVIATraderXCommon.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axQUAREVIATraderXCommon.OcxState")));
            this.axQUAREVIATraderXCommon.Size = new System.Drawing.Size(740, 360);
            this.axQUAREVIATraderXCommon.TabIndex = 0;
            this.myAxPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myAxPanel.Location = new System.Drawing.Point(0, 0);
            this.myAxPanel.Name = "myAxPanel";
            this.myAxPanel.Size = new System.Drawing.Size(740, 360);
            this.myAxPanel.TabIndex = 1;
            this.ClientSize = new System.Drawing.Size(740, 360);
            this.Controls.Add(this.myAxPanel);
            this.Name = "TradingQUAREVIAForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Trade";
            ((System.ComponentModel.ISupportInitialize)(this.axQUAREVIATraderXCommon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Minimized or maximized geometry is not sent, so the template keeps the restore size
            // for the next NewForm. The template ignores reports while myFormValid is false.
            // NewForm sets Bounds during that window, so the events raised by that assignment are
            // dropped.
            if (WindowState == FormWindowState.Normal)
            {
                TradingQUAREVIATemplate.Instance.OnBoundsChanged(this.Bounds);
            }
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            if (WindowState == FormWindowState.Normal)
            {
                // Same rule as in OnSizeChanged: only normal-state positions are stored by the
                // template.
                TradingQUAREVIATemplate.Instance.OnBoundsChanged(this.Bounds);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public override void onActivate(Form parent)
        {
            base.onActivate(parent);
        }

        public override void onDeactivate(Form parent)
        {
            base.onDeactivate(parent);
        }


        private bool IsAxAttached
        {
            get
            {
                // Attachment means only membership in myAxPanel.Controls, not visibility or handle
                // state.
                return myAxPanel.Controls.Contains(axQUAREVIATraderXCommon);
            }
        }

        /// <summary>
        /// Attach to the form
        /// </summary>
        private void AttachAx()
        {
            if (Disposing || axQUAREVIATraderXCommon == null)
            {
                // the form is disposed but we've just got SetVisibleCore
                return;
            }
            // Guarding on membership keeps the control from being added twice and runs the global
            // handler hookup only when it is actually added.
            if (!myAxPanel.Controls.Contains(axQUAREVIATraderXCommon))
            {
                this.myAxPanel.Controls.Add(axQUAREVIATraderXCommon);
                GlobalExceptionHandler.AttachGlobalExceptionHandlers();
            }
        }

        /// <summary>
        /// Detach from the form
        /// </summary>
        private void DetachAx()
        {
            // The field is null after Dispose, so the null check lets DetachAx run safely late in
            // teardown.
            if (axQUAREVIATraderXCommon != null && myAxPanel.Controls.Contains(axQUAREVIATraderXCommon))
            {
                this.myAxPanel.Controls.Remove(axQUAREVIATraderXCommon);
            }
        }

        /// <summary>
        /// Ensures that the control is being displayed within the parent's parent <see cref="MdiParent"/>.
        /// </summary>
        private void MakeAxVisible()
        {
            if (!IsAxAttached)
            {
                this.AttachAx();
            }
        }

        /// <summary>
        /// Override to ensure that the control is being displayed within the parent's parent <see cref="MdiParent"/>.
        /// </summary>
        /// <param name="becomeVisible"></param>
        protected override void SetVisibleCore(bool becomeVisible)
        {
            // Remove Ax control before raising the Hide event.
            if (Visible && !becomeVisible && IsAxAttached)
            {
                // Visible is read before base.SetVisibleCore, so only a real change from visible
                // to hidden detaches the control.
                DetachAx();
            }

            base.SetVisibleCore(becomeVisible);
            // Add form to parent upon becoming visible.
            if (Visible)
            {
                // Runs after the base call, so Visible already reflects the new state. Without a
                // handle or MDI parent the control stays detached until a later SetVisibleCore
                // call meets both conditions.
                if (becomeVisible && IsHandleCreated && MdiParent != null)
                {
                    this.MakeAxVisible();
                }
            }
        }
    }
}
