/*
 * Negates the self player result, so a null parent entity, which gives false there, makes this
 * return true.
 */
namespace MatchLogic
{
    public class SelfOpponentCategorySubsetEvaluator : SelfPlayerCategorySubsetEvaluator
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return !base.CorrespondsToPlayer1(parentEntity, stateInformation);
        }
    }
}
