/*
 * Returns the card cache's lowest HP threshold as a non-private number, falling back to 30 when
 * built without a cache.
 */
namespace MatchLogic {
    public class LowestKnownCardHPEvaluator : IGameDataEvaluator {
        private readonly ICardCache _cardCache;

        public LowestKnownCardHPEvaluator(ICardCache cardCache) {
            _cardCache = cardCache;
        }

        public NumberVariableValue RetrieveDataValue() {
            if (_cardCache != null) {
                return new ExplicitNumberVariableValue(_cardCache.LowestHPThreshold, false);
            }

            return new ExplicitNumberVariableValue(30, false);
        }
    }
}
