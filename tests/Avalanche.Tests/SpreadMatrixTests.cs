using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SpreadMatrixUtil;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;
using Record = DalleZo.Avalanche.RecordSuite.Record;

namespace Avalanche.Tests
{
	[Collection("MessageQueuePoster")]
	public class SpreadMatrixTests
	{
		[Fact]
		public void SpreadRecordsTakeSettlementsFromTheirTwoLegs()
		{
			// As at start-up: the spread rules are fetched in the background and reported through
			// the message queue.
			MessageQueuePoster.Init();
			FuturesTestKit baseKit = new FuturesTestKit();
			baseKit.Add("CL Z24:CLF25").Set(StandardRecordFields.LAST, new Price(0.5))
				.Set(StandardRecordFields.NEW_SETTLE, new Price(9));
			baseKit.Add("CL Z24").Set(StandardRecordFields.NEW_SETTLE, new Price(80.25))
				.Set(StandardRecordFields.PREV_SETTLE, new Price(79.75));
			baseKit.Add("CL F25").Set(StandardRecordFields.NEW_SETTLE, new Price(79.5))
				.Set(StandardRecordFields.PREV_SETTLE, new Price(79.25));
			baseKit.Add("CL G25:CLH25");
			baseKit.Add("CL G25").Set(StandardRecordFields.NEW_SETTLE, new Price(78));
			baseKit.Add("CL H25");

			// The program hands its data kit to SpreadKit, which serves spread symbols itself.
			RecordFacet kit = (RecordFacet)SpreadKit.Create(baseKit);
			Record spread = kit.GetRecordFor(new SymbolName("CL Z24:CLF25"));

			// Quoted fields come from the spread's own record, settlements are leg 1 minus leg 2.
			Assert.Equal(0.5, (double)(Price)spread.ReadField(StandardRecordFields.LAST));
			Assert.Equal(0.75, (double)(Price)spread.ReadField(StandardRecordFields.NEW_SETTLE));
			Assert.Equal(0.5, (double)(Price)spread.ReadField(StandardRecordFields.PREV_SETTLE));
			Assert.Equal(0.25, (double)(Price)spread.ReadField(StandardRecordFields.SETTLE_CHANGE), 10);

			// A leg without a settlement leaves the spread's settlement undefined.
			Record other = kit.GetRecordFor(new SymbolName("CL G25:CLH25"));
			Assert.True(((Price)other.ReadField(StandardRecordFields.NEW_SETTLE)).IsUndefined());

			// Other symbols go to the data kit as they are.
			Assert.Equal(80.25, (double)(Price)kit.GetRecordFor(new SymbolName("CL Z24")).ReadField(StandardRecordFields.NEW_SETTLE));
			spread.DecrementRefCount();
			other.DecrementRefCount();
		}
	}
}
