/*
 * Resolves the player side from the current action: true when that action came from player 1. A
 * null state or a missing current action is logged and treated as false, which the opponent
 * subclass then turns into true.
 */
namespace MatchLogic
{
    public class ActionPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            if (stateInformation == null)
            {
                LogErrorString("StateInformation was null!", parentEntity, stateInformation);
                return false;
            }

            if (stateInformation.currentAction == null)
            {
                LogErrorString("Current action was null!", parentEntity, stateInformation);
                return false;
            }
            return stateInformation.currentAction.isFromPlayer1;
        }
    }
}
