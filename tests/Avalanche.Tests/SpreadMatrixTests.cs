using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SpreadMatrix;
using DalleZo.Avalanche.SpreadMatrixUtil;
using DalleZo.Utility.Serialization;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// On the stand-in FS kit: the crude-oil root CL has the contracts CLH27 and CLM27
	/// (MarketData.txt), and the server makes their spread CLH27:CLM27 from them.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class SpreadMatrixTests
	{
		private readonly StandInFsKit myFs;

		public SpreadMatrixTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		[Fact]
		public void TheMatrixOfARootShowsTheSpreadsOfItsContracts()
		{
			// The program hands its data kit to SpreadKit, which serves the matrix's spread symbols.
			SMValueMatrix matrix = new SMValueMatrix(SpreadKit.Create(myFs.Kit), "CL", false, 13);
			StandInFsKit.PumpUntil(() => matrix.IsReady && matrix.XCount == 1 && matrix.GetSMValue(0, 0).StatusCode == StatusCode.Ok);
			Assert.Equal("H27", matrix.GetXHeader(0, true));
			Assert.Equal("M27", matrix.GetYHeader(0, true));

			// Its one spread is the first month less the second.
			Assert.Equal(myFs.Last("CLH27") - myFs.Last("CLM27"), matrix.GetSMValue(0, 0).DblLast, 10);
			matrix.Dispose();
		}

		[Fact]
		public void AMatrixSavedWithAnUnreadableThemeReopensLaidOut()
		{
			// A saved page whose theme can no longer be read: the window falls back to the default
			// theme.
			SpreadMatrixStartupData saved = new SpreadMatrixStartupData();
			saved.Root = "CL";
			saved.ThemeAsString = "<Theme";
			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite();
			saved.Save(writer, writer.WriteStream);
			writer.EndWrite();
			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			Hashtable context = new Hashtable();
			context[typeof(Kit)] = SpreadKit.Create(myFs.Kit);
			reader.Context = new StreamingContext(StreamingContextStates.All, context);
			reader.BeginRead(writer.ContentAsXml);
			SpreadMatrixForm form = (SpreadMatrixForm)new SpreadMatrixTemplate().DeserializeForm(reader, reader.ReadStream);
			reader.EndRead();
			try
			{
				form.Show();
				GridControl grid = form.Controls.OfType<GridControl>().Single();
				// Its grid still lays out: the spread's row grows to show the cell's fields.
				StandInFsKit.PumpUntil(() => grid.Rows.Count == 1 && grid.Rows[0].Height > grid.HeaderHeight);
				Assert.False(grid.IsGridStructureSuspended);
			}
			finally
			{
				form.Dispose();
			}
		}
	}
}
