/*
 * Defines a status effect that blocks other status effects from being applied. It identifies the
 * blocked effect by a StatusEffectKey class, an optional enum value within that class and an
 * application type. GetStrValue and GetLocParams turn this into text: the application type wins in
 * GetStrValue, and the class or class-plus-value wins for the loc id. DoesIncomingMeetConditions
 * checks the incoming conditions against the holder of the effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class BlockStatusEffects : StatusEffect
    {
        [JsonProperty]
        [DefaultValue(StatusEffectKey.ModifyDamage)]
        public StatusEffectKey statusEffectClass;

        /// <summary>
        /// Zero means no specific tag is chosen, and GetLocParams then falls back to the class
        /// name.
        /// </summary>
        [JsonProperty]
        public Int32 statusEffectEnumValue;

        [JsonProperty]
        [DefaultValue(StatusEffectApplicationType.Ability)]
        public StatusEffectApplicationType BlockedApplicationType;

        [JsonProperty]
        [DefaultValue(EffectTag.BlockStatusEffects)]
        public EffectTag effectTag = EffectTag.BlockStatusEffects;

        [JsonProperty]
        public List<ConditionalVariable> incomingConditions = new List<ConditionalVariable>();

        public enum EffectTag
        {
            None,
            BlockStatusEffects
        }

        [JsonConstructor]
        public BlockStatusEffects()
        {
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity receiveTarget, StateInformation state)
        {
            // When an application type is set it takes precedence, and the class name is returned
            // only for NONE.
            if (BlockedApplicationType != StatusEffectApplicationType.NONE)
            {
                return BlockedApplicationType.ToString();
            }
            else
            {
                return statusEffectClass.ToString();
            }
        }

        public override string PrintInheritor(bool verbose)
        {
            var strInfo = $"EffectTag: {effectTag}\n";
            strInfo += $"StatusEffectClass: {statusEffectClass}\n";
            // The raw enum value is printed only in verbose output.
            strInfo += verbose ? $"StatusEffectEnumValue: {statusEffectEnumValue}\n" : string.Empty;
            strInfo += $"BlockedApplicationType: {BlockedApplicationType}";
            return strInfo;
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            string locId = "";

            if (statusEffectEnumValue != 0)
            {
                // A non-zero value is turned into the tag name for that class. For example, a
                // value naming a specific damage tag gives a tag-level id rather than the
                // class-level id.
                locId = GetEffectTagFromKey(statusEffectClass, statusEffectEnumValue).ToLower();
            }
            else
            {
                // With no enum value, ModifyDamage becomes "modifydamage".
                locId = (statusEffectClass.ToString()).ToLower();
            }
            // The id "confuse" is renamed to "confusion" so it matches the localization key.
            if(locId == "confuse")
            {
                locId = "confusion";
            }
            locParams.Add(new Tuple<string, string>("effectstatuseffects", locId));
            locParams.AddRange(MatchUtils.GetCardConditionalListLocParams("effecttarget", incomingConditions));
            return locParams;
        }

        internal bool DoesIncomingMeetConditions(MatchEntity entityWithEffect, StateInformation stateInformation)
        {
            // All incoming conditions must pass for the entity holding the effect.
            return MatchUtils.AllConditionalVariablesPassed(entityWithEffect, stateInformation, incomingConditions);
        }
    }
}
