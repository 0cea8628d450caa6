/*
 * Holds display options: values pretty and greeks in ticks by default, and volatility not in
 * percent.
 */
namespace DalleZo.Avalanche
  {
  public class FormatDefinitionSettings
    {
    public bool VolatilityDisplayInPercents;
    public ValueDisplayFormat ValueDisplayFormat = ValueDisplayFormat.Pretty;
    public EGreekDisplayFormat GreekDisplayFormat = EGreekDisplayFormat.Ticks;
    }
  }
