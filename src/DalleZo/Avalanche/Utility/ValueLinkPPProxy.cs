/*
 * Wraps a value link whose creation string may need pre-processing before the real link can be
 * built. The constructor stores the string, snapshot flag and kit, starts a ValueLinkPreProcessor
 * when ValueLinkPreProcessor.IsForPreProcessing accepts the string, and then tries to build the
 * inner link. Until the inner link exists, Value is null and status comes from the pre-processor.
 * Once built, the inner link's value and status events are re-raised with the proxy itself as the
 * sender. Dispose releases the inner link first, then the pre-processor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.Utility {
	/// <summary>
	/// VLP proxy for value links with pre-processing support
	/// </summary>
	public class ValueLinkPPProxy : IValueLink {
		//events:
		ValueChangedEventHandler myValueChangedEventHandler;
		public event ValueChangedEventHandler ValueChangedEvent {
			add {
				// The handler is updated with a compare-exchange loop. A combined delegate is
				// built from a snapshot of the field and stored only if the field still holds that
				// snapshot; otherwise the loop retries with the newer value, so concurrent add or
				// remove calls do not lose handlers.
				ValueChangedEventHandler oldHandler, latestHandler=myValueChangedEventHandler;
				do {
					oldHandler=latestHandler;
					ValueChangedEventHandler newHandler=
						(ValueChangedEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(
						ref myValueChangedEventHandler, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			remove {
				ValueChangedEventHandler oldHandler, latestHandler=myValueChangedEventHandler;
				do {
					oldHandler=latestHandler;
					ValueChangedEventHandler newHandler=
						(ValueChangedEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(
						ref myValueChangedEventHandler, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			}
		
		StatusChanged myStatusChangedEvent;

		#region IValueLink Members
		public object Value {
			get {
				if(myInner==null) {
					return null;
					}
				return myInner.Value;
				}
			}

		public string CreationString {
			get { return myLinkStr; }
			}

		public bool IsSnapshot {
			get {
				if(myInner!=null) {
					return myInner.IsSnapshot;
					}
				return myIsSnapshot;
				}
			// The flag is stored even when an inner link exists, because initInner passes
			// myIsSnapshot when it creates the inner link without a local kit.
			set {
				if(myInner!=null) {
					myInner.IsSnapshot=value;
					}
				myIsSnapshot=value;
				}
			}

		public void Refresh() {
			if(myInner!=null) {
				myInner.Refresh();
				}
			}

		#endregion
		#region StatusSource Members

		public StatusCode StatusCode {
			// Status falls back in order: the inner link's status, then the pre-processor's error
			// or in-progress state, then Error when neither exists, as after Dispose.
			get {
				if(myInner!=null) {
					return myInner.StatusCode;
					}
				else if(myPreProcessor!=null) {
					if(myPreProcessor.IsError) {
						return StatusCode.Error;
						}
					else {
						return StatusCode.InProgress;
						}
					}
				else {
					return StatusCode.Error;
					}
				}
			}

		public StatusDescription StatusDescription {
			get {
				if(myInner!=null) {
					return myInner.StatusDescription;

					}
				else if(myPreProcessor!=null) {
					if(myPreProcessor.IsError) {
						return new SimpleStatusDescription("Error pre-processing value link");
						}
					else {
						return new SimpleStatusDescription("Resolving pre-processed value link");
						}
					}
				else {
					return new SimpleStatusDescription(StatusCode.Error);
					}
				}
			}

		public event StatusChanged StatusChangedEvent {
			add {
				StatusChanged oldHandler, latestHandler=myStatusChangedEvent;
				do {
					oldHandler=latestHandler;
					StatusChanged newHandler=(StatusChanged)Delegate.Combine(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myStatusChangedEvent, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			remove {
				StatusChanged oldHandler, latestHandler=myStatusChangedEvent;
				do {
					oldHandler=latestHandler;
					StatusChanged newHandler=(StatusChanged)Delegate.Remove(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myStatusChangedEvent, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			}

		#endregion
		#region IDisposable Members

		public void Dispose() {
			deinitInner();
			deinitPreProcessor();
			}

		#endregion
		public IValueLink Inner {
			get { return myInner; }
			}
		#region event handlers
		/// <summary>
		/// Each pre-processor change calls initInner. Once the inner link exists, later changes
		/// only re-raise the status event and do not rebuild the link.
		/// </summary>
		protected virtual void OnPreProcessor_Changed(ValueLinkPreProcessor source) {
			initInner();
			}
		protected virtual void OnInner_StatusChangedEvent(StatusSource source) {
			if(myStatusChangedEvent!=null) {
				myStatusChangedEvent(this);
				}
			}
		protected virtual void OnInner_ValueChangedEvent(IValueLink link) {
			if(myValueChangedEventHandler!=null) {
				myValueChangedEventHandler(this);
				}
			}
		#endregion
		#region preprocessor/inner initialization

		private bool initPreProcessor(string linkStr) {
			if(myPreProcessor==null && ValueLinkPreProcessor.IsForPreProcessing(linkStr)) {
				myPreProcessor=new ValueLinkPreProcessor(linkStr);
				myPreProcessor.Changed+=new ValueLinkPreProcessor.Event(OnPreProcessor_Changed);
				// Calling the handler at once builds the inner link immediately when the
				// pre-processor is already ready.
				OnPreProcessor_Changed(myPreProcessor);
				return true;
				}
			return false;
			}

		private void deinitPreProcessor() {
			if(myPreProcessor!=null) {
				myPreProcessor.Changed-=new ValueLinkPreProcessor.Event(OnPreProcessor_Changed);
				myPreProcessor.Dispose();
				myPreProcessor=null;
				}
			}

		private bool initInner() {
			if(myInner==null) {
				// While pre-processing is unfinished, no inner link is created and false is
				// returned; the proxy keeps reporting the pre-processor's state.
				if(myPreProcessor!=null && !myPreProcessor.IsReady) {
					return false;
					}
				string linkStr=myPreProcessor!=null ? myPreProcessor.ProcessedString : myLinkStr;
				// A local kit takes precedence over the snapshot flag when choosing which
				// GetLinkInternal overload to call.
				if(myLocalKit!=null) {
					myInner=ValueLinkSource.GetLinkInternal(linkStr, myLocalKit);
					}
				else  {
					myInner=ValueLinkSource.GetLinkInternal(linkStr, myIsSnapshot);
					}
				myInner.StatusChangedEvent+=new StatusChanged(OnInner_StatusChangedEvent);
				myInner.ValueChangedEvent+=new ValueChangedEventHandler(OnInner_ValueChangedEvent);

				// Raising both events right after subscribing pushes the first value and status to
				// the proxy's subscribers. The null argument is ignored, because the handlers
				// always pass the proxy itself.
				OnInner_ValueChangedEvent(null);
				OnInner_StatusChangedEvent(null);

				return true;
				}
			else {
				OnInner_StatusChangedEvent(null);
				return false;
				}
			}

		private void deinitInner() {
			if(myInner!=null) {
				// Handlers are detached before Dispose so the released link cannot call back into
				// the proxy. Clearing myInner makes Value return null and status fall back to the
				// pre-processor.
				myInner.StatusChangedEvent-=new StatusChanged(OnInner_StatusChangedEvent);
				myInner.ValueChangedEvent-=new ValueChangedEventHandler(OnInner_ValueChangedEvent);
				myInner.Dispose();
				myInner=null;
				}
			}
		#endregion

		public ValueLinkPPProxy(string linkStr, bool isSnapshot, Kit localKit) {
			myLinkStr=linkStr;
			myIsSnapshot=isSnapshot;
			myLocalKit=localKit;
			initPreProcessor(myLinkStr);
			initInner();
			}

		#region data members
		string myLinkStr;
		bool myIsSnapshot;
		Kit myLocalKit;
		ValueLinkPreProcessor myPreProcessor;
		IValueLink myInner;
		#endregion
		}
	}
