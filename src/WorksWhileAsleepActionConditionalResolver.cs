/*
 * Passes only card actions flagged worksWhileAsleep; null and non-card actions fail.
 */
namespace MatchLogic
{
    public class WorksWhileAsleepActionConditionalResolver : IActionConditionalResolver
    {
        public bool ConditionIsTrue(MatchAction matchAction)
        {
            var cardAction = matchAction as CardAction;

            return cardAction != null && cardAction.worksWhileAsleep;
        }
    }
}
