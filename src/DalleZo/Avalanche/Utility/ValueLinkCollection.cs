using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
#if FRAMEWORK_35
#else
using System.Collections.Concurrent;
#endif
using DalleZo.Avalanche.Utility;
using System.Threading;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.Utility {
	/// <summary>
	/// Represents a collection of value links
	/// </summary>
	public class ValueLinkCollection:StatusSource, IDisposable, IFormatDefSource, ILastTimeSource {
		/// <summary>
		/// Value changed event
		/// </summary>
		public event ValueChangedEventHandler ValueChangedEvent {
			add {
				ValueChangedEventHandler oldHandler, latestHandler=myValueChangedEvent;
				do {
					oldHandler=latestHandler;
					ValueChangedEventHandler newHandler=(ValueChangedEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myValueChangedEvent, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			remove {
				ValueChangedEventHandler oldHandler, latestHandler=myValueChangedEvent;
				do {
					oldHandler=latestHandler;
					ValueChangedEventHandler newHandler=(ValueChangedEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myValueChangedEvent, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			}
		ValueChangedEventHandler myValueChangedEvent;

		/// <summary>
		/// Handler of the links' ValueChangedEvent
		/// </summary>
		/// <param name="valueLink"></param>
		protected virtual void OnValueChanged(IValueLink valueLink) {
			if(myValueChangedEvent!=null) {
				myValueChangedEvent(valueLink);
				}
			}

		/// <summary>
		/// StatusSource implementation
		/// </summary>
		public virtual StatusCode StatusCode {
			get { return myStatus.StatusCode; }
			}

		/// <summary>
		/// StatusSource implementation
		/// </summary>
		public virtual StatusDescription StatusDescription {
			get { return myStatus.StatusDescription; }
			}

		/// <summary>
		/// StatusSource implementation
		/// </summary>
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
		StatusChanged myStatusChangedEvent;

		/// <summary>
		/// Handler of combined status changing
		/// </summary>
		/// <param name="source"></param>
		protected virtual void OnStatusChanged(StatusSource source) {
			if(myStatusChangedEvent!=null) {
				myStatusChangedEvent(source);
				}
			}

		/// <summary>
		/// Format definition changed event
		/// </summary>
		public event FormatDefChangedEventHandler FormatDefChangedEvent {
			add { 
				FormatDefChangedEventHandler oldHandler, latestHandler=myFormatDefChangedEventHandler;
				do {
					oldHandler=latestHandler;
					FormatDefChangedEventHandler newHandler=(FormatDefChangedEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myFormatDefChangedEventHandler, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			remove {
				FormatDefChangedEventHandler oldHandler, latestHandler=myFormatDefChangedEventHandler;
				do {
					oldHandler=latestHandler;
					FormatDefChangedEventHandler newHandler=(FormatDefChangedEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myFormatDefChangedEventHandler, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			}
		FormatDefChangedEventHandler myFormatDefChangedEventHandler;

		/// <summary>
		/// Gets a vslue indicating whether format definition is available.
		/// For this class, it always returns true
		/// </summary>
		public bool IsFormatDefAvailable { get { return true; } }

		/// <summary>
		/// Gets the combined format definition
		/// </summary>
		public FormatDefinition FormatDef { 
			get { 
				if(myCombinedFormatDef==null) {
					myCombinedFormatDef=CalcCombinedFormatDef();
					}
				return myCombinedFormatDef;
				}
			}
		FormatDefinition myCombinedFormatDef;

		/// <summary>
		/// Calculates the combined format def
		/// </summary>
		/// <returns></returns>
		private FormatDefinition CalcCombinedFormatDef() {
			bool hasDecimals=false;
			int maxNumDecimals=-1;
			FormatDefinition nonDecimalFormatDef=null;
			bool hasVariousNonDecimal=false;
			foreach(object ovLink in myHash.Values) {
				IValueInfo ivInfo=ovLink as IValueInfo;
				if(ivInfo!=null) {
					FormatDefinition formatDef=ivInfo.LiveFormatDef.FormatDef;
					if(formatDef.IsDecimal) {
						hasDecimals=true;
						if(formatDef.NumDecimals>maxNumDecimals) {
							maxNumDecimals=formatDef.NumDecimals;
							}
						}
					else {
						if(!hasVariousNonDecimal) {
							if(nonDecimalFormatDef==null) {
								nonDecimalFormatDef=formatDef;
								}
							else {
								if(!nonDecimalFormatDef.Equals(formatDef)) {
									hasVariousNonDecimal=true;
									}
								}
							}
						}
					}
				}
			// decide
			if(hasDecimals) {
				FormatDefinition decDef=FormatDefinition.Create(maxNumDecimals, 1, 1);
				return decDef;
				}
			else if(hasVariousNonDecimal || nonDecimalFormatDef==null) {
				FormatDefinition naDef=FormatDefinition.Create(5, 1, 1);
				return naDef;
				}
			else {
				return nonDecimalFormatDef;
				}
			}

		/// <summary>
		/// IValueInfo delegate for tracing of format def changes
		/// </summary>
		/// <param name="info"></param>
		private void OnValueInfoChanged(IValueInfo info) {
			if(myCombinedFormatDef!=null) {
				myCombinedFormatDef=null;
				if(myFormatDefChangedEventHandler!=null) {
					myFormatDefChangedEventHandler(this);
					}
				}
			}

		/// <summary>
		/// Last time changed event
		/// </summary>
		public event LastTimeChangedEventHandler LastTimeChangedEvent {
			add { 
				LastTimeChangedEventHandler oldHandler, latestHandler=myLastTimeChangedEventHandler;
				do {
					oldHandler=latestHandler;
					LastTimeChangedEventHandler newHandler=(LastTimeChangedEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myLastTimeChangedEventHandler, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			remove {
				LastTimeChangedEventHandler oldHandler, latestHandler=myLastTimeChangedEventHandler;
				do {
					oldHandler=latestHandler;
					LastTimeChangedEventHandler newHandler=(LastTimeChangedEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler=Interlocked.CompareExchange(ref myLastTimeChangedEventHandler, newHandler, oldHandler);
					}
				while(latestHandler!=oldHandler);
				}
			}
		LastTimeChangedEventHandler myLastTimeChangedEventHandler;

		/// <summary>
		/// Gets a vslue indicating whether last time is available
		/// </summary>
		public bool IsLastTimeAvailable { get { return IsDefined(LastTime); } }

		/// <summary>
		/// Gets the combined last time
		/// </summary>
		public DateTime LastTime {
			get {
				if(IsUndefined(myCombinedLastTime)) {
					CalcCombinedLastTime();
					}
				return myCombinedLastTime;
				}

			}
		DateTime myCombinedLastTime=UndefinedDateTime;
		static readonly DateTime UndefinedDateTime=Avalanche.Value.UndefinedDateTime;

		/// <summary>
		/// Gets combie last time zone offset
		/// </summary>
		public TimeZoneOffset LastTimeZoneOffset {
			get { 
				if(myCombinedTimeZoneOffset==null) {
					CalcCombinedLastTime();
					}
				return myCombinedTimeZoneOffset; 
				}
			}
		TimeZoneOffset myCombinedTimeZoneOffset;

		/// <summary>
		/// Calculates combined last time
		/// </summary>
		private void CalcCombinedLastTime() {
			CalcCombinedLastTime(out myCombinedLastTime, out myCombinedTimeZoneOffset);
			}

		/// <summary>
		/// Calculates combined last time out paramateres
		/// </summary>
		/// <param name="combinedDateTime"></param>
		private void CalcCombinedLastTime(out DateTime combinedDateTime, out TimeZoneOffset combinedTimeZoneOffset) {
			combinedDateTime=UndefinedDateTime;
			combinedTimeZoneOffset=null;
			foreach(object ovLink in myHash.Values) {
				ILastTimeSource ltSource=ovLink as ILastTimeSource;
				if(ltSource!=null && ltSource.IsLastTimeAvailable) {
					if(IsUndefined(combinedDateTime) || combinedDateTime<ltSource.LastTime) {
						combinedDateTime=ltSource.LastTime;
						combinedTimeZoneOffset=ltSource.LastTimeZoneOffset;
						}
					}
				}
			}

		/// <summary>
		/// LastTime change handler
		/// </summary>
		/// <param name="ltSource"></param>
		private void OnLastTimeChanged(ILastTimeSource ltSource) {
			if(IsUndefined(myCombinedLastTime)) {
				return;
				}

			if(ltSource.IsLastTimeAvailable && ltSource.LastTime<=myCombinedLastTime) {
				return;
				}
			if(ltSource.IsLastTimeAvailable) {
				myCombinedLastTime=ltSource.LastTime;
				myCombinedTimeZoneOffset=ltSource.LastTimeZoneOffset;
				}
			else {
				myCombinedLastTime=UndefinedDateTime;
				}
			if(myLastTimeChangedEventHandler!=null) {
				myLastTimeChangedEventHandler(this);
				}
			}

		#region helpers
		/// <summary>
		/// IDateTime test
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		static bool IsDefined(DateTime dt) { return DalleZo.Avalanche.Value.IsDefined(dt); }

		/// <summary>
		/// IDateTime test
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		static bool IsUndefined(DateTime dt) { return DalleZo.Avalanche.Value.IsUndefined(dt); }
		#endregion
		#region constructors
		/// <summary>
		/// Creates a new ValueLinkCollection instance
		/// </summary>
		public ValueLinkCollection() {
			myStatus.StatusChangedEvent+=new StatusChanged (OnStatusChanged);
			}

		/// <summary>
		/// Removes all links
		/// </summary>
		public virtual void Dispose() {
			Clear();
			myStatus.StatusChangedEvent-=new StatusChanged (OnStatusChanged);
			}
		#endregion
		#region links
		/// <summary>
		/// Removes all links
		/// </summary>
		public void Clear() {
			foreach(object ov in myHash.Values) {
				IValueLink ivLink=ov as IValueLink;
				ivLink.ValueChangedEvent-=new ValueChangedEventHandler(OnValueChanged);
				myStatus.Remove(ivLink);
				IValueInfo ivInfo=ivLink as IValueInfo;
				if(ivInfo!=null) {
					ivInfo.ValueInfoChangedEvent-=new ValueInfoChangedHandler(OnValueInfoChanged);
					}
				ILastTimeSource ltSource=ivLink as ILastTimeSource;
				if(ltSource!=null) {
					ltSource.LastTimeChangedEvent-=new LastTimeChangedEventHandler(OnLastTimeChanged);
					}
				ivLink.Dispose();
				}
			myHash.Clear();
			}

		/// <summary>
		/// Adds a link
		/// </summary>
		public void AddLink(string linkStr) {
			if(myHash.Contains(linkStr)) {
				return;
				}
			IValueLink link=ValueLinkSource.GetLink("fld:"+linkStr, false);
			link.ValueChangedEvent+=new ValueChangedEventHandler(OnValueChanged);
			myStatus.Add(link);
			IValueInfo liveLink=link as IValueInfo;
			if(liveLink!=null) {
				liveLink.ValueInfoChangedEvent+=new ValueInfoChangedHandler(OnValueInfoChanged);
				}
			ILastTimeSource ltSource=link as ILastTimeSource;
			if(ltSource!=null) {
				ltSource.LastTimeChangedEvent+=new LastTimeChangedEventHandler(OnLastTimeChanged);
				}
			myHash.Add(linkStr, link);
			}

		/// <summary>
		/// Finds a link corresponding to a key
		/// </summary>
		/// <param name="linkStr"></param>
		public IValueLink FindLink(string linkStr) {
			return myHash[linkStr] as IValueLink;
			}

		/// <summary>
		/// Gets the value of a link by a key, given in myHash
		/// </summary>
		public object GetValue(string linkStr) {
			if(!myHash.Contains(linkStr)) {
				return null;
				}
			IValueLink link=myHash[linkStr] as IValueLink;
			object linkValue=link.Value;
			if(linkValue!=null && linkValue.GetType()==typeof(Price)) {
				linkValue=(double)(Price)linkValue;
				}
			return linkValue;
			}
		#region attributes
		Hashtable myHash=new Hashtable();
		CompositeStatus myStatus=new CompositeStatus();
		#endregion
		#endregion
		}
	}
