/*
 * Gives a new attack evaluator for ResolveAttack sub-actions, subclasses included, and a new
 * pass-through evaluator for any other sub-action.
 */
namespace MatchLogic
{
    public class SubActionOutcomeEvaluatorFactory
    {
        public ISubActionOutcomeEvaluator GetSubActionEvaluator<T>(T subAction) where T : SubAction
        {
            if (subAction is ResolveAttack)
            {
                return new ResolveAttackOutcomeEvaluator();
            }

            return new NullSubActionOutcomeEvaluator();
        }
    }
}
