namespace MatchLogic
{
    /// <summary>
    /// This is the ActionFilter equivalent of <see cref="NullCardFilterEvaluator"/>.
    /// This class represents an action filter evaluator that always returns false regardless of the input.
    /// </summary>
    public class NullActionFilterEvaluator : IActionFilterEvaluator
    {
        /// <summary>
        /// Always returns false, so it never matches.
        /// </summary>
        public bool ContainedInFilter() => false;
    }
}
