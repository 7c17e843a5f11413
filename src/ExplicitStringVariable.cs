/*
 * Returns the serialized explicitValue unchanged and ignores entity and state. The parameterless
 * GetValue lets IStaticStringVariable callers read it without match context.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class ExplicitStringVariable : StringVariable, IStaticStringVariable {
        [JsonConstructor]
        public ExplicitStringVariable() { }
        
        [JsonProperty]
        public string explicitValue = "";

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return GetValue();
        }

        public string GetValue() {
            return explicitValue;
        }
    }
}
