/*
 * Status effect for a special condition picked by tag, with an integer value resolved for its
 * owner. The constructor presets application type Special, duration UntilCanceled and a single
 * copy per owner. JSON populated after construction can still replace those presets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class SpecialConditionEffect : StatusEffect
    {
        public enum EffectTag
        {
            None,
            Poison,
            Burn,
            Paralyze,
            Confuse,
            Sleep,
            BadlyPoisoned,
            PermanentSleep
        }

        /// <summary>
        /// With no initializer, new instances hold None, not Sleep, until the tag is set.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.Sleep)]
        public EffectTag effectTag;

        [JsonProperty]
        public NumberVariableTotal specialConditionValue = new NumberVariableTotal();

        [JsonConstructor]
        public SpecialConditionEffect() 
        {
            statusEffectApplicationType = StatusEffectApplicationType.Special;
            duration = PlayerDuration.UntilCanceled;
            // Turns off the base default of true, so only one copy per owner is allowed unless the
            // data says otherwise.
            allowMultipleOfEffect = false;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // A null specialConditionValue falls through to zero; otherwise the value is resolved
            // against the owner, not the origin.
            if ( specialConditionValue != null )
            {
                return specialConditionValue.GetValue(statusEffectOwner, state);
            }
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
