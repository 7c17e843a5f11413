/*
 * Defines a status effect on energy values, with a tag choosing ConvertAll, Set or Replace. The
 * original and new values are public string variables rather than values returned by GetStrValue.
 * Target conditions decide which entities are affected, and GetTargetConditions copies them into a
 * list the caller supplies. This effect adds no localization parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ModifyEnergyValue : StatusEffect, ITargetedEffect
    {
        public enum EffectTag
        {
            None,
            ConvertAll,
            Set,
            Replace
        }

        [JsonProperty]
        [DefaultValue(EffectTag.ConvertAll)]
        public EffectTag effectTag;

        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();

        [JsonProperty]
        public StringVariableTotal originalValue = new StringVariableTotal();

        [JsonProperty]
        public StringVariableTotal newValue = new StringVariableTotal();

        [JsonConstructor]
        public ModifyEnergyValue()
        {
            // Set in the JsonConstructor so it also applies to deserialized instances.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            return locParams;
        }

        public void GetTargetConditions(List<ConditionalVariable> listCopyConditions)
        {
            // Clears the caller's list before copying, so no earlier entries remain.
            listCopyConditions.Clear();
            listCopyConditions.AddRange(targetConditions);
        }

        internal bool IsTargetAffected(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Every target condition must pass for the entity to be affected.
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, targetConditions);
        }
    }
}
