/*
 * Runs option calculations with the same change detection as the futures wrapper: unchanged input
 * returns false without recalculating, changed input is snapshotted before
 * BaseOSACalculator.Calculate refreshes Result in place, and the return value says whether that
 * result moved.
 */
namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	class OSAOptionCalc
	{
        private OSAOptionCalcInput myInput = new OSAOptionCalcInput();
        public OSAOptionCalcInput Input {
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


        OSAOptionCalcInput myLastCalcInput = new OSAOptionCalcInput();
        OSACalcResult myLastCalcResult = new OSACalcResult();

        public bool IsInputChanged
        {
            get { return !myInput.IsEqualTo(myLastCalcInput); }
        }

	}
}
