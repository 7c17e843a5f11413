/*
 * Returns -1 on every call, marked not private.
 */
namespace MatchLogic {
    public class NullGameDataEvaluator : IGameDataEvaluator {
        public NumberVariableValue RetrieveDataValue() {
            return new ExplicitNumberVariableValue(-1, false);
        }
    }
}
