using System.Linq;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DetailedQuotes;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class DetailedQuotesTests
	{
		private static DetailedQuotesField Field(DetailedQuotesForm form, RecordField field)
		{
			return form.DataSource.AddedFields.First(f => f.RecordField == field);
		}

		private static DetailedQuotesForm Open(FuturesTestKit kit, string symbol)
		{
			MessageQueuePoster.Init();
			DetailedQuotesForm form = (DetailedQuotesForm)DetailedQuotesTemplate.Instance.NewForm(kit);
			UndoBuffer.Get.AddTopObject(form);
			form.ReceiveSymbolLink(symbol);
			return form;
		}

		[Fact]
		public void TheLinkedSymbolsFieldsAreShownFormattedAndFollowItsUpdates()
		{
			FuturesTestKit kit = new FuturesTestKit();
			FuturesTestKit.Quote ibm = kit.Add("IBM").Set(StandardRecordFields.LAST, new Price(120.5)).Set(StandardRecordFields.NET_CHANGE, new Price(-1.25));
			DetailedQuotesForm form = Open(kit, "IBM");

			Assert.Equal("IBM", form.DataSource.CurrentSymbol);
			Assert.Equal("120.50", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			Assert.Equal(-1.25, Field(form, StandardRecordFields.NET_CHANGE).RecordValueAsDouble);
			ibm.Update(StandardRecordFields.LAST, new Price(121));
			Assert.Equal("121.00", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			form.Dispose();
		}

		[Fact]
		public void ValuesAreShownByTypeAndALayoutIsPickedByInstrumentType()
		{
			FuturesTestKit kit = new FuturesTestKit();
			kit.Fields = new RecordField[] { StandardRecordFields.LAST, StandardRecordFields.VOLUME, StandardRecordFields.OPEN_INT, StandardRecordFields.SYMBOL };
			kit.Add("IBM").Set(StandardRecordFields.VOLUME, 1200L).Set(StandardRecordFields.OPEN_INT, 300);
			DetailedQuotesForm form = Open(kit, "IBM");

			// An undefined price is blank and no number.
			Assert.Equal("", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			Assert.True(double.IsNaN(Field(form, StandardRecordFields.LAST).RecordValueAsDouble));
			Assert.Equal("1200", Field(form, StandardRecordFields.VOLUME).RecordValueAsString);
			Assert.Equal(300, Field(form, StandardRecordFields.OPEN_INT).RecordValueAsDouble);

			// The options layout leads with the symbol, shown by its name; a type without a
			// layout of its own keeps the fields shown.
			form.DataSource.SetInstrumentTypeSpecificFields(PredefinedInstrumentTypeField.Options);
			Assert.Equal(StandardRecordFields.SYMBOL, form.DataSource[0].RecordField);
			Assert.Equal("IBM", form.DataSource[0].RecordValueAsString);
			form.DataSource.SetInstrumentTypeSpecificFields(PredefinedInstrumentTypeField.Unknown);
			Assert.Equal(StandardRecordFields.SYMBOL, form.DataSource[0].RecordField);
			form.DataSource.CurrentSymbol = null;
			Assert.Null(form.DataSource[0].RecordValueAsString);
			form.Dispose();
		}
	}
}
