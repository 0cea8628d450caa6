/*
 * Value for one trade: time, price as a double and volume. Create sets all three, and only the
 * time can change afterwards, through SetDateTime. Being a struct, each copy has its own fields,
 * so SetDateTime on a copy leaves the original unchanged.
 */
using System;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    internal struct Tick : AdjustableTimeSeriesElement, SeriesElement
    {
        public static Tick Create(DateTime t, double val, int volume) 
        {
            Tick tick = new Tick();
            tick.myDateTime = t;
            tick.myValue = val;
            tick.myVolume = volume;
            return tick;
        }

        public DateTime GetDateTime() { return myDateTime; }

        public void SetDateTime(DateTime t) { myDateTime = t; }

        public double GetPrice() { return myValue; }

        public int GetVolume() { return myVolume; }

        private DateTime myDateTime;
        private double myValue;
        private int myVolume;
    }
}
