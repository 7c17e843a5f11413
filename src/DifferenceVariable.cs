/*
 * Subtracts the second nested number from the first, treating a missing operand as 0. Both operand
 * values are kept on the result, which is marked as involving private cards if either operand is;
 * 5 minus 8 gives -3.
 */
using Newtonsoft.Json;

namespace MatchLogic {
    public class DifferenceVariable : NumberVariable {
        [JsonProperty]
        public NumberVariable value1 = new NumberVariable();

        [JsonProperty]
        public NumberVariable value2 = new NumberVariable();

        [JsonConstructor]
        public DifferenceVariable() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation) {
            NumberVariableValue var1 = value1?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);
            NumberVariableValue var2 = value2?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);

            int calcValue = var1.value - var2.value;
            bool calculationInvolvedPrivateCards = var1.calculationInvolvedPrivateCards || var2.calculationInvolvedPrivateCards;
            return new DifferenceVariableValue(calcValue, calculationInvolvedPrivateCards) {
                variables = { var1, var2 }
            };
        }
    }
}
