/*
 * Tests quantum service parameters: it requires a ServiceParameters instance and runs the modal
 * UserParamsCheck dialog against the "quantum" service, returning its result, abort flag and
 * message.
 */
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for QuantumKitParametersTester.
	/// </summary>
	public class QuantumKitParametersTester : KitParametersTester
	{
		public override void TestParameters(KitParameters kitParameters, out bool result, out bool abort, out string message)
		{
			Param.Check(kitParameters is ServiceParameters);
			UserParamsCheck.CheckParams(kitParameters as ServiceParameters, "quantum", out result, out abort, out message);
		}
	}
}
