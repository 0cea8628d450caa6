/*
 * Kinds of element in COM structured storage, held in one byte; 5 marks the root storage.
 */
using COMTYPES = System.Runtime.InteropServices.ComTypes;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    internal enum STGTY : byte
    {

        STGTY_INVALID	         = 0,
        STGTY_STORAGE	         = 1,
        STGTY_STREAM	         = 2,
        STGTY_LOCKBYTES	         = 3,
        STGTY_PROPERTY	         = 4,
        STGTY_ROOT	             = 5,
    
    }
}
