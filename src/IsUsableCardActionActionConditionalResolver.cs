/*
 * Passes any action that is a CardAction; null and other action kinds fail.
 */
namespace MatchLogic
{
    public class IsUsableCardActionActionConditionalResolver : IActionConditionalResolver
    {
        public bool ConditionIsTrue(MatchAction matchAction)
        {
            return matchAction is CardAction;
        }
    }
}
