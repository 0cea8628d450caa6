/*
 * Names a list of IOSSummaryRow items and adds no members of its own.
 */
namespace DalleZo.Avalanche.OptionSource
{
    public class OSSummaryRowCollection : System.Collections.Generic.List<DalleZo.Avalanche.OptionSource.IOSSummaryRow>
    {
    }
}
