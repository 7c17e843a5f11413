/*
 * Fixed evaluator that always answers not player 1, ignoring both the parent entity and the state.
 */
namespace MatchLogic
{
    public class Player2CategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return false;
        }
    }
}
