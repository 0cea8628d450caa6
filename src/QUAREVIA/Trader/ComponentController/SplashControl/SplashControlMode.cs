/*
 * Selects the splash shown: the startup loading screen or the logging-off wait screen.
 */
namespace QUAREVIA.Trader.ComponentController.SplashControl
{
    public enum SplashControlMode
    {
        Loading,
        LoggingOff
    }
}
