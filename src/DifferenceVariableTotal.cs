/*
 * Subtracts value2 from value1 as a total and keeps both operand results as children. A negative
 * result is raised to zero unless allowNegative is set. GetValue returns only that integer.
 * GetBaseDamage looks at value1 alone and uses it only when it is an explicit number. Null
 * operands count as zero, and the private-card flag comes from either side.
 */
using Newtonsoft.Json;
using System;

namespace MatchLogic
{
    [System.Serializable]
    public class DifferenceVariableTotal : NumberVariableTotal
    {
        [JsonProperty] public NumberVariable value1 = new NumberVariable();
        [JsonProperty] public NumberVariable value2 = new NumberVariable();
        /// <summary>
        /// When false, any result below zero is returned as 0.
        /// </summary>
        [JsonProperty] public bool allowNegative = false;
        
        [JsonConstructor]
        public DifferenceVariableTotal() : base() { }

        public override int GetValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return GetVariableValue(selfEntity, stateInformation).value;
        }

        public override int GetBaseDamage(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Only the minuend is considered for base damage; an explicit value2 is never used, so
            // a non-explicit value1 gives 0.
            if (value1 is ExplicitNumberVariable)
            {
                return value1.GetVariableValue(selfEntity, stateInformation).value;
            }
            
            return 0;
        }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            var firstVariable = value1?.GetVariableValue(selfEntity, stateInformation) ??
                                new DefaultVariableValue(0, false);

            var secondVariable = value2?.GetVariableValue(selfEntity, stateInformation) ??
                                 new DefaultVariableValue(0, false);

            var total = firstVariable.value - secondVariable.value;
            // For example, 2 minus 5 gives -3, which becomes 0 unless allowNegative is true, in
            // which case -3 is returned.
            if (total < 0 && !allowNegative)
            {
                total = 0;
            }

            // The flag is ORed even when clamping to zero hides the private-derived value.
            var calculationInvolvedPrivateCards = 
                firstVariable.calculationInvolvedPrivateCards || secondVariable.calculationInvolvedPrivateCards;
            
            return new DifferenceVariableValue(total, calculationInvolvedPrivateCards)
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
