/*
 * Defines a status effect that changes attack damage given or taken by boosting, reducing or
 * setting it. Other tags cover ignoring effects on the target and repeating an attack. GetIntValue
 * supplies the amount and GetStrValue an optional specific attack, both resolved against the
 * owner. IsTargetAffected and GetTargetConditions expose the target conditions.
 * GetStatusEffectLocId builds a lowercase localization key from the effect type and tag, adding
 * suffixes that depend on the value, the specific attack and the loc params.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ModifyDamage : StatusEffect, ITargetedEffect
    {
        public enum EffectTag
        {
            None,
            BoostDamageGiven,
            ReduceDamageGiven,
            ReduceDamageTaken,
            BoostDamageTaken,
            SetDamageGiven,
            SetDamageTaken,
            IgnoreEffectsOnTarget,
            RepeatAttack,
        }

        [JsonProperty]
        [DefaultValue(EffectTag.SetDamageTaken)]
        public EffectTag effectTag;

        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();

        [JsonProperty]
        public NumberVariableTotal modifyDamageBy = new NumberVariableTotal();

        [JsonProperty]
        public StringVariableTotal specificAttack = new StringVariableTotal();

        [JsonConstructor]
        public ModifyDamage()
        {
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // A null amount variable yields 0.
            return modifyDamageBy?.GetValue(statusEffectOwner, state) ?? 0;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            return specificAttack?.GetValue(statusEffectOwner, state) ?? "";
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();

            // As in GetStatusEffectLocId, only these three concrete variable kinds count as naming
            // a specific attack.
            if (specificAttack != null && (specificAttack is CombineStringVariable || specificAttack is SingleStringTotal || specificAttack is StringListTotal))
            {
                locParams.Add(new Tuple<string, string>("effectaction", "specific"));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("effectaction", ActionType.Attack.ToString().ToLower()));
            }
            // Target parameters are appended after the action parameter, and GetStatusEffectLocId
            // inspects them for the no-target suffix.
            locParams.AddRange(MatchUtils.GetCardConditionalListLocParams("effecttarget", targetConditions));
            return locParams;
        }

        public void GetTargetConditions(List<ConditionalVariable> listCopyConditions)
        {
            listCopyConditions.Clear();
            // The caller's list is replaced in place, and the condition references are shared.
            listCopyConditions.AddRange(targetConditions);
        }

        protected override string GetStatusEffectLocId(int appliedStatusIntValue = 0, string appliedStatusStringValue = "")
        {
            StringBuilder statusEffectLocKey = new StringBuilder($"{statusEffectType}_{effectTag}");

            // Setting damage taken to 0 gets its own key and returns early, so the specific and
            // no-target suffixes are never added for it.
            if (effectTag == EffectTag.SetDamageTaken && appliedStatusIntValue == 0)
            {
                statusEffectLocKey.Append("_0");
                return statusEffectLocKey.ToString().ToLower();
            }

            if (specificAttack != null && (specificAttack is CombineStringVariable || specificAttack is SingleStringTotal || specificAttack is StringListTotal))
            {
                statusEffectLocKey.Append("_specific");
            }


            // For example, with BoostDamageGiven, no specific attack and no loc param key
            // containing "effecttarget", the key ends in "_boostdamagegiven_notarget".
            if (effectTag == EffectTag.BoostDamageGiven || effectTag == EffectTag.ReduceDamageGiven)
            {
                if (!GetLocParams().Any((param) => param.Item1.Contains("effecttarget")))
                {
                    statusEffectLocKey.Append("_notarget");
                }
            }

            // Lowercasing here keeps every key lowercase, whatever the casing of the enum names.
            return statusEffectLocKey.ToString().ToLower();
        }

        internal bool IsTargetAffected(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // The target is affected only when all target conditions pass.
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, targetConditions);
        }
    }
}
