/*
 * Reads a named integer variable stored on the current match operation and wraps it as the value;
 * the entity passed in is ignored.
 */
namespace MatchLogic {
    using System;

    using Newtonsoft.Json;

    [Serializable]
    public class OperationNumberVariable : NumberVariable {
        [JsonProperty]
        public string variableName = "";

        [JsonConstructor]
        public OperationNumberVariable() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return new OperationNumberVariableValue(stateInformation.matchOperation.GetVariable<int>(this.variableName));
        }
    }
}
