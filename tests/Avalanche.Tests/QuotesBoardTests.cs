/*
 * Builds quote board windows on a FuturesTestKit and checks how their rows and split grids behave.
 * The first test adds symbols and a title, steps undo and redo, adds a chain, and then saves and
 * reloads the layout. The second checks which split becomes active after one is removed. Both
 * register the window with UndoBuffer and install the kit as RecordAnalyticsManager's base kit
 * before acting.
 */
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.QuotesPlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// Tests in the same xUnit collection don't run in parallel with one another.
	/// </summary>
	[Collection("MessageQueuePoster")]
	public class QuotesBoardTests
	{
		private static QDataSource Board(QuotesPlugInForm form)
		{
			// The window's tab control holds the sheets; the first sheet's grid is in use.
			return ((QTabPage)form.Controls[0].Controls[0]).ActiveDataSource;
		}

		[Fact]
		public void RowsComeFromOtherWindowsAndTitlesAndAreKeptByUndoAndTheSavedLayout()
		{
			MessageQueuePoster.Init();
			FuturesTestKit kit = new FuturesTestKit();
			kit.Add("IBM").Set(StandardRecordFields.LAST, new Price(120));
			kit.Add("MSFT").Set(StandardRecordFields.LAST, new Price(300));
			RecordAnalyticsManager.Instance.BaseKit = kit;

			QuotesPlugInForm form = (QuotesPlugInForm)QuotesPlugInFormTemplate.Instance.NewForm(kit);
			UndoBuffer.Get.AddTopObject(form);
			form.InsertSymbols(new string[] { "IBM", "MSFT" });
			QDataSource board = Board(form);
			Assert.Equal(new string[] { "IBM", "MSFT" }, board.GetSymbolsForSSL());

			// A title goes in as a row at the index given and appears in the symbol list with a
			// leading '#'.
			board.InsertTitle("Tech", 0);
			Assert.Equal(new string[] { "#Tech", "IBM", "MSFT" }, board.GetSymbolsForSSL());
			UndoBuffer.Get.Undo();
			Assert.Equal(new string[] { "IBM", "MSFT" }, board.GetSymbolsForSSL());
			UndoBuffer.Get.Redo();
			Assert.Equal(new string[] { "#Tech", "IBM", "MSFT" }, board.GetSymbolsForSSL());
			// A chain whose root has no data stays a row, showing its status.
			board.AppendInstrumentRange(new string[] { "*CL" });

			// Saves the window and reads it back, with the kit passed through the streaming
			// context under typeof(Kit).
			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite();
			QuotesPlugInFormTemplate.Instance.SerializeForm(writer, writer.WriteStream, form);
			writer.EndWrite();
			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			Hashtable context = new Hashtable();
			context[typeof(Kit)] = kit;
			reader.Context = new StreamingContext(StreamingContextStates.All, context);
			reader.BeginRead(writer.ContentAsXml);
			QuotesPlugInForm reloaded = (QuotesPlugInForm)QuotesPlugInFormTemplate.Instance.DeserializeForm(reader, reader.ReadStream);
			reader.EndRead();
			Assert.Equal(new string[] { "#Tech", "IBM", "MSFT" }, Board(reloaded).GetSymbolsForSSL());
			// The rows are the title, IBM, MSFT and then the chain, which is at index 3. It keeps
			// its "*CL" text as what an edit would start from.
			IQRow chain = (IQRow)((QTabPage)reloaded.Controls[0].Controls[0]).QControlSet.ActiveQControl.Grid.Rows[3].ExtId;
			Assert.Equal("*CL", chain.GetEditInfo(new SQColumn()).initEditCtx);

			form.Dispose();
			reloaded.Dispose();
		}

		[Fact]
		public void RemovingTheActiveLastOfThreeSplitsActivatesTheNewLastOne()
		{
			MessageQueuePoster.Init();
			FuturesTestKit kit = new FuturesTestKit();
			RecordAnalyticsManager.Instance.BaseKit = kit;
			QuotesPlugInForm form = (QuotesPlugInForm)QuotesPlugInFormTemplate.Instance.NewForm(kit);
			UndoBuffer.Get.AddTopObject(form);
			// The first tab's split set starts with one grid; two appends make three, and the last
			// one added is active.
			QControlSet splits = ((QTabPage)form.Controls[0].Controls[0]).QControlSet;
			splits.AppendQControl();
			splits.AppendQControl();
			Assert.Equal(2, splits.ActiveQControlIndex);

			// Removing the active last split makes the new last split active, the one at index 1.
			Assert.True(splits.RemoveQControlAt(2));
			Assert.Same(splits.AllQControls[1], splits.ActiveQControl);
			form.Dispose();
		}
	}
}
