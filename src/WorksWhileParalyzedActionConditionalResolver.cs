/*
 * Passes only card actions flagged worksWhileParalyzed; null and non-card actions fail.
 */
namespace MatchLogic
{
    public class WorksWhileParalyzedActionConditionalResolver : IActionConditionalResolver
    {
        public bool ConditionIsTrue(MatchAction matchAction)
        {
            var cardAction = matchAction as CardAction;

            return cardAction != null && cardAction.worksWhileParalyzed;
        }
    }
}
