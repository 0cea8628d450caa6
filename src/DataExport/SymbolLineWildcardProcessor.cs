/*
 * Combines several wildcard symbol downloads, parsed from one symbol line, into a single status
 * source. The constructor creates one sub-processor per parsed entry and subscribes to each. Any
 * child status change recomputes the composite status, and StatusChangedEvent is raised only when
 * that status differs from the last one raised. Symbols gathers the downloaded symbols of all
 * children.
 */
using System.Collections;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DataExport
{
	public class SymbolLineWildcardProcessor: StatusSource
	{
		public
		SymbolLineWildcardProcessor(Kit kit, string symbolLine, bool includeExpired)
		{
			mySymbolLine= symbolLine;

			SymbolWildcardParser.ParsedInfo[] parsedInfo= SymbolWildcardParser.Parse(symbolLine);
			mySingleProcessors= new SingleSymbolWildcardProcessor[parsedInfo.Length];
			for(int i= 0; i < parsedInfo.Length; i++){
				mySingleProcessors[i]= new SingleSymbolWildcardProcessor(kit, parsedInfo[i], includeExpired);
				mySingleProcessors[i].StatusChangedEvent+=new StatusChanged(SymbolWildcardProcessor_StatusChangedEvent);
			}
			
			// Records the initial composite status; no subscriber can exist yet, so this only sets
			// the baseline that later changes are compared with.
			FireStatus();
		}
		
		public void
		Dispose() {
			if(mySingleProcessors != null){
				foreach(SingleSymbolWildcardProcessor proc in mySingleProcessors){
					proc.Dispose();
				}
				mySingleProcessors= null;
			}
		}

		#region StatusSource Members

		public StatusDescription
		StatusDescription {
			get {	return new SimpleStatusDescription(StatusCode);	}
		}

		public event StatusChanged
		StatusChangedEvent;

		public StatusCode
		StatusCode {
			get {
				return CompositeStatus;
			}
		}

		#endregion //StatusSource Members

		public string[]
		Symbols {
			get {
				ArrayList symbols= new ArrayList();
				foreach(SingleSymbolWildcardProcessor proc in mySingleProcessors){
					symbols.AddRange(proc.DownloadedSymbols);
				}
				// Symbols keep the children's parse order, and duplicates across children are not
				// removed.
				return (string[])symbols.ToArray(typeof(string));
			}
		}

		//================================
		private void
		FireStatus() {
			FireStatus(CompositeStatus);
		}
		private void
		FireStatus(StatusCode statusCode) {
			if(statusCode != myLastFiredStatus){
				myLastFiredStatus= statusCode;
				if(StatusChangedEvent != null){
					StatusChangedEvent(this);
				}
			}
		}
		private StatusCode
		CompositeStatus {
			get {
				// Error is sticky: once any child has reported Error, the result stays Error even
				// if that child later recovers.
				if(myInError){
					return StatusCode.Error;
				}
				bool isBusy= false;
				if(mySingleProcessors != null){
					foreach(SingleSymbolWildcardProcessor proc in mySingleProcessors){
						if(proc.StatusCode == StatusCode.Error){
							myInError= true;
						} else if(proc.StatusCode == StatusCode.Busy){
							isBusy= true;
						}
					}
				}
				if(myInError){
					return StatusCode.Error;
				}
				// Error outranks Busy, which outranks Idle, so one busy child among idle ones
				// gives Busy.
				return isBusy ? StatusCode.Busy : StatusCode.Idle;
			}
		}

		private void
		SymbolWildcardProcessor_StatusChangedEvent(StatusSource source) {
			FireStatus();
		}

		private string mySymbolLine;
		private SingleSymbolWildcardProcessor[] mySingleProcessors;
		private bool myInError= false;
		private StatusCode myLastFiredStatus= StatusCode.Error;
	}
}
