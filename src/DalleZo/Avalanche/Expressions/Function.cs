/*
 * A callable function with a name, return type, parameter types and per-parameter discriminators,
 * invoked with an argument array.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface Function
    {
        System.Type GetReturnType();

        System.Type[] GetParameterTypes();

        object Call(object[] parameters);

        string GetName();

        string[] GetParameterDiscriminators();
    }
}
