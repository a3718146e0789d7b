/*
 * Declares a callback that receives a Modification together with its AirlineCodesCheckerResult.
 */
namespace EditVoicepack
{
	public delegate void AirlineCodesCheckerResultDelegate(Modification m, 
			AirlineCodesCheckerResult result);
}
