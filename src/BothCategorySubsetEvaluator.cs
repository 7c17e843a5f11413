/*
 * Stands for both players at once: it never picks a side, returns no player entity and player
 * number 0, and accepts every entity as matching the category.
 */
namespace MatchLogic
{
    public class BothCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return false;
        }
        public override PlayerEntity GetCorrespondingPlayerEntity(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return null;
        }
        public override int GetCorrespondingPlayerNumber(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return 0;
        }
        public override bool EntityMatchesCategory(MatchEntity entityToCheck, MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Ownership is not checked here, so every entity passes, a null one included, unlike
            // the base rule.
            return true;
        }
    }
}
