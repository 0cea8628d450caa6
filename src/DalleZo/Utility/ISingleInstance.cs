/*
 * Declares a single-instance name plus callbacks for being discarded or activated.
 */
using System.Diagnostics.CodeAnalysis;
using DalleZo.Utility;

namespace DalleZo.Utility
{
    public interface ISingleInstance
    {
        string SingleInstanceName { get; }
        void SingleInstanceDiscardedCallback();
        void SingleInstanceActivatedCallback();
    }
}
