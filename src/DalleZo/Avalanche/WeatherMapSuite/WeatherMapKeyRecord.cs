/*
 * Describes a weather map key that shares image handling with its base class and always reports
 * itself as defined.
 */
namespace DalleZo.Avalanche.WeatherMapSuite
{
    internal class WeatherMapKeyRecord : WmImageHolder, IWeatherMapKey
    {
        public WeatherMapKeyRecord(string name, WeatherMapRecordCollection parent) : base(name, parent) { }
        public bool IsDefined
        {
            get
            {
                return true;
            }
        }
    }
}
