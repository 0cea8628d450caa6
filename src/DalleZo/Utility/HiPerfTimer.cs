/*
 * Measures elapsed time with the Windows performance counter. Start and Stop record raw counter
 * readings, and Duration converts their difference to seconds using the counter frequency read at
 * construction.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Utility
{
    public class HiPerfTimer
    {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        private long startTime, stopTime;
        private long freq;
        public HiPerfTimer() 
        {
            startTime = 0;
            stopTime = 0;
            freq = 0;
            // A false return means no performance counter is available, so construction fails
            // instead of later dividing by a zero frequency.
            if (!QueryPerformanceFrequency(out freq))
                throw new NotSupportedException("High Perf Timing not supported");
        }
        public long Start()
        {
            QueryPerformanceCounter(out startTime);
            return startTime;
        }
        public  long Stop()
        {
            QueryPerformanceCounter(out stopTime);
            return stopTime;
        }

        public double Duration
        {
            get
            {
                // Example: a frequency of 10,000,000 and readings 25,000 apart give 0.0025 s.
                // Before Start and Stop are called both readings are 0, giving 0.
                return (stopTime - startTime)/(double)freq;
            }
        }

        public double DurationMs
        {
            get
            {
                return Duration * 1000;
            }
        }

        public string Describe()
        {
            return Describe(true);
        }

        public string Describe(bool roundedVal)
        {
            // Math.Round rounds halves to even, so 2.5 ms prints as 2.
            return (roundedVal ? (System.Math.Round(DurationMs)).ToString() : DurationMs.ToString());
        }

        public long Frequency
        {
            get
            {
                QueryPerformanceFrequency(out freq);
                return freq;
            }
        }
    }
}
