/*
 * Rebuilds a grid row from its quick-serialized string, choosing the row type from the string's
 * form: empty, starting with '{', or a plain symbol.
 */
#region Using directives

using DalleZo.Utility.Serialization;

#endregion

namespace DalleZo.Avalanche.FlashQuotes
{
	class FlashQuotesInstrumentUtil
	{
		public static IFlashQuotesInstrument QuickDeserialize(FlashQuotesDataSource aParent, string quickSerializationData)
		{
			// An empty string becomes a FlashQuotesSumInstrument rather than a symbol row.
			if(quickSerializationData.Length == 0)
				return new FlashQuotesSumInstrument(aParent, "");
			else if(quickSerializationData[0] == '{')
				return new FlashQuotesDoubleInstrument(aParent, quickSerializationData);
			else
				return new FlashQuotesInstrument(aParent, quickSerializationData);
		}

		public static string QuickSerialize(IFlashQuotesInstrument rowObject)
		{
			return rowObject.QuickSerialize();
		}

	}
}
