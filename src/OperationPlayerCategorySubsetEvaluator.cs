/*
 * Picks the side of the player performing the current match operation, as read from the state
 * information.
 */
namespace MatchLogic
{
    public class OperationPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Each missing link in the chain (state, operation, operation player) is logged and
            // answered with false rather than throwing.
            if (stateInformation == null)
            {
                LogErrorString("StateInformation was null!", parentEntity, stateInformation);
                return false;
            }
            if (stateInformation.matchOperation == null)
            {
                LogErrorString("MatchOperation was null!", parentEntity, stateInformation);
                return false;
            }
            if (stateInformation.matchOperation.operationPlayer == null)
            {
                LogErrorString("OperationPlayer was null!", parentEntity, stateInformation);
                return false;
            }
            return stateInformation.matchOperation.operationPlayer.isPlayer1;
        }
    }
}
