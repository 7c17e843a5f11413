namespace MatchLogic
{
    /// <summary>
    /// This is the CardFilter equivalent of <see cref="NullActionFilterEvaluator"/>.
    /// This class represents a card filter evaluator that always returns false regardless of the input.
    /// </summary>
    public class NullCardFilterEvaluator : ICardFilterEvaluator
    {
        /// <summary>
        /// Always returns false, so no card ever matches.
        /// </summary>
        public bool CardMatchesFilter(CardEntity comparisonCardEntity) => false;
    }
}
