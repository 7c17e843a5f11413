/*
 * Action filter evaluator that ignores all input and returns the boolean given to its constructor.
 */
namespace MatchLogic
{
    public class FixedResultActionFilterEvaluator : IActionFilterEvaluator
    {
        public bool Result { get; }

        public FixedResultActionFilterEvaluator(bool result)
        {
            Result = result;
        }

        public bool ContainedInFilter()
        {
            return Result;
        }
    }
}
