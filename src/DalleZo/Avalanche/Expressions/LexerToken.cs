/*
 * Base token contract: where the token occurs in the input and its original text.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface LexerToken
    {
        InputPosition Position { get; }
        string OriginalString { get; }
    }
}
