/*
 * Status effect that holds a triggered, an override and a passive action, plus a tag and a fixed
 * integer. Its constructor allows more than one copy per owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{ 
    public class MatchActionEffects : StatusEffect
    {
        public enum EffectTag
        {
            None,
            TriggeredResponse,
            OverrideAction,
            TemporaryAction
        }

        [JsonProperty]
        public TriggeredAction triggeredAction;

        [JsonProperty]
        public CardAction overrideAction;
        
        [JsonProperty]
        public PassiveAction passiveAction;

        [JsonProperty]
        public int effectValueNum;

        /// <summary>
        /// Unlike most tags here, it is initialized to match its DefaultValue, so a fresh instance
        /// is already TriggeredResponse.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.TriggeredResponse)]
        public EffectTag effectTag = EffectTag.TriggeredResponse;

        [JsonConstructor]
        public MatchActionEffects() {
            // Runs before JSON population, so serialized data can still turn it off.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        /// <summary>
        /// Returns the stored number unchanged and ignores origin, owner and state, unlike the
        /// overrides that resolve a variable.
        /// </summary>
        public override int GetIntValue( MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state )
        {
            return effectValueNum;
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
