/*
 * Defines a status effect that changes attack costs, with the tag deciding whether the cost is
 * increased, reduced, set or ignored. Two string variables are resolved against the effect's
 * owner: GetStrValue returns the cost value and GetAttackStrValue returns the specific attack it
 * applies to. Localization always describes the effect as applying to attacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class ModifyAttackCost : StatusEffect
    {
        [JsonProperty]
        [DefaultValue(EffectTag.IncreaseAttackCost)]
        public EffectTag effectTag = EffectTag.IncreaseAttackCost;

        [JsonProperty]
        public StringVariableTotal modifyAttackCost = new StringVariableTotal();

        [JsonProperty]
        public StringVariableTotal specificAttack = new StringVariableTotal();

        public enum EffectTag
        {
            None,
            IncreaseAttackCost,
            ReduceAttackCost,
            SetAttackCost,
            IgnoreAttackCost,
        }

        [JsonConstructor]
        public ModifyAttackCost()
        {
            // Set in the JsonConstructor so deserialized instances also allow multiples.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public string GetAttackStrValue(MatchEntity statusEffectOwner, StateInformation state)
        {
            // Returns an empty string when no specific attack variable is set.
            return specificAttack?.GetValue(statusEffectOwner, state) ?? string.Empty;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // The cost is carried as a string rather than a number, and it is empty when the
            // variable is null.
            return modifyAttackCost?.GetValue(statusEffectOwner, state) ?? string.Empty;
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            // The parameter is always "attack", whatever the tag or the specific attack.
            locParams.Add(new Tuple<string, string>("effectaction", ActionType.Attack.ToString().ToLower()));
            return locParams;
        }
    }
}
