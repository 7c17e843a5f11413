/*
 * Status effect that only carries a card-play tag; it has no value of its own, so
 * GetEffectEnumValue returns only the tag's integer and PrintInheritor prints only its name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class CardPlayEffects : StatusEffect
    {
        public enum EffectTag
        {
            None,
            PlayableAsBasic       
        }

        /// <summary>
        /// DefaultValue does not initialize the field, so a fresh instance holds None until JSON
        /// supplies a tag.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.PlayableAsBasic)]
        public EffectTag effectTag;

        [JsonConstructor]
        public CardPlayEffects(){}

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
            return new List<Tuple<string, string>>();
        }
    }
}
