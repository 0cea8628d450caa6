/*
 * A surrogate selector that hands a RefCountedSurrogate to every non-interface RefCounted type,
 * wrapping whatever surrogate the next selector supplies, and forwards other types unchanged. All
 * those surrogates share one list. After deserialization FinishDeserialization decrements each
 * recorded object whose count exceeds one.
 */
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;
using System;
using System.Collections;


namespace DalleZo.Utility
{
	public class RefCountedSurrogateSelector : ConvenientSurrogateSelectorBase, DeserializationFinalizationPackage
	{
		/// <summary>
		/// Filled by the surrogates and never cleared, so each DecrementAll call decrements the
		/// same objects again.
		/// </summary>
		private ArrayList myObjects;

		public RefCountedSurrogateSelector()
		{
			myObjects = new ArrayList();
		}

		public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
		{
			// Both arguments are checked through Param.NotNull.
			Param.NotNull(type, context);

			if (type.IsInterface)
			{
				selector = null;
				return null; // no object data needed for interfaces
			}

			if (typeof(RefCounted).IsAssignableFrom(type))
			{
				ISurrogateSelector nextSurrogateSelector = null;
				ISerializationSurrogate nextSurrogate = null;

				ISurrogateSelector nextSelector = GetNextSelector();
				if (nextSelector != null)
					nextSurrogate = nextSelector.GetSurrogate(type, context, out nextSurrogateSelector);

				// Returning this selector means further lookups for this type come back through
				// the chain starting here.
				selector = this;
				return new RefCountedSurrogate(nextSurrogate, nextSurrogateSelector, myObjects);
			}

			ISurrogateSelector nextSelectToBePassedTo = GetNextSelector();
			if (nextSelectToBePassedTo != null)
				return nextSelectToBePassedTo.GetSurrogate(type, context, out selector);

			selector = null;
			return null;
		}

		public void DecrementAll()
		{
			DecrementAll(true);
		}

		public void DecrementAll(bool onlyRefCountsGT1)
		{
			// Called after object tree has been deserialized

			foreach (RefCounted obj in myObjects)
			{
				// Example: counts 1, 2, 3 become 1, 1, 2 when onlyRefCountsGT1 is true, and 0, 1,
				// 2 when it is false.
				bool candidate = !onlyRefCountsGT1 || (obj.RefCount > 1);
				if (candidate)
					obj.DecrementRefCount();
			}
		}

		public void FinishDeserialization()
		{
			DecrementAll();
		}
	}
}
