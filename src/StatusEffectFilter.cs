/*
 * Entity filter that checks a comparison entity for configured status effects, each given as an
 * effect class key and a tag value, using the working board's HasStatusEffectByType. hasAny
 * chooses whether one match is enough or every entry must match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;


namespace MatchLogic
{
    [Serializable]
    public class StatusEffectFilter : EntityFilter
    {
        [Serializable]
        public class StatusEffectEntry
        {
            [JsonProperty, DefaultValue(StatusEffectKey.ModifyDamage)]
            public StatusEffectKey statusEffectClass;

            [JsonProperty]
            public int effectTagValue;
        }
        
        [JsonProperty]
        public List<StatusEffectEntry> effectEntries = new List<StatusEffectEntry>();

        // If the filter is set to ANY vs. ALL
        [JsonProperty, DefaultValue(true)]
        public bool hasAny = true;

        public override bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity parentEntity, StateInformation stateInformation)
        {
            // In any mode, the first match returns true; in all mode, the first miss returns
            // false.
            foreach (StatusEffectEntry statusEffectEntry in effectEntries)
            {
                var statusEffectsType = StatusEffect.GetTypeFromKey(statusEffectEntry.statusEffectClass);
                bool hasMatch = stateInformation.matchOperation.workingBoard.HasStatusEffectByType(
                    statusEffectsType, statusEffectEntry.effectTagValue, comparisonEntity, stateInformation);

                if (hasMatch)
                {
                    if (hasAny)
                    {
                        return true;
                    }
                    continue;
                }
                
                if (!hasAny)
                {
                    return false;
                }
            }
            // Reached only when no early return fired: false in any mode, because nothing matched,
            // and true in all mode, because everything matched. With no entries, any mode gives
            // false and all mode gives true.
            return !hasAny;
        }   
    }
}
