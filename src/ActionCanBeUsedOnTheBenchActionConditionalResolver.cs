/*
 * Reports whether a match action is a card action flagged as usable on the bench; null and
 * non-card actions yield false.
 */
namespace MatchLogic
{
    public class ActionCanBeUsedOnTheBenchActionConditionalResolver : IActionConditionalResolver
    {
        public bool ConditionIsTrue(MatchAction matchAction)
        {
            return ActionCanBeUsedOnTheBench(matchAction as CardAction);
        }

        public bool ActionCanBeUsedOnTheBench(CardAction cardAction)
        {
            return cardAction != null && cardAction.canBeUsedOnTheBench;
        }
    }
}
