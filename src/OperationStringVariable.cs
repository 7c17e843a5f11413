/*
 * Reads the string variable named variableName from the current match operation and returns it;
 * the entity argument is not consulted.
 */
using Newtonsoft.Json;

namespace MatchLogic {
    public class OperationStringVariable : StringVariable {
	    [JsonConstructor]
	    public OperationStringVariable() { }
	    
	    [JsonProperty]
        public string variableName = "";

	    public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
	        return stateInformation.matchOperation.GetVariable<string>(variableName);
	    }
    }
}
