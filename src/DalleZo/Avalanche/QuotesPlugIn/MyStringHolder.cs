using System;
using System.Diagnostics.CodeAnalysis;
using DalleZo.Utility;



namespace DalleZo.Avalanche.QuotesPlugIn
{
    /// <summary>
    /// Holds a string in compressed form, 
    /// so that undo/redo deltas can be stored compactly
    /// </summary>
    [Serializable]
    internal class MyStringHolder : CompressedString
    {
        /// <summary>
        /// Content is passed unchanged to CompressedString, so IsNull and Content on the holder
        /// follow that base class.
        /// </summary>
        public MyStringHolder(string content)
            : base(content)
        {
        }
    }
}
