using System;

namespace DalleZo.Avalanche.KitSupport
{
    /// <summary>
    /// Base class for news server information updates
    /// </summary>
    public abstract class NewsServerInfoUpdate : EventArgs, AbstractUpdate
    {
        /// <summary>
        /// Subclasses read their content with Read and act on it with Run.
        /// </summary>
        protected NewsServerInfoUpdate(){}

        public abstract void Read(System.IO.BinaryReader inStream);
        public abstract void Run();
    }
}
