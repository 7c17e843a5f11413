/*
 * Returns the card cache's highest HP threshold as a non-private number, falling back to 340 when
 * built without a cache.
 */
namespace MatchLogic {
    public class HighestKnownCardHPEvaluator : IGameDataEvaluator {
        private readonly ICardCache _cardCache;

        public HighestKnownCardHPEvaluator(ICardCache cardCache) {
            _cardCache = cardCache;
        }

        public NumberVariableValue RetrieveDataValue() {
            if (_cardCache != null) {
                return new ExplicitNumberVariableValue(_cardCache.HighestHPThreshold, false);
            }

            return new ExplicitNumberVariableValue(340, false);
        }
    }
}
