/*
 * Serializable base for string values computed from a match entity and the match state. This base
 * always returns an empty string, and GetValue is virtual so derived types can supply the real
 * value.
 */
using Newtonsoft.Json;

namespace MatchLogic {
    [System.Serializable]
    public class StringVariableTotal {
        public enum StringVariableTotalType {
            NONE,
            Combine,
            Single,
            List,
            ForEach,
        }

        [JsonConstructor]
        public StringVariableTotal() { }

        public virtual string GetValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return string.Empty;
        }
    }
}
