/*
 * Negates the operation player result, so a missing operation player, which gives false there,
 * makes this return true.
 */
namespace MatchLogic
{
    public class OperationOpponentCategorySubsetEvaluator : OperationPlayerCategorySubsetEvaluator
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return !base.CorrespondsToPlayer1(parentEntity, stateInformation);
        }
    }
}
