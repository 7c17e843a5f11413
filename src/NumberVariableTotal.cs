/*
 * Base for numeric totals: subclasses override GetValue, GetVariableValue or both, and this base
 * yields 0 throughout.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
	[System.Serializable]
	public class NumberVariableTotal
	{
		public enum NumberVariableTotalType
		{
			NONE,
			ALL,
			Addition,
			Difference,
			Multiplied,
			Single,
			Lowest,
			Highest
		}

        [JsonConstructor]
        public NumberVariableTotal() {}

        /// <summary>
        /// Wraps the plain int in a DefaultVariableValue, whose ConstructDamageTerm does nothing,
        /// so a subclass that overrides only GetValue adds nothing to damage terms.
        /// </summary>
        public virtual NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return new DefaultVariableValue(GetValue(selfEntity, stateInformation));
		}

		public virtual int GetValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return 0;
		}

		public virtual int GetBaseDamage(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return 0;
		}
	}
}
