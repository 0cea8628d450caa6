using DalleZo.Avalanche;
using DalleZo.Avalanche.SpreadMatrix;
using DalleZo.Avalanche.SpreadMatrixUtil;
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
	}
}
