/*
 * Defines a status effect that modifies or sets the limit on tools for cards matching its target
 * conditions. GetIntValue resolves the limit value against the effect's owner. IsTargetAffected
 * checks an entity against all target conditions, and GetTargetConditions copies those conditions
 * into a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class ModifyCardLimits : StatusEffect, ITargetedEffect
    {
        [JsonProperty]
        [DefaultValue(EffectTag.SetCardToolLimit)]
        public EffectTag effectTag;

        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();

        [JsonProperty]
        public NumberVariableTotal modifyLimitValue = new NumberVariableTotal();

        public enum EffectTag
        {
            None,
            ModifyCardToolLimit,
            SetCardToolLimit,
        }

        [JsonConstructor]
        public ModifyCardLimits()
        {
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // A null value variable yields 0.
            return modifyLimitValue?.GetValue(statusEffectOwner, state) ?? 0;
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

        /// <summary>
        /// The caller's list is cleared and then refilled, so the caller can reuse one buffer. The
        /// condition objects themselves are shared, not cloned.
        /// </summary>
        public void GetTargetConditions(List<ConditionalVariable> listCopyConditions)
        {
            listCopyConditions.Clear();
            listCopyConditions.AddRange(targetConditions);
        }

        internal bool IsTargetAffected(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // An entity is affected only when every target condition passes for it.
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, targetConditions);
        }
    }
}
