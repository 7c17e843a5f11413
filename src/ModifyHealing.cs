/*
 * Defines a beneficial status effect that multiplies healing received by entities matching its
 * target conditions. GetIntValue resolves the multiplier against the effect's owner.
 * GetStatusEffectLocId ignores its arguments and always returns a single fixed key. The target
 * conditions are used for localization parameters, for IsTargetAffected checks and for copying
 * through GetTargetConditions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ModifyHealing : StatusEffect, ITargetedEffect
    {
        [JsonProperty]
        [DefaultValue(EffectTag.MultiplyHealingReceived)]
        public EffectTag effectTag = EffectTag.MultiplyHealingReceived;

        [JsonProperty]
        public List<ConditionalVariable> TargetConditions = new List<ConditionalVariable>();

        [JsonProperty]
        public NumberVariableTotal ModifyHealingBy = new NumberVariableTotal();

        public enum EffectTag
        {
            None,
            MultiplyHealingReceived
        }

        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Returns 0 when the variable is null.
            return ModifyHealingBy?.GetValue(statusEffectOwner, state) ?? 0;
        }

        public override bool IsPositiveEffect()
        {
            // Marking the effect positive separates it from harmful effects wherever that check is
            // used.
            return true;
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
            locParams.AddRange(MatchUtils.GetCardConditionalListLocParams("effecttarget", TargetConditions));
            return locParams;
        }

        protected override string GetStatusEffectLocId(int appliedStatusIntValue = 0, string appliedStatusStringValue = "")
        {
            // The same key is returned whatever the applied value or the tag.
            return $"heal_double_self_effectdrawer";
        }

        public void GetTargetConditions(List<ConditionalVariable> listCopyConditions)
        {
            listCopyConditions.Clear();
            // Replaces the contents of the caller's list and shares the condition objects.
            listCopyConditions.AddRange(TargetConditions);
        }

        internal bool IsTargetAffected(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // An entity is affected only when every target condition passes.
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, TargetConditions);
        }
    }
}
