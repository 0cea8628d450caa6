/*
 * Wraps a COM control for use on a Windows Forms surface by deriving from AxHost. AxHost calls
 * AttachInterfaces to cast the hosted object into ocx, and CreateSink to register an event
 * multicaster on the control's connection point; DetachSink disconnects that registration. Each
 * property and method forwards to ocx once it is set. Log events are delivered to subscribers
 * through RaiseOnLog, which invokes whatever handlers the Log accessors have stored.
 */
namespace AxDradaLix
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Wrapper for ActiveX Control: 'DradaLix.QUAREVIATraderXCommon'
    /// </summary>
    [DesignTimeVisible(true), AxHost.ClsidAttribute("{DE435309-78EC-4D7C-B79A-C0F1C4EDE719}")]
    public class AxQUAREVIATraderXCommon : AxHost
    {
        /// <summary>
        /// Stays null until AttachInterfaces succeeds; every member checks it first and throws
        /// InvalidActiveXStateException naming itself and the access kind, so calls made before the
        /// control exists fail with that exception.
        /// </summary>
        private DradaLix._DCQGTraderXCommon ocx;

        // OCX properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(5)]
        public virtual String UserId { get { return ocx == null ? throw new InvalidActiveXStateException(nameof(UserId), ActiveXInvokeKind.PropertyGet) : ocx.UserId; } set { if (ocx == null) throw new InvalidActiveXStateException(nameof(UserId), ActiveXInvokeKind.PropertySet); ocx.UserId = value; } }

        /// <summary>
        /// Read-only: it exposes the control's State under another name and has no setter; Hidden
        /// keeps the designer from writing its value into generated code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(3)]
        public virtual DradaLix.eLoginState CtlState { get { return ocx == null ? throw new InvalidActiveXStateException(nameof(CtlState), ActiveXInvokeKind.PropertyGet) : ocx.State;}}

        /// <summary>Multicasting version of _DCQGTraderXCommonEvent_LogEventHandler</summary>
        private _DCQGTraderXCommonEvents_LogEventHandler Log_LogEventHandler;

        /// <summary>
        /// Custom accessors update the handler field without a lock, so subscribers can be added or
        /// removed from several threads at once.
        /// </summary>
        public event _DCQGTraderXCommonEvents_LogEventHandler Log
        {
            add
            {
                _DCQGTraderXCommonEvents_LogEventHandler log_LogEventHandler;
                _DCQGTraderXCommonEvents_LogEventHandler oldValue = Log_LogEventHandler;
                // Combine onto a snapshot, then publish it only if the field still holds that
                // snapshot; if another thread changed it meanwhile, CompareExchange returns the
                // newer value and the loop retries with it.
                do
                {
                    log_LogEventHandler = oldValue;
                    _DCQGTraderXCommonEvents_LogEventHandler newValue = (_DCQGTraderXCommonEvents_LogEventHandler)Delegate.Combine(
                        log_LogEventHandler,
                        value);
                    oldValue = System.Threading.Interlocked.CompareExchange<_DCQGTraderXCommonEvents_LogEventHandler>
                        (ref Log_LogEventHandler, newValue, log_LogEventHandler);
                } while ((object)oldValue != (object)log_LogEventHandler);
            }
            remove
            {
                _DCQGTraderXCommonEvents_LogEventHandler log_LogEventHandler;
                _DCQGTraderXCommonEvents_LogEventHandler oldValue = Log_LogEventHandler;
                // Same retry loop as add; removing a handler that was never added leaves the list
                // unchanged, and removing the last one stores null.
                do
                {
                    log_LogEventHandler = oldValue;
                    _DCQGTraderXCommonEvents_LogEventHandler newValue = (_DCQGTraderXCommonEvents_LogEventHandler)Delegate.Remove(
                        log_LogEventHandler,
                        value);
                    oldValue = System.Threading.Interlocked.CompareExchange<_DCQGTraderXCommonEvents_LogEventHandler>
                        (ref Log_LogEventHandler, newValue, log_LogEventHandler);
                } while ((object)oldValue != (object)log_LogEventHandler);
            }
        }

        // OCX methods
        public virtual void Logon(String userName, String password) {
            if (ocx == null) throw new InvalidActiveXStateException(nameof(Logon), ActiveXInvokeKind.MethodInvoke);
            ocx.Logon(userName, password);
        }
        public virtual void Logoff() {
            if (ocx == null) throw new InvalidActiveXStateException(nameof(Logoff), ActiveXInvokeKind.MethodInvoke);
            ocx.Logoff();
        }
        public virtual void ProposeSymbol(String symbol) {
            if (ocx == null) throw new InvalidActiveXStateException(nameof(ProposeSymbol), ActiveXInvokeKind.MethodInvoke);
            ocx.ProposeSymbol(symbol);
        }

        // ctor
        public AxQUAREVIATraderXCommon() : base("de435309-78ec-4d7c-b79a-c0f1c4ede719") {}

        // implementation of eventMulticaster
        private AxQUAREVIATraderXCommonEventMulticaster eventMulticaster;

        // implementation cookie
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Links the multicaster to the control's event interface; the cookie keeps that connection
        /// so DetachSink can undo it.
        /// </summary>
        protected override void CreateSink() {
            try
            {
                eventMulticaster = new AxQUAREVIATraderXCommonEventMulticaster(this);
                cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, eventMulticaster, typeof(DradaLix._DCQGTraderXCommonEvents));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If CreateSink never set cookie, this call throws and the catch ends the method.
        /// </summary>
        protected override void DetachSink() {
            try
            {
                cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }
        protected override void AttachInterfaces() {
            try
            {
                // Casting the COM object to the interface fails with an exception if it is not
                // supported, leaving ocx null.
                this.ocx = (DradaLix._DCQGTraderXCommon)this.GetOcx();
            }
            catch (Exception)
            {
            }
        }

        internal void RaiseOnLog(object sender, _DCQGTraderXCommonEvents_LogEvent e)
        {
            // With no subscribers the field is null and the event is dropped.
            if (Log_LogEventHandler != null)
            {
                this.Log_LogEventHandler(sender, e);
            }
        }
    }

    /// <summary>
    /// Carries the single string value reported by a Log event.
    /// </summary>
    public class _DCQGTraderXCommonEvents_LogEvent
    {
        public string pValue;
        public _DCQGTraderXCommonEvents_LogEvent(
            string pValue)
        {
            this.pValue=pValue;
        }
    }

    public delegate void _DCQGTraderXCommonEvents_LogEventHandler(object sender, _DCQGTraderXCommonEvents_LogEvent e);
}
