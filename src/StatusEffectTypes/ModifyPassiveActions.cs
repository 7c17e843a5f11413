/*
 * Status effect that carries a single tag, InheritFromPriorEvolution, and reports it to the
 * status-effect machinery as its integer value. It adds no localisation parameters, and more than
 * one copy may sit on an entity.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using static MatchLogic.CardEntity;

namespace MatchLogic.StatusEffectTypes
{
    public class ModifyPassiveActions : StatusEffect
    {
        public enum EffectTag
        {
            InheritFromPriorEvolution = 1,
        }

        [JsonProperty]
        [System.ComponentModel.DefaultValue(EffectTag.InheritFromPriorEvolution)]
        public EffectTag effectTag;
        
        [JsonConstructor]
        public ModifyPassiveActions()
        {
            // Only the inherited flag is set here. effectTag keeps the value 0, which names no
            // EffectTag member, so an instance built in code reports 0 from GetEffectEnumValue
            // until the field is assigned.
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

        public override List<System.Tuple<string, string>> GetLocParams()
        {
            return new List<System.Tuple<string, string>>();
        }
    }
}
