/*
 * Passes an action whose actionType equals the type fixed at construction; the factory uses it for
 * IsAttack, IsAbility, IsTrainer and the configurable ActionType check.
 */
namespace MatchLogic
{
    public class ActionTypeActionConditionalResolver : IActionConditionalResolver
    {
        public ActionType TypeToCompareAgainst { get; }

        public ActionTypeActionConditionalResolver(ActionType typeToCompareAgainst)
        {
            TypeToCompareAgainst = typeToCompareAgainst;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            return matchAction.actionType == TypeToCompareAgainst;
        }
    }
}
