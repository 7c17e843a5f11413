/*
 * Declares the JSON-serialized configuration for entity selections: a list of per-group settings,
 * each with its own filters, amount bounds and energy options, plus selection-wide flags, filters
 * and total bounds. Newtonsoft.Json reads and writes the JsonProperty members and creates
 * instances through the parameterless JsonConstructor constructors, so the field initializers
 * supply the defaults for anything absent from the JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MatchLogic
{
    [System.Serializable]
    public class SelectionGroupSettings
    {
        [JsonProperty] public string notes = "";
        [JsonProperty] public bool energyValueSelection;
        [JsonProperty] public StringVariableTotal energySelection = new StringVariableTotal();
        [JsonProperty] public bool energyGain;
        [JsonProperty] public bool maySelectNoEnergy;
        [JsonProperty] public bool allowMaxAvailable;
        /// <summary>
        /// Unlike the neighbouring fields this one has no initializer, so it stays null when absent
        /// from the JSON, and the energy requirements provider then uses a multiplier of 1.
        /// </summary>
        [JsonProperty] public NumberVariableTotal energySelectionMultiplier;
        [JsonProperty] public List<EntityFilter> choiceFilters = new List<EntityFilter>();
        [JsonProperty] public NumberVariableTotal maxSelectionAmount = new NumberVariableTotal();
        [JsonProperty] public NumberVariableTotal minSelectionAmount = new NumberVariableTotal();
        [JsonProperty] public List<int> allowedSelectionAmounts = new List<int>();
        [JsonProperty] public StringVariableTotal uniquenessFilters = new StringVariableTotal();
        
        [JsonConstructor]
        public SelectionGroupSettings()
        {

        }
    }

    [System.Serializable]
    public class EntitySelectionSettings : VariableSelectionSettings
    {
        [JsonProperty] public bool revealOnly;
        [JsonProperty] public bool keepHidden;
        [JsonProperty] public bool exclusiveGroupings;
        [JsonProperty] public bool returnToSource;
        [JsonProperty] public bool disableCardStacking;
        /// <summary>
        /// When more than one selection group exists, the total min/max provider ignores the summed
        /// group bounds and uses maxSelectionAmount and minSelectionAmount below, falling back to
        /// the sum only if that setting is null.
        /// </summary>
        [JsonProperty] public List<SelectionGroupSettings> selectionGroupSettings = new List<SelectionGroupSettings>();
        [JsonProperty] public List<EntityFilter> choiceFilters = new List<EntityFilter>();
        [JsonProperty] public NumberVariableTotal maxSelectionAmount = new NumberVariableTotal(); // max total selected
        [JsonProperty] public NumberVariableTotal minSelectionAmount = new NumberVariableTotal(); // min total selected
        [JsonProperty] public bool showAllOptionsByDefault;
        [JsonProperty] public bool allowAutoSelectForPrivateCards;
        [JsonProperty] public bool orderedPlacement;
        [JsonProperty] public List<List<int>> validGroupCombinations = new List<List<int>>();

        [JsonConstructor]
        public EntitySelectionSettings()
        {

        }
    }
}
