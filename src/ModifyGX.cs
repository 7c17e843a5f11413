/*
 * Defines a status effect that carries only a tag, ReuseGX. It exposes the tag for matching and
 * debug output and adds no localization parameters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ModifyGX : StatusEffect
    {
        [JsonProperty]
        public EffectTag effectTag;

        public enum EffectTag
        {
            None,
            ReuseGX
        }

        [JsonConstructor]
        public ModifyGX()
        {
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
            // A new empty list is returned on each call.
            return new List<Tuple<string, string>>();
        }
    }
}
