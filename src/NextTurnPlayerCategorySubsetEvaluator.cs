/*
 * Picks the side whose turn comes next, as reported by the working board of the current match
 * operation.
 */
namespace MatchLogic
{
    public class NextTurnPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Each missing link in the chain (state, operation, working board) is logged and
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
            if (stateInformation.matchOperation.workingBoard == null)
            {
                LogErrorString("WorkingBoard was null!", parentEntity, stateInformation);
                return false;
            }
            // Only a next player number of exactly 1 counts as player 1; 2, 0 or any other number
            // gives false.
            return stateInformation.matchOperation.workingBoard.GetNextPlayerNumber() == 1;
        }
    }
}
