/*
 * Holds two read-only flags, set once in the constructor: whether to shift volume and whether to
 * shift open interest.
 */
using System.Runtime.InteropServices;

namespace DalleZo.Avalanche.MivoLinSuite
{
    class VOIShiftInfo
    {
        /// <summary>
        /// U1 on these parameters and on the getters marshals each bool as one byte for native
        /// callers.
        /// </summary>
        public VOIShiftInfo([MarshalAs(UnmanagedType.U1)] bool shiftVolume,
            [MarshalAs(UnmanagedType.U1)] bool shiftOpenInterest)
        {
            myShiftVolume = shiftVolume;
            myShiftOpenInterest = shiftOpenInterest;
        }

        public bool ShiftVolume
        {
            [return:MarshalAs(UnmanagedType.U1)]
            get
            {
                return myShiftVolume;
            }
        }

        public bool ShiftOpenInterest
        {
            [return:MarshalAs(UnmanagedType.U1)]
            get
            {
                return myShiftOpenInterest;
            }
        }

        private bool myShiftVolume;
        private bool myShiftOpenInterest;
    }
} // end namespace DalleZo.Avalanche.MivoLinSuite
