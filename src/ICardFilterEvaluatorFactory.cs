/*
 * Creates a card filter evaluator for a filter, a self entity and a state.
 */
namespace MatchLogic;

public interface ICardFilterEvaluatorFactory
{
    public ICardFilterEvaluator GetCardFilterEvaluator(CardFilter cardFilter, MatchEntity selfEntity, StateInformation stateInformation);
}
