/*
 * Stands for "all" as a total: both GetValue and GetVariableValue return the sentinel -1 whatever
 * the entity or state, and they never mark private cards as involved.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class AllNumberVariableTotal : NumberVariableTotal
    {
        [JsonConstructor]
        public AllNumberVariableTotal() : base() { }

        public override int GetValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return GetVariableValue(selfEntity, stateInformation).value;
        }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            //-1 represents ALL
            return new DefaultVariableValue(-1, false);
        }
    }
}
