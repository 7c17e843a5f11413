/*
 * Numeric total that passes one number variable through: the result is wrapped in a
 * SingleVariableValue with the same value and private-card flag. The original result is kept as
 * the only child, so damage-term building reaches it.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
	[System.Serializable]
	public class SingleVariableTotal : NumberVariableTotal
	{
		[JsonProperty]
		public NumberVariable value1 = new NumberVariable();

        [JsonConstructor]
        public SingleVariableTotal() {}

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			// A null variable is treated as 0.
			NumberVariableValue result = value1?.GetVariableValue(selfEntity, stateInformation) ?? new DefaultVariableValue(0);
			SingleVariableValue returnValue = new SingleVariableValue(result.value, result.calculationInvolvedPrivateCards);
			returnValue.variables.Add(result);
            return returnValue;
		}
		
		public override int GetValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return GetVariableValue(selfEntity, stateInformation).value;
		}

		public override int GetBaseDamage(MatchEntity selfEntity, StateInformation stateInformation)
		{
			// Only an ExplicitNumberVariable counts as base damage; any other variable, or null,
			// gives 0.
			return value1 is ExplicitNumberVariable ? value1.GetVariableValue(selfEntity, stateInformation).value : 0;
		}
	}
}
