/*
 * Wraps a futures calculation with change detection: CalculateResult skips work when Input
 * soft-equals the last calculated input, otherwise snapshots it, recomputes Result in place and
 * returns true only if the new result differs from the previous one.
 */
namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	class OSAFuturesCalc
	{
		private OSAFuturesCalcInput myInput = new OSAFuturesCalcInput();
		public OSAFuturesCalcInput Input {
			get { return myInput;}
		}
		
		private OSACalcResult myResult = new OSACalcResult();
		public OSACalcResult Result {
			get { return myResult;}
		}
		
		public bool CalculateResult()
		{
    		if (!IsInputChanged)
    		{
    			return false;
    		}
    		
    		myLastCalcInput.AssignFrom(myInput);

            BaseOSACalculator.Calculate(myInput, myResult);

			bool b = !myResult.IsEqualTo(myLastCalcResult);
			myLastCalcResult.AssignFrom(myResult);
			return b;
		}

        OSAFuturesCalcInput myLastCalcInput = new OSAFuturesCalcInput();
		OSACalcResult myLastCalcResult = new OSACalcResult();
		
        public bool IsInputChanged
        {
            get { return !myInput.IsEqualTo(myLastCalcInput); }
        }

	}
}
