/*
 * Source of input whose results are read one at a time through ReadNext.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface InputSource
    {
        ReadResult ReadNext();
    }
}
