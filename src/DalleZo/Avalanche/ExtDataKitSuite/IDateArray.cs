/*
 * Declares read-only access to an ascending sequence of dates: a count, the bounds, indexed reads
 * and three lookups by date.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    // Array of sorted (asc) dates
    internal interface IDateArray
    {
        bool IsEmpty { get; }
        int Count { get; }
        Date MinDate { get; }
        Date MaxDate { get; }
        Date this[int index] { get; }

        int IndexOf(Date d);
        int IndexOfGE(Date d);
        int IndexOfLE(Date d);
    }
}
