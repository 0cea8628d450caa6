/*
 * Lists the seasons a season-average resolver can cover: quarters, half-years, summer, winter,
 * whole year.
 */
namespace DalleZo.Avalanche.Expressions
{
	public enum ESeason
	{
		ESNone,
		ESSummer,
		ESWinter,
		ESWholeYear,
		ESWholeYearAlt,
		ESQuarter1,
		ESQuarter2,
		ESQuarter3,
		ESQuarter4,
		ESSemiAnnual1,
		ESSemiAnnual2
	}
}
