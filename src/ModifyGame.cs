/*
 * Defines a status effect that changes game rules: it can choose which player promotes their
 * active first, or allow more than one stadium per turn. It holds only the tag and an optional
 * first-choice player subset. It has no numeric value and no localization parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class ModifyGame : StatusEffect
    {
        [JsonProperty]
        [DefaultValue(EffectTag.ModifyFirstActivePromotionPlayer)]
        public EffectTag effectTag;

        [JsonProperty]
        public EntityCategoryPlayerSubset firstChoicePlayer;

        public enum EffectTag
        {
            None,
            ModifyFirstActivePromotionPlayer,
            BypassPlaceOneStadiumPerTurnRule,
        }

        [JsonConstructor]
        public ModifyGame()
        {
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // The integer value is always 0, so callers get nothing numeric from this effect.
            return 0;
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
