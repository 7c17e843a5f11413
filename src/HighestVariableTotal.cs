/*
 * Returns the larger of two nested number variables, keeping both operand results as children.
 * GetValue strips this down to the integer. A null operand counts as zero, so it can beat a
 * negative operand.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    public class HighestVariableTotal: NumberVariableTotal
    {
        [JsonProperty] public NumberVariable value1 = new NumberVariable();
        [JsonProperty] public NumberVariable value2 = new NumberVariable();
        
        [JsonConstructor]
        public HighestVariableTotal(): base() { }
        
        
        public override int GetValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return GetVariableValue(selfEntity, stateInformation).value;
        }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            var firstVariable = value1?.GetVariableValue(selfEntity, stateInformation) ??
                                new DefaultVariableValue(0, false);

            var secondVariable = value2?.GetVariableValue(selfEntity, stateInformation) ?? 
                                 new DefaultVariableValue(0, false);

            // For example, 4 and 7 give 7; on a tie the second value is taken, which is equal
            // anyway.
            var total = firstVariable.value > secondVariable.value ? firstVariable.value : secondVariable.value;
            
            // Both flags feed the result even though only one operand's value is chosen, so a
            // private-derived loser still marks the total.
            var calculationInvolvedPrivateCards = 
                firstVariable.calculationInvolvedPrivateCards || secondVariable.calculationInvolvedPrivateCards;
            
            return new HighestVariableValue(total, calculationInvolvedPrivateCards)
            {
                variables =
                {
                    firstVariable,
                    secondVariable
                }
            };
        }
    }
}
