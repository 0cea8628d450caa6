/*
 * Implements the event interface, forwarding each Log callback to the owning control as a wrapped
 * event via its RaiseOnLog.
 */
namespace AxDradaLix
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class AxQUAREVIATraderXCommonEventMulticaster : DradaLix._DCQGTraderXCommonEvents
	{
		private AxDradaLix.AxQUAREVIATraderXCommon parent;
        public AxQUAREVIATraderXCommonEventMulticaster(AxDradaLix.AxQUAREVIATraderXCommon parent)
		{
			this.parent = parent;
		}
		public virtual void Log(string pValue)
		{
			_DCQGTraderXCommonEvents_LogEvent e = new _DCQGTraderXCommonEvents_LogEvent(pValue);
			// The parent is passed as the sender, so handlers see the control, not this
			// multicaster.
			parent.RaiseOnLog(parent, e);
		}
	}
}
