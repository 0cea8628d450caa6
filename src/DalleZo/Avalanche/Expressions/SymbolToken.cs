/*
 * Lexer token for a symbol, adding its string value to the base token.
 */
namespace DalleZo.Avalanche.Expressions
{
    public interface SymbolToken : LexerToken
    {
        string Value { get; }
    }
}
