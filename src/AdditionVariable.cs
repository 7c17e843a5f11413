/*
 * Adds two nested number variables and returns the sum, keeping both operand results as children
 * so the breakdown stays available. A null operand counts as zero with no private cards. The
 * result is flagged private if either side was.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class AdditionVariable : NumberVariable
    {
        [JsonProperty] public NumberVariable value1 = new NumberVariable();
        [JsonProperty] public NumberVariable value2 = new NumberVariable();

        [JsonConstructor]
        public AdditionVariable() : base() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // If value1 is null, the null-conditional yields null and the fallback supplies 0, so
            // a missing operand does not throw.
            var firstVariable = value1?.GetVariableValue(selfEntity, stateInformation) ??
                                new DefaultVariableValue(0, false);

            var secondVariable = value2?.GetVariableValue(selfEntity, stateInformation) ??
                                 new DefaultVariableValue(0, false);

            var total = firstVariable.value + secondVariable.value;

            var calculationInvolvedPrivateCards =
                firstVariable.calculationInvolvedPrivateCards || secondVariable.calculationInvolvedPrivateCards;


            // The collection initializer adds both operand results to variables; for example, 3
            // and 4 give a total of 7 with those two children.
            return new AdditionVariableValue(total, calculationInvolvedPrivateCards)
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
