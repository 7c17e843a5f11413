/*
 * Maps special-condition effect tags to localisation IDs and back, using one static table for both
 * directions. Values outside the table pass through as the tag's enum name or as the input string.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic.Utils
{
    public class LocIdProvider
    {
        private static readonly Dictionary<SpecialConditionEffect.EffectTag, string> SpecialConditionLocIds = new()
        {
            { SpecialConditionEffect.EffectTag.Poison, "option_poison" },
            { SpecialConditionEffect.EffectTag.Burn, "option_burn" },
            { SpecialConditionEffect.EffectTag.Paralyze, "option_paralyze" },
            { SpecialConditionEffect.EffectTag.Confuse, "option_confuse" },
            { SpecialConditionEffect.EffectTag.Sleep, "option_sleep" },
        };

        public static string GetSpecialConditionLocId(SpecialConditionEffect.EffectTag specialConditionEffect)
        {
            if (SpecialConditionLocIds.TryGetValue(specialConditionEffect, out var locId)) {
                return locId;    
            }
            // A tag with no entry falls back to its enum name, which ConvertLocIdToEffectTagString
            // then returns unchanged.
            return specialConditionEffect.ToString();
        }
        
        public static string ConvertLocIdToEffectTagString(string locId)
        {
            string effectTag = locId;
            // The reverse lookup scans the table's values. For example "option_burn" becomes
            // "Burn", while an unknown ID, or null, is returned as given.
            if (SpecialConditionLocIds.ContainsValue(locId))
            {
                effectTag = SpecialConditionLocIds.First(pair => pair.Value == locId).Key.ToString();
            }
            
            return effectTag;
        }
    }
}
