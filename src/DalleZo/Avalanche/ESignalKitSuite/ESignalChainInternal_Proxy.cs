/*
 * Forwards the chain interface to an inner chain that can be replaced at runtime. It re-raises the
 * inner chain's status and contents events as its own, with itself as the sender. Without an inner
 * chain the properties return null, 0 or false. Subclasses override OnChainStatusChanged and
 * OnChainContentsChanged to react before the events are re-raised.
 */
using System;

namespace DalleZo.Avalanche.ESignalKitSuite
{

	
	
	public class ESignalChainInternal_Proxy : IESignalChainInternal
	{
		protected IESignalChainInternal myInner;
		
		public ESignalChainInternal_Proxy(IESignalChainInternal inner)
		{
			myInner = null;
			SetInner(inner);
		}
		
		public ESignalChainInternal_Proxy()
		{
			myInner = null;
		}
		
		public virtual void Dispose()
		{
			SetInner(null);
		}
		
		/// <summary>
		/// Unsubscribes from the old inner chain before subscribing to the new one, so a replaced
		/// chain no longer reaches this proxy. Removing with a new delegate instance works because
		/// delegates compare by target and method. Both events are then raised so listeners re-read
		/// the state, including on null from Dispose. It is also called from the constructor,
		/// before a subclass constructor body has run.
		/// </summary>
		public void SetInner(IESignalChainInternal inner)
		{
			if (myInner != null)
			{
				myInner.ChainStatusChanged -= new EventHandler(OnInnerChainStatusChanged);
				myInner.ChainContentsChanged -= new EventHandler(OnInnerChainContentsChanged);
			}
			myInner = inner;
			if (inner != null)
			{
				myInner.ChainStatusChanged += new EventHandler(OnInnerChainStatusChanged);
				myInner.ChainContentsChanged += new EventHandler(OnInnerChainContentsChanged);
			}
			OnChainStatusChanged();
			OnChainContentsChanged();
		}
		
		public virtual string Root
		{
			get
			{
				// Reads the field once, so the null check and the call use the same reference.
				IESignalChainInternal inner = myInner;
				if (inner != null)
					return inner.Root;
				return null;
			}
		}
		
		public virtual int Count
		{
			get
			{
				IESignalChainInternal inner = myInner;
				if (inner != null)
					return inner.Count;
				return 0;
			}
		}
		
		public virtual bool IsReady
		{
			get
			{
				bool ret;
				IESignalChainInternal inner;
				inner = myInner;
				if (inner != null)
					ret = inner.IsReady;
				else
					ret = false;
				return ret;
			}
		}
		
		public virtual bool IsError
		{
			get
			{
				bool ret;
				IESignalChainInternal inner;
				inner = myInner;
				if (inner != null)
					ret = inner.IsError;
				else
					ret = false;
				return ret;
			}
		}
		
		public virtual string ErrorMessage
		{
			get
			{
				IESignalChainInternal inner = myInner;
				if (inner != null)
					return inner.ErrorMessage;
				return null;
			}
		}
		
		public virtual ESignalChainItemInternal GetItemAt(int index)
		{
			return myInner.GetItemAt(index);
		}
		
		protected virtual void OnChainStatusChanged()
		{
			raise_ChainStatusChanged(this, null);
		}
		
		protected virtual void OnChainContentsChanged()
		{
			raise_ChainContentsChanged(this, null);
		}
		
		protected void OnInnerChainStatusChanged(object src, EventArgs args)
		{
			OnChainStatusChanged();
		}
		
		protected void OnInnerChainContentsChanged(object src, EventArgs args)
		{
			OnChainContentsChanged();
		}
        public virtual event EventHandler ChainStatusChanged;

        protected virtual void raise_ChainStatusChanged(object i1, EventArgs i2)
		{
			if (ChainStatusChanged != null)
				ChainStatusChanged(i1, i2);
		}
		
		public virtual event EventHandler ChainContentsChanged;
		protected virtual void raise_ChainContentsChanged(object i1, EventArgs i2)
		{
			if (ChainContentsChanged != null)
				ChainContentsChanged(i1, i2);
		}
	}
}
