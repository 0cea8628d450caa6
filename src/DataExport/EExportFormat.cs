/*
 * Declares the option sets for an export: output format, data aspect, price format, range and time
 * period.
 */
namespace DataExport
{
    public enum EExportFormat
    {
        Legacy,
        SpaceDelimited,
        CommaDelimited,
        TabDelimited
    }

    public enum ELegacyDataAspect
    {
        OHLC,
        VOI,
        OHLCVOI
    }

    public enum EPriceFormat
    {
        Classic,
        Formatted,
        Decimal
    }

    /// <summary>
    /// Numbering starts at 1, so a default-initialized ERange holds 0, which matches no named
    /// member.
    /// </summary>
    public enum ERange
    {
        AllAvailableData = 1,
        NumberOfRecords = 2,
        NumberOfDays = 3,
        DateRange = 4
    }

    /// <summary>
    /// As with ERange, the default value 0 has no name here.
    /// </summary>
    public enum ETimePeriod
    {
        Tick = 1,
        IntraDay = 2,
        Daily = 3,
        Weekly = 4,
        Monthly = 5
    }
}
