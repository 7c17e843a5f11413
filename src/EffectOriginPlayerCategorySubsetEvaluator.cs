/*
 * Resolves the player side from the owner of the effect origin; only the first entity in the
 * EffectOrigin category counts, and any others are ignored. A null state or an empty category is
 * logged and returns false.
 */
namespace MatchLogic
{
    public class EffectOriginPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            if (stateInformation == null)
            {
                LogErrorString("StateInformation was null!", parentEntity, stateInformation);
                return false;
            }
            var effectOriginEntities = stateInformation.GetEntitiesByCategory(EntityCategory.EffectOrigin);
            var effectOriginEntity = effectOriginEntities.Count > 0 ? effectOriginEntities[0] : null;
            if (effectOriginEntity == null)
            {
                LogErrorString("No EffectOrigin entity exists!", parentEntity, stateInformation);
                return false;
            }
            return effectOriginEntity.isPlayer1;
        }
    }
}
