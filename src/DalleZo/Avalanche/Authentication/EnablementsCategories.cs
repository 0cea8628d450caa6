namespace DalleZo.Avalanche.Authentication
{
	/// <summary>
	/// The parts of a subscription an authentication handler reports on. Most are on or off;
	/// ECMaxWindows is the number of main windows allowed and ECPlatts holds the Platts
	/// categories.
	/// </summary>
	public enum EnablementsCategories
	{
		ECBaseProduct,
		ECQuotesBoard,
		ECQuotesGrid,
		ECCharts,
		ECOptionBoard,
		ECOptionSource,
		ECDataTable,
		ECCashGrain,
		ECDDE,
		ECTimeAndSales,
		ECFootprint,
		ECMarketProfile,
		ECWMapGWSAG,
		ECWMapGWSEEN,
		ECWMapGWSEN,
		ECWMapGWSWCC,
		ECWMapUR,
		ECDataExport,
		ECTIStudies,
		ECAG,
		ECEnergy,
		ECQuantumKit,
		ECDJNewsPlus,
		ECDJNewsPlusGlobal,
		ECDJNewsPlusEnergy,
		ECFRNews,
		ECAMP,
		ECAMG,
		ECMarketDepth,
		ECCQG,
		ECAustralia,
		ECCCDeclined,
		ECAccountSuspended,
		ECMaxWindows,
		ECPlatts
	}
}
