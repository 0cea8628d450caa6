/*
 * Declares an empty public class with no members, fields or behavior.
 */
namespace DDELib
{
    public class Class1
    {
    }
}
