/*
 * Returns the stored plLocID string as is, with or without match context. No lookup happens here;
 * the ID itself is the value.
 */
using Newtonsoft.Json;

namespace MatchLogic {
    public class LocStringVariable : StringVariable, IStaticStringVariable {
        [JsonConstructor]
        public LocStringVariable() { }
        
        [JsonProperty]
        public string plLocID = "";
        
        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            return GetValue();
        }

        public string GetValue() {
            return plLocID;
        }
    }
}
