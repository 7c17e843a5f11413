/*
 * Fallback for subset values that have no factory case; it keeps the NONE behaviour for entity,
 * number and matching, and adds logging.
 */
namespace MatchLogic
{
    public class UnsupportedCategorySubsetEvaluator : NoneCategorySubsetEvaluator
    {
        /// <summary>
        /// Held only so the log message can name the value that had no case.
        /// </summary>
        private readonly EntityCategoryPlayerSubset _unsupportedCategory;

        public UnsupportedCategorySubsetEvaluator(EntityCategoryPlayerSubset unsupportedCategory)
        {
            _unsupportedCategory = unsupportedCategory;
        }

        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Logs on every call, so repeated checks repeat the message, then answers false like
            // the NONE evaluator.
            this.LogErrorString($"Unsupported EntityCategoryPlayerSubset of {_unsupportedCategory}!", parentEntity, stateInformation);
            return false;
        }
    }
}
