/*
 * Inverts the action-owner check, so it matches the player who did not issue the current action.
 */
namespace MatchLogic
{
    public class ActionOpponentCategorySubsetEvaluator : ActionPlayerCategorySubsetEvaluator
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return !base.CorrespondsToPlayer1(parentEntity, stateInformation);
        }
    }
}
