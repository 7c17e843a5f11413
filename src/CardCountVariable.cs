/*
 * Computes a number for a match rule by counting what the configured entity grouping selects, in
 * one of several modes. GetVariableValue asks cardGrouping for the entities and its stored group
 * filters. It then counts them directly, counts distinct card names or distinct card energy types,
 * or, when checkEnergyCount is set, keeps only energy cards and counts matching energy symbols in
 * each card's energy string. Energy strings are read as brace-delimited tokens:
 * GetMatchingEnergyCount splits them and GetEnergyCount tests one token against a type's letter.
 * Every path wraps its count in a CardCountValue together with the grouping and the stored
 * filters.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace MatchLogic
{
    /// <summary>
    /// Settings come from JSON through the JsonProperty fields, and GetVariableValue is the only
    /// public method besides the constructor.
    /// </summary>
    [System.Serializable]
    public class CardCountVariable : NumberVariable
    {
        /// <summary>
        /// Only CardName and CardEnergyType are tested by GetVariableValue; NONE has no branch of
        /// its own.
        /// </summary>
        public enum UniqueCardData
        {
            NONE,
            CardName,
            CardEnergyType
        }
        
        /// <summary>
        /// With checkEnergyCount off, this replaces the raw count with one driven by
        /// uniqueCardDataFilters; with it on, each energy card counts at most once instead of
        /// adding all its matching symbols.
        /// </summary>
        [JsonProperty] public bool onlyUniqueEntries = false;
        [JsonProperty] public bool checkEnergyCount = false;
        /// <summary>
        /// Read only when energyTypeFilters is empty. DefaultValue does not assign the field; it
        /// tells Json.NET's default-value handling which value counts as the default.
        /// </summary>
        [JsonProperty][DefaultValue(EnergyType.Colorless)] public EnergyType energyTypeFilter;
        [JsonProperty] public List<UniqueCardData> uniqueCardDataFilters = new List<UniqueCardData>();
        [JsonProperty] public List<EnergyType> energyTypeFilters = new List<EnergyType>();
        [JsonProperty] public EntityGrouping cardGrouping = new EntityGrouping();

        /// <summary>
        /// Json.NET builds instances through this parameterless constructor, so the list
        /// initializers run first and JSON may then replace those lists.
        /// </summary>
        [JsonConstructor]
        public CardCountVariable() : base() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            var calcInformation = cardGrouping.CalculateEntitiesInGrouping(selfEntity, stateInformation);

            var foundEntities = calcInformation.EntitiesInGrouping;
            // This list is later handed to CardCountValue, and on the energy path a filter is
            // appended to it.
            var storedGroupFilters = calcInformation.UsePreviousStoredGroupFilters;

            var entityTypesToMatch = GetEnergyTypesToMatch(energyTypeFilter, energyTypeFilters);
            
            if(!checkEnergyCount)
            {
                // CardName keeps the first card seen for each name, in grouping order.
                // CardEnergyType then counts distinct types over those cards.
                if (onlyUniqueEntries)
                {
                    List<MatchEntity> uniqueEntities = new List<MatchEntity>();

                    if(uniqueCardDataFilters.Contains(UniqueCardData.CardName))
                    {
                        HashSet<String> uniqueCardNames = new HashSet<string>();

                        foreach(MatchEntity matchEntity in foundEntities)
                        {
                            if(matchEntity is CardEntity card && !uniqueCardNames.Contains(card.cardName))
                            {
                                uniqueCardNames.Add(card.cardName);
                                uniqueEntities.Add(card);
                            }
                        }
                    }

                    if(uniqueCardDataFilters.Contains(UniqueCardData.CardEnergyType))
                    {
                        // Falls back to every found entity when uniqueEntities is empty, either
                        // because CardName was not requested or because it matched no card.
                        var cardEntities = uniqueEntities.Count > 0 ? uniqueEntities : foundEntities;
                        HashSet<EnergyType> uniqueEnergyTypes = new HashSet<EnergyType>();

                        foreach (MatchEntity matchEntity in cardEntities)
                        {
                            if (matchEntity is CardEntity card)
                            {
                                // For example, one card typed Fire and another typed Fire and
                                // Water give two distinct types.
                                foreach (var type in card.GetCardType(stateInformation))
                                {
                                    if (!uniqueEnergyTypes.Contains(type))
                                    {
                                        uniqueEnergyTypes.Add(type);
                                    }
                                }
                            }
                        }
                        
                        // The result here is the number of distinct energy types, not a number of
                        // cards.
                        return new CardCountValue(uniqueEnergyTypes.Count, cardGrouping, storedGroupFilters, uniqueCardDataFilters);
                    }
                    
                    // Reached only when CardEnergyType is absent; the count is the number of
                    // distinctly named cards collected above.
                    return new CardCountValue(uniqueEntities.Count, cardGrouping, storedGroupFilters, uniqueCardDataFilters);
                }
                
                return new CardCountValue(foundEntities.Count, cardGrouping, storedGroupFilters);
            }
            // Walks backward so RemoveAt(i) never shifts an index still to be visited. Entities
            // that are not cards stay in the list. In an action outcome, private cards that pass
            // private conditions also stay, with no format check.
            for (int i = foundEntities.Count - 1; i >= 0; i--)
            {
                if (foundEntities[i] is CardEntity cardEntity &&
                    !(stateInformation.isActionOutcome &&
                    stateInformation.passPrivateConditions &&
                    cardEntity.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID)))
                {
                    // In an action outcome, a private card that does not pass private conditions
                    // is dropped. Any other card is dropped unless its format is basic or special
                    // energy.
                    if (stateInformation.isActionOutcome &&
                        cardEntity.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
                    {
                        foundEntities.RemoveAt(i);
                    }
                    else
                    {
                        var cardFormat = cardEntity.GetCardFormat(stateInformation.matchOperation.workingBoard);
                        if (cardFormat != CardFormat.BasicEnergy && cardFormat != CardFormat.SpecialEnergy)
                        {
                            foundEntities.RemoveAt(i);
                        }
                    }
                }
            }

            // Gives the stored filters a format restriction that matches the removals just made.
            AddEnergyCardFilterForDamageBreakdown(storedGroupFilters);

            // This mode counts each remaining card at most once: one if any of its energy symbols
            // matches a filter type.
            if (onlyUniqueEntries)
            {
                var totalCount = 0;

                foreach (var foundEntity in foundEntities)
                {
                    if (foundEntity is CardEntity card)
                    {
                        if (stateInformation.isActionOutcome &&
                            stateInformation.passPrivateConditions &&
                            card.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
                        {
                            // A private card that passes private conditions counts as one without
                            // its energy value being read.
                            totalCount++;
                        }
                        else if (!stateInformation.isActionOutcome ||
                                 !card.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
                        {
                            // For example, energy "{R}{C}" checked against Fire yields 1, so the
                            // card adds one.
                            var number = GetMatchingEnergyCount(card.GetEnergyValue(stateInformation), entityTypesToMatch);
                            if (number > 0)
                            {
                                totalCount++;
                            }
                        }
                    }
                }

                return new CardCountValue(totalCount, cardGrouping, storedGroupFilters);
            }

            {
                // This mode sums matching symbols across cards, and entities that are not cards
                // add nothing.
                var totalCount = 0;

                foreach (var foundEntity in foundEntities)
                {
                    if (foundEntity is CardEntity card)
                    {
                        if (stateInformation.isActionOutcome &&
                            stateInformation.passPrivateConditions &&
                            card.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
                        {
                            // A private card that passes private conditions counts as one, as in
                            // the loop above.
                            totalCount++;
                        }
                        else if (!stateInformation.isActionOutcome ||
                            !card.IsPrivate(stateInformation.isActionOutcome, stateInformation.matchOperation.playerOperation.accountID))
                        {
                            // For example, "{R}{R}" checked against Fire adds 2, and "{R}{W}"
                            // checked against Fire and Water also adds 2.
                            totalCount += GetMatchingEnergyCount(card.GetEnergyValue(stateInformation), entityTypesToMatch);
                        }
                    }
                }

                return new CardCountValue(totalCount, cardGrouping, storedGroupFilters);
            }
        }

        /// <summary>
        /// Splits the energy string on both brace characters, dropping empty pieces, so "{R}{W}{C}"
        /// becomes R, W, C. It counts the pieces that match at least one of the given types:
        /// against Fire and Water this gives 2.
        /// </summary>
        private int GetMatchingEnergyCount(string totalEnergy, List<EnergyType> energyTypes)
        {
            var splitEnergy = totalEnergy.Split(new[] { '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
            var count = 0;
            
            foreach (var curEnergy in splitEnergy)
            {
                foreach (var energyType in energyTypes)
                {
                    // Each piece is wrapped in braces again so GetEnergyCount sees a single
                    // symbol. The break keeps a piece that matches several types from counting
                    // twice. With Rainbow or NONE in the list, every piece matches.
                    if (GetEnergyCount("{" + curEnergy + "}", energyType) > 0)
                    {
                        count++;
                        break;
                    }                    
                }
            }
            
            return count;
        }

        /// <summary>
        /// A non-empty filter list takes precedence; otherwise the single energyTypeFilter is used
        /// alone, so the result always holds at least one type.
        /// </summary>
        private List<EnergyType> GetEnergyTypesToMatch(EnergyType entityTypeFilter, List<EnergyType> entityTypeFilters)
        {
            var foundEntityTypeFilters = new List<EnergyType>();
            
            if (entityTypeFilters != null && entityTypeFilters.Count > 0)
            {
                foundEntityTypeFilters.AddRange(entityTypeFilters);
            }
            else
            {
                foundEntityTypeFilters.Add(entityTypeFilter);
            }

            return foundEntityTypeFilters;
        }
        
        /// <summary>
        /// Appends to the caller's list in place. The new filter accepts the BasicEnergy and
        /// SpecialEnergy formats.
        /// </summary>
        private void AddEnergyCardFilterForDamageBreakdown(List<EntityFilter> entityFilters)
        {
            //We must add this filter here, for the sake of the damage breakdown. 

            var filter = new CardFilter
            {
                filterType = CardFilter.CardFilterType.CardFormat
            };
            
            filter.cardFormats.Add(CardFormat.BasicEnergy);
            filter.cardFormats.Add(CardFormat.SpecialEnergy);
            
            entityFilters.Add(filter);
        }

        /// <summary>
        /// Maps the type to one letter and counts that letter in the string. NONE and Rainbow count
        /// brace groups instead, and any type not listed throws.
        /// </summary>
        private int GetEnergyCount(string totalEnergy, EnergyType energyType)
        {
            var count = 0;
            char energyTypeChar;

            switch (energyType)
            {
                case EnergyType.Colorless:
                    energyTypeChar = 'C';
                    break;
                case EnergyType.Darkness:
                    energyTypeChar = 'D';
                    break;
                case EnergyType.Dragon:
                    energyTypeChar = 'N';
                    break;
                case EnergyType.Fairy:
                    energyTypeChar = 'Y';
                    break;
                case EnergyType.Fighting:
                    energyTypeChar = 'F';
                    break;
                case EnergyType.Fire:
                    energyTypeChar = 'R';
                    break;
                case EnergyType.Grass:
                    energyTypeChar = 'G';
                    break;
                case EnergyType.Lightning:
                    energyTypeChar = 'L';
                    break;
                case EnergyType.Metal:
                    energyTypeChar = 'M';
                    break;
                case EnergyType.Psychic:
                    energyTypeChar = 'P';
                    break;
                case EnergyType.Water:
                    energyTypeChar = 'W';
                    break;
                // Each '{' opens a group, the scan moves to its closing '}', counts one group, and
                // resumes just past it. For "{R}", the input GetMatchingEnergyCount passes, this
                // returns 1.
                case EnergyType.NONE:
                case EnergyType.Rainbow:
                    var i = 0;
                    var total = totalEnergy.Length;
                    
                    while (i < total)
                    {
                        if (totalEnergy[i].Equals('{'))
                        {
                            var innerIndex = i + 1;
                            while (innerIndex < total && !totalEnergy[innerIndex].Equals('}'))
                                innerIndex++;

                            count++;
                            
                            i = innerIndex + 1;
                        }
                    }

                    return count;
                default: 
                    // Reached for EnergyType values that have no case above.
                    throw new ArgumentOutOfRangeException(nameof(energyType), "Unhandled EnergyType: " + energyType);
            }

            // Every occurrence of the letter counts, and braces never equal a letter, so Fire over
            // "{R}{R}" gives 2.
            var total2 = totalEnergy.Length;
            for (var i = 0; i < total2; i++)
                if (totalEnergy[i].Equals(energyTypeChar))
                    count++;

            return count;
        }
    }
}
