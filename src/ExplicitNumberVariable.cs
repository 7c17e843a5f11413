/*
 * Returns the fixed explicitValue, never marked private. The match-aware overload ignores the
 * entity and state and forwards to the parameterless one, so both give the same result.
 */
namespace MatchLogic {
    using System;

    using Newtonsoft.Json;

    [Serializable]
    public class ExplicitNumberVariable : NumberVariable {
        [JsonProperty]
        public int explicitValue;

        [JsonConstructor]
        public ExplicitNumberVariable() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return GetVariableValue();
        }

        /// <summary>
        /// Get the variable value without needing a match operation.
        /// </summary>
        public NumberVariableValue GetVariableValue() {
            return new ExplicitNumberVariableValue(explicitValue, false);
        }
    }
}
