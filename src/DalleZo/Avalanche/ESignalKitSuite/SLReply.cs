/*
 * Carries one search reply: error text, groups, results, and the paging counts of start row, rows
 * returned and total found. All fields are set once in the constructor and are read-only
 * afterwards.
 */
using DalleZo.Avalanche.MivoLinSuite;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	public class SLReply
	{
        public readonly string Error;

		public readonly SLGroup[] Groups;
		public readonly SLResult[] Results;

        public readonly int StartRow;
		public readonly int NumRows;
		public readonly int TotalFound;



        public SLReply(string error, SLGroup[] groups, SLResult[] results, int startRow, int numRows, int totalFound)
		{
            Error = error;
			Groups = groups;
			Results = results;

			StartRow = startRow;
			NumRows = numRows;
			TotalFound = totalFound;
		}
	}
}
