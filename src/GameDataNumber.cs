/*
 * Produces a match-wide number chosen by gameField, using an evaluator from a factory and ignoring
 * the entity and state passed in.
 */
namespace MatchLogic {
    using System;
    using System.ComponentModel;

    using Newtonsoft.Json;

    [Serializable]
    public class GameDataNumber : NumberVariable {
        /// <summary>
        /// Not serialized, so an instance created from JSON starts with no factory and gets one on
        /// its first evaluation.
        /// </summary>
        [JsonIgnore]
        private IGameDataEvaluatorFactory gameDataEvaluatorFactory;

        [JsonProperty]
        [DefaultValue(GameField.NONE)]
        public GameField gameField;

        public enum GameField {
            NONE,
            HighestKnownCardHP,
            LowestKnownCardHP,
        }

        [JsonConstructor]
        public GameDataNumber() { }

        public GameDataNumber(IGameDataEvaluatorFactory gameDataEvaluatorFactory) {
            this.gameDataEvaluatorFactory = gameDataEvaluatorFactory;
        }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            // A factory built from the match card cache is kept for later calls; one passed to the
            // constructor is used as given.
            if (gameDataEvaluatorFactory == null) {
                ICardCache cardCache = MatchUtils.GetCardCache();
                gameDataEvaluatorFactory = GameDataEvaluatorFactory.GetInstance(cardCache);
            }

            IGameDataEvaluator gameDataEvaluator = gameDataEvaluatorFactory.ConstructEvaluator(gameField);
            return gameDataEvaluator.RetrieveDataValue();
        }
    }
}
