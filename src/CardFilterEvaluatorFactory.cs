/*
 * Picks the evaluator CardFilter consults first: BelongsToTrainer filters get a
 * BelongsToTrainerFilterEvaluator built from the resolved stringVariableTotal, and every other
 * type gets a NullCardFilterEvaluator, which makes CardFilter fall back to its switch.
 */
namespace MatchLogic
{
    public class CardFilterEvaluatorFactory : ICardFilterEvaluatorFactory
    {
        public ICardFilterEvaluator GetCardFilterEvaluator(CardFilter cardFilter, MatchEntity selfEntity, StateInformation stateInformation)
        {

            if (cardFilter.filterType == CardFilter.CardFilterType.BelongsToTrainer)
            {
                return new BelongsToTrainerFilterEvaluator(cardFilter.stringVariableTotal.GetValue(selfEntity, stateInformation));
            }
            return new NullCardFilterEvaluator();
        }
    }
}
