/*
 * Holds the JSON-configured bounds and flags for a reparent selection. ReparentSelection evaluates
 * each NumberVariableTotal against the owning entity and game state when it is built. Its
 * SetMinMaxAmounts treats a null bound as 0 and replaces a result of -1 with a count of options,
 * sources or targets.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class ReparentSelectionSettings : VariableSelectionSettings
    {
        [JsonProperty] public NumberVariableTotal minReparentedOptions = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal maxReparentedOptions = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal minSelectionParents = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal maxSelectionParents = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal minSentPerParent = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal maxSentPerParent = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal minTargets = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal maxTargets = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal maxRecvPerTarget = new NumberVariableTotal();
        /// <summary>
        /// These are copied unchanged into ReparentSelection, where unlimitedReparent lets AI
        /// selection visit every source parent instead of stopping at maxSelectionParents.
        /// </summary>
        [JsonProperty] public bool autoComplete;
        [JsonProperty] public bool unlimitedReparent;


        [JsonConstructor]
        public ReparentSelectionSettings()
        {

        }
    }
}
