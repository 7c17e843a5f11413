/*
 * Tests whether a given card entity matches this evaluator's filter.
 */
namespace MatchLogic;

public interface ICardFilterEvaluator
{
    bool CardMatchesFilter(CardEntity comparisonCardEntity);
}
