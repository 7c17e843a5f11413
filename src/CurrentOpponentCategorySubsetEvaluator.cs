/*
 * Inverts the current-player check, so it matches whoever is not taking the current turn.
 */
namespace MatchLogic
{
    public class CurrentOpponentCategorySubsetEvaluator : CurrentPlayerCategorySubsetEvaluator
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return !base.CorrespondsToPlayer1(parentEntity, stateInformation);
        }
    }
}
