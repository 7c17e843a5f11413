using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace MatchLogic
{
    public class EntityOption
    {
        [JsonIgnore]
        public string entityID
        {
            get { return cardAddress.entityID; }
        }
        [JsonProperty]
        public CardAddress cardAddress { get; private set; }
        [JsonProperty]
        public bool isPlayer1 { get; private set; }
        [JsonProperty]
        public string energyValue { get; private set; } = "";
        [JsonProperty]
        public string uniqueData { get; internal set; } = "";
        [JsonProperty]
        public string parentEntityID { get; private set; } = "";

        [JsonConstructor]
        public EntityOption()
        {
        }

        public EntityOption(CardEntity cardEntity, StateInformation stateInformation)
        {
            // The address is built first because the PRIVATE check below reads entityID through
            // it.
            cardAddress = new CardAddress(cardEntity, stateInformation);
            parentEntityID = cardEntity.currentParentEntityID;
            isPlayer1 = cardEntity.isPlayer1;

            // private players can't view entity metadata
            if (!entityID.Contains("PRIVATE"))
            {
                energyValue = cardEntity.GetEnergyValue(stateInformation);
            }
        }

        /// <summary>
        /// This path sets no energyValue or parentEntityID, so both stay empty.
        /// </summary>
        public EntityOption(CardAddress cardAddress)
        {
            this.cardAddress = cardAddress;
            this.isPlayer1 = MatchUtils.IsPlayer1Pos(cardAddress.pos);
        }
    }

    [Serializable]
    public class SelectionGroup
    {
        [JsonProperty]
        // The selection representations, blocked or valid options
        public ReadOnlyCollection<EntityOption> validOptions { get; internal set; } = new ReadOnlyCollection<EntityOption>(new List<EntityOption>());

        // currently selected options by entityID
        [JsonProperty]
        public List<CardAddress> selectedOptions { get; internal set; } = new List<CardAddress>();

        [JsonIgnore]
        public List<string> SelectedOptionIDs
        {
            // Builds a new list each read, so changes to it do not affect selectedOptions.
            get { return selectedOptions.Select(ca => ca.entityID).ToList(); }
        }

        [JsonProperty]
        // The cards which can't be selected
        public ReadOnlyCollection<CardAddress> blockedOptions { get; internal set; } = new ReadOnlyCollection<CardAddress>(new List<CardAddress>());

        // original min amount of selection - collapses once during ctor
        [JsonIgnore]
        public int originalMinAmount;

        // orignal max amount of selection - collapses to either minAmount or maxAmount once during ctor
        [JsonIgnore]
        public int originalMaxAmount;

        [JsonProperty]
        // number of selections allowed currently, will dynamically change
        public List<int> allowedSelectionAmounts { get; internal set; } = new List<int>();
        [JsonProperty]
        // min number of cards the we can select
        public int minAmount { get; internal set; }
        // max number of cards the we can select
        [JsonProperty]
        public int maxAmount { get; internal set; }

        [JsonProperty]
        // can we gain energy from these cards?
        public bool energyGain;
        [JsonProperty]
        // is the 0 selection included in allowed energy options?
        public bool maySelectNoEnergy;
        [JsonProperty]
        // what is the total energy we can pay for while satisfying the amount constraint
        public string energyValue = "";
        [JsonProperty]
        public bool allCardsAreP1;
        [JsonProperty]
        public bool allCardsAreP2;
        [JsonProperty]
        // card format filters that need to be included in a CPU's selection
        // for "Select at least an Asha" the selectable availabe cards contains also cards like Offensive Shock Jump
        // The CPU then only have to select a number of cards in the range, but not necesseraly an Asha
        // With groupingFormats we can pay attention that it duffices to select min 1 Asha
        public HashSet<CardFormat> groupingFormats;

        [JsonConstructor]
        public SelectionGroup()
        {
        }

        /// <summary>
        /// Only IDs present in validOptions can be selected; unknown IDs are ignored silently, and
        /// a repeat call adds the same address again.
        /// </summary>
        public void AddToSelectedOptionsByEntityID(string entityID)
        {
            foreach (EntityOption option in validOptions)
            {
                if (option.entityID == entityID)
                {
                    selectedOptions.Add(option.cardAddress);
                    return;
                }
            }
        }

        public void PopulateGroupingFormats(IEnumerable<EntityFilter> entityFilters)
        {
            // Replaces any earlier set, so each call reflects only the filters passed in.
            groupingFormats = new HashSet<CardFormat>();
            foreach (var filter in entityFilters)
            {
                if(IsCardFilter(filter, out var cardFilter))
                {
                    foreach(var format in cardFilter.cardFormats)
                    {
                        groupingFormats.Add(format);
                    }
                }
            }
        }

        private bool IsCardFilter(EntityFilter filter, out CardFilter cardFilter)
        {
            cardFilter = filter as CardFilter;
            // Only card-format filters with a non-null format list contribute; all other filter
            // kinds are skipped.
            return cardFilter != null && cardFilter.filterType == CardFilter.CardFilterType.CardFormat && cardFilter.cardFormats != null;
        }

        public void RemoveFromSelectedOptionsByEntityID(string entityID)
        {
            // Removes only the first match, so a duplicated selection needs one call per copy.
            int selectionIndex = selectedOptions.FindIndex(ca => ca.entityID == entityID);
            if (selectionIndex >= 0)
            {
                selectedOptions.RemoveAt(selectionIndex);
            }
        }

        public virtual bool IsEnergySelection()
        {
            // A selection counts as energy-based whenever energyValue is non-empty; the empty
            // default means no energy check.
            return !string.IsNullOrEmpty(energyValue);
        }

        public virtual bool EnergySelectionIsValid()
        {
            // When no energy is allowed, picking nothing or exactly maxAmount cards passes without
            // summing energy.
            if (maySelectNoEnergy && (selectedOptions.Count == 0
                || selectedOptions.Count == maxAmount))
            {
                return true;
            }

            var accumulatedEnergy = new StringBuilder();

            foreach (var selectedOption in selectedOptions)
            {
                // Selected addresses not found among validOptions add no energy to the sum.
                var selectedEntity = validOptions.FirstOrDefault(option => option.cardAddress.Equals(selectedOption));
                if (selectedEntity != null)
                {
                    accumulatedEnergy.Append(selectedEntity.energyValue);
                }
            }

            // The concatenated energy strings of all selected cards are tested against the group's
            // energyValue.
            return MatchUtils.EnergyValueContained(accumulatedEnergy.ToString(), energyValue, null);
        }
    }
}
