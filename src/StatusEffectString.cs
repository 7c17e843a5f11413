/*
 * Collects data from active status effects on the grouped entities. For each entity, it fetches
 * active effects of the type mapped from statusEffectClass, keeps those whose GetEffectEnumValue
 * equals effectEnumValue, and reads the field chosen by statusEffectField. String values
 * accumulate as a ';'-joined bracketed list, skipping empty ones. The two ID fields instead
 * replace the result each time, so the last matching effect across all entities decides it.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic {
    [Serializable]
    public class StatusEffectString : StringVariable {
        public enum StatusEffectField {
            StringValue,
            ActionSourceId,
            AppliedByEntityId,
        }
        
        [JsonConstructor]
        public StatusEffectString() { }
        
        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        [JsonProperty, DefaultValue(StatusEffectField.StringValue)]
        public StatusEffectField statusEffectField;

        [JsonProperty, DefaultValue(StatusEffectKey.ModifyDamage)]
        public StatusEffectKey statusEffectClass;

        /// <summary>
        /// Compared against each effect's GetEffectEnumValue(); only exact matches count.
        /// </summary>
        [JsonProperty]
        public int effectEnumValue;
        
        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            string strVal = "";
            foreach (MatchEntity matchEntity1 in entityGrouping.GetEntities(selfEntity, stateInformation)) {
                foreach (AppliedStatusEffect statusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(StatusEffect.GetTypeFromKey(statusEffectClass), matchEntity1, stateInformation)) {
                    if (statusEffect.statusEffect.GetEffectEnumValue() == effectEnumValue) { 
                        switch (statusEffectField) {
                            case StatusEffectField.StringValue:
                                if (string.IsNullOrEmpty(statusEffect.strVal)) {
                                    // This continue applies to the effect loop: it moves on to the
                                    // next effect without adding a separator.
                                    continue;
                                }

                                if (!string.IsNullOrEmpty(strVal)) {
                                    strVal += ";";
                                }

                                // For example, values "a" and "b" give "[a];[b]".
                                strVal += "[" + statusEffect.strVal + "]";
                                break;
                            case StatusEffectField.ActionSourceId:
                                strVal = statusEffect.actionSourceID;
                                break;
                            case StatusEffectField.AppliedByEntityId:
                                strVal = statusEffect.appliedByEntityID;
                                break;
                        }
                    }
                }
            }

            return strVal;
        }
    }
}
