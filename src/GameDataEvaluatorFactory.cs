/*
 * Maps each GameField to an evaluator and hands the stored card cache to the HP evaluators. NONE
 * and any field not listed get NullGameDataEvaluator, whose value is -1. GetInstance builds a new
 * factory on every call.
 */
namespace MatchLogic {
    public class GameDataEvaluatorFactory : IGameDataEvaluatorFactory {
        private ICardCache _cardCache;

        private GameDataEvaluatorFactory(ICardCache cardCache) {
            _cardCache = cardCache;
        }

        public static GameDataEvaluatorFactory GetInstance(ICardCache cardCache) {
            return new GameDataEvaluatorFactory(cardCache);
        }

        /// <summary>
        /// A new evaluator is built on each call; none is cached.
        /// </summary>
        public IGameDataEvaluator ConstructEvaluator(GameDataNumber.GameField fieldType) {
            switch (fieldType) {
                case GameDataNumber.GameField.HighestKnownCardHP:
                    return new HighestKnownCardHPEvaluator(_cardCache);

                case GameDataNumber.GameField.LowestKnownCardHP:
                    return new LowestKnownCardHPEvaluator(_cardCache);

                case GameDataNumber.GameField.NONE:
                default:
                    return new NullGameDataEvaluator();
            }
        }
    }
}
