/*
 * Takes the side from the entity that owns the category, so no state information is read.
 */
namespace MatchLogic
{
    public class SelfPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // A null parent is logged and answered with false.
            if (parentEntity == null)
            {
                LogErrorString("ParentEntity was null!", parentEntity, stateInformation);
                return false;
            }
            return parentEntity.isPlayer1;
        }
    }
}
