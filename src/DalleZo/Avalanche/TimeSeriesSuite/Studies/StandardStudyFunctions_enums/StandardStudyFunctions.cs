/*
 * Declares three int-backed enums of study options; each member's implicit value counts from zero
 * in declaration order.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Studies.StandardStudyFunctions_enums
{
    public enum BBe : int
    {
        MACD,
        Momentum,
        RSI,
        RateOfChange,
    }

    /// <summary>
    /// Simple is 0 and Exponential is 2, so reordering members changes their numeric values.
    /// </summary>
    public enum MAType : int
    {
        Simple,
        Rolling,
        Exponential,
    }

    public enum RNType : int
    {
        Up,
        Down,
    }
}
