using System;

namespace DalleZo.Utility
{
    /// <summary>
    /// Puts a Parser back to the position it had when the keeper was made, on Dispose, unless
    /// KeepPosition was called: a failed parse inside a using block consumes no input.
    /// </summary>
    public class PositionKeeper : IDisposable
    {
        private readonly Parser myParser;
        private readonly int myPosition;
        private bool myKeep;

        public PositionKeeper(Parser parser)
        {
            Param.NotNull(parser);
            myParser = parser;
            myPosition = parser.GetPos();
        }

        /// <summary>
        /// Keeps the position the parser has reached.
        /// </summary>
        public void KeepPosition()
        {
            myKeep = true;
        }

        public void Dispose()
        {
            if (!myKeep)
                myParser.SetPos(myPosition);
            myKeep = true;
        }
    }
}
