/*
 * Lexer token for an identifier, adding its string value to the base token.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface IdentifierToken : LexerToken
    {
        string Value { get; }
    }
}
