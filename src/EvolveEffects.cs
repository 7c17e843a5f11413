/*
 * Status effect that describes evolution through a tag. It can also carry a string resolved from
 * evolveFamilyOverride for the entity receiving the effect. GetStrValue is the only override that
 * reads game state; the others report the tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class EvolveEffects : StatusEffect
    {
        public enum EffectTag
        {
            None,
            FirstTurnEvolve,
            BlockEvolve,
            EvolveOverride,
            KeepPoisonOnEvolve,
            KeepSleepOnEvolve,
            KeepBurnOnEvolve,
            KeepConfuseOnEvolve,
            KeepParalyzeOnEvolve,
            /// <summary>
            /// The explicit numbers fix the stored integers: implicit members run from None 0 to
            /// KeepParalyzeOnEvolve 8, then EvolveCoolDown is 9, this one 10 and the last 11.
            /// Inserting a member above would shift saved tags that GetEffectTagFromKey reads back.
            /// </summary>
            KeepSpecialConditionsOnEvolve = 10,
            EvolveCoolDown = 9,
            DoNotEndTurnWhenEvolvingIntoMegaEX = 11
        }

        /// <summary>
        /// The field has no initializer, so a new instance starts at None rather than
        /// EvolveCoolDown.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.EvolveCoolDown)]
        public EffectTag effectTag;

        [JsonProperty]
        public StringVariableTotal evolveFamilyOverride = new StringVariableTotal();

        [JsonConstructor]
        public EvolveEffects(){}

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity receiveTarget, StateInformation state)
        {
            if ( evolveFamilyOverride == null )
            {
                return "";
            }

            // The null-coalescing keeps callers from seeing null: both a null override and a null
            // resolved value give an empty string.
            return evolveFamilyOverride.GetValue(receiveTarget, state) ?? "";
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }
    }
}
