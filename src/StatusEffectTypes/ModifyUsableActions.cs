/*
 * Status effect that pairs a tag with a string total. The tag becomes the effect's integer value.
 * The total, evaluated against the effect's owner, becomes its string value. Several copies may be
 * applied at once, and it adds no localisation parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using static MatchLogic.CardEntity;

namespace MatchLogic.StatusEffectTypes
{
    public class ModifyUsableActions : StatusEffect
    {
        public enum EffectTag
        {
            None,
            ModifyUsableActions,
            AttacksWorkWhileAsleep,
            AttacksWorkWhileParalyzed,
            AttacksWorkOnFirstTurn,
            ModifyTriggerActions, }

        [JsonProperty]
        [System.ComponentModel.DefaultValue(EffectTag.ModifyUsableActions)]
        public EffectTag effectTag;

        [JsonProperty]
        public StringVariableTotal usableActions = new StringVariableTotal();
        
        [JsonConstructor]
        public ModifyUsableActions()
        {
            // effectTag is not set here, so an instance made in code stays at None (0), not the
            // ModifyUsableActions value named by the attribute, until it is assigned.
            allowMultipleOfEffect = true;
        }
        
        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Only the owner and the state are passed on, and origin is not used. A null total and
            // a null result both give an empty string, and the base StringVariableTotal itself
            // returns empty.
            return usableActions?.GetValue(statusEffectOwner, state) ?? "";
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<System.Tuple<string, string>> GetLocParams()
        {
            return new List<System.Tuple<string, string>>();
        }
    }
}
