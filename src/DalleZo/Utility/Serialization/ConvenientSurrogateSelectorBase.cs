/*
 * Base for surrogate selectors that keep a singly linked chain. ChainSelector appends a new
 * selector at the end by handing it on to the last link, and GetNextSelector returns only the
 * immediate next one.
 */
namespace DalleZo.Utility.Serialization {
	using System;
	using System.Runtime.Serialization;


	public abstract class ConvenientSurrogateSelectorBase : ISurrogateSelector {
		private ISurrogateSelector myChainedSurrogate;

		public abstract ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector);
		public virtual void ChainSelector(ISurrogateSelector selector) {
			if (myChainedSurrogate != null) {
				myChainedSurrogate.ChainSelector(selector);
			}
			else {
				myChainedSurrogate = selector;
			}
		}

		public virtual ISurrogateSelector GetNextSelector() {
			return myChainedSurrogate;
		}
	}
}
