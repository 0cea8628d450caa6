/*
 * Declares a character cursor that moves forward or backward, detects either end, and saves or
 * restores its position.
 */
namespace DalleZo.Utility
{
    public interface IParserBuffer
    {
        char EosChar
        {
            get;
        }

        bool IsOK();

        bool IsBOS();
        bool IsEOS();

        char GetChar();
        char PeekChar();
        bool SkipChar();

        char GetBackChar();
        char PeekBackChar();
        bool SkipBackChar();

        int GetPos();
        void SetPos(int pos);
    }
}
