/*
 * Inverts the effect-origin check, matching the player who does not own the effect's origin
 * entity.
 */
namespace MatchLogic
{
    public class EffectOriginOpponentCategorySubsetEvaluator : EffectOriginPlayerCategorySubsetEvaluator
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return !base.CorrespondsToPlayer1(parentEntity, stateInformation);
        }
    }
}
