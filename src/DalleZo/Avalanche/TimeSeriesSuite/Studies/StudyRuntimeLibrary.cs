using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	public class StudyRuntimeLibrary
	{
		public static double Undefined = double.NaN; 

		public static int Pow(int i, int j)
		{
			// Adding 0.5 and taking the floor rounds the double result, so 10 to the power 2 gives
			// 100 even if Math.Pow lands slightly below, and -2 to the power 3 gives -8.
			return (int)Math.Floor(0.5 + Math.Pow(i, j));
		}
		public static int ToInt(bool b)
		{
			return b ? 1 : 0;
		}
		public static int ToInt(double d)
		{
			return (int)d;
		}

		public static double ToDouble(int i)
		{
			return i;
		}		
	}
}
