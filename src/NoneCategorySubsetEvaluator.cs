/*
 * Evaluator for having no player subset: it names no player and does not narrow which entities
 * match.
 */
namespace MatchLogic
{
    public class NoneCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return false;
        }

        /// <summary>
        /// No player is tied to this subset, so there is no entity to return, and the number below
        /// is 0 rather than a player number.
        /// </summary>
        public override PlayerEntity GetCorrespondingPlayerEntity(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return null;
        }

        public override int GetCorrespondingPlayerNumber(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return 0;
        }

        /// <summary>
        /// Every entity passes, whatever its owner, so a category using this subset is not filtered
        /// by player.
        /// </summary>
        public override bool EntityMatchesCategory(MatchEntity entityToCheck, MatchEntity parentEntity, StateInformation stateInformation)
        {
            return true;
        }
    }
}
