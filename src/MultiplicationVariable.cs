/*
 * Multiplies two nested numbers, treating a missing operand as 0, so a null side makes the product
 * 0; 4 times 3 gives 12. Both operand values are kept on the result, which is marked private if
 * either operand is.
 */
using System;


using JetBrains.Annotations;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class MultiplicationVariable : NumberVariable {
        [JsonProperty]
        public NumberVariable value1 = new NumberVariable();

        [JsonProperty]
        public NumberVariable value2 = new NumberVariable();

        [JsonConstructor]
        public MultiplicationVariable() { }

        public override NumberVariableValue GetVariableValue([NotNull] MatchEntity selfEntity, StateInformation stateInformation) {
            NumberVariableValue var1 = value1?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);
            NumberVariableValue var2 = value2?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);

            int calcValue = var1.value * var2.value;
            bool calculationInvolvedPrivateCards = var1.calculationInvolvedPrivateCards || var2.calculationInvolvedPrivateCards;
            return new MultiplicationVariableValue(calcValue, calculationInvolvedPrivateCards) {
                variables = { var1, var2 }
            };
        }
    }
}
