
namespace DalleZo.Avalanche.OptionSource
{
  //=======================================================================
  public delegate ThemeRecord ThemeRecordFunction();
}
