/*
 * Converts a value from a source type to a target type, and also exposes a discriminator string.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface ImplicitTypeCoverter
    {
        System.Type GetTargetType();

        System.Type GetSourceType();

        object Convert(object o);

        string GetDiscriminator();
    }
}
