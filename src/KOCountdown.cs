/*
 * Status effect whose integer value is a countdown amount resolved against the effect's owner. Its
 * constructor allows several instances on one owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class KOCountdown : StatusEffect
    {
        public enum EffectTag
        {
            None,
            KOCountdown          
        }

        [JsonProperty]
        [DefaultValue(EffectTag.KOCountdown)]
        public EffectTag effectTag = EffectTag.KOCountdown;

        [JsonProperty]
        public NumberVariableTotal countdownAmt = new NumberVariableTotal();

        [JsonConstructor]
        public KOCountdown() {
            // Set in the constructor, so a value populated from JSON afterwards still wins.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // A null countdownAmt, which JSON can produce, counts as zero instead of throwing.
            if ( countdownAmt == null )
            {
                return 0;
            }

            // Resolved against the owner; the origin argument is ignored.
            return countdownAmt.GetValue(statusEffectOwner, state );
        }

        public override string PrintInheritor( bool verbose )
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }
    }
}
