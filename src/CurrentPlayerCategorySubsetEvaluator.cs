/*
 * Resolves the player side from the board's turn: true while it is player 1's turn. A null state,
 * match operation or working board is logged and treated as false, which the opponent subclass
 * then turns into true.
 */
namespace MatchLogic
{
    public class CurrentPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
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
            if (stateInformation.matchOperation.workingBoard == null)
            {
                LogErrorString("WorkingBoard was null!", parentEntity, stateInformation);
                return false;
            }
            return stateInformation.matchOperation.workingBoard.IsPlayer1Turn();
        }
    }
}
