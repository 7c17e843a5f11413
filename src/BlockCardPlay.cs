/*
 * Defines a status effect that blocks playing cards. It holds a user-defined card name,
 * attach-target settings and a list of incoming conditions, all read from JSON. GetStrValue
 * resolves the card name. DoesIncomingMeetConditions reports whether every incoming condition
 * passes for the entity that holds the effect. GetLocParams adds one localized-text parameter per
 * condition under the "effecttarget" key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class BlockCardPlay : StatusEffect
    {
        [JsonProperty]
        [DefaultValue(EffectTag.BlockCardPlay)]
        public EffectTag effectTag = EffectTag.BlockCardPlay;

        [JsonProperty]
        public StringVariableTotal blockedUserDefinedCard = new StringVariableTotal();

        [JsonProperty]
        [DefaultValue(true)]
        public bool blockAllAttachTargets = true;

        [JsonProperty]
        public EntityGrouping blockPartialAttachTargets = new EntityGrouping();

        [JsonProperty]
        public List<ConditionalVariable> incomingConditions = new List<ConditionalVariable>();

        public enum EffectTag
        {
            None,
            BlockCardPlay
        }

        [JsonConstructor]
        public BlockCardPlay()
        {
            // Set in the JsonConstructor so deserialized instances get it too.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // The card name is resolved against the effect's owner, and a null variable yields an
            // empty string.
            return blockedUserDefinedCard?.GetValue(statusEffectOwner, state) ?? "";
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}\n";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            string locID = "";

            locParams.Add(new Tuple<string, string>("effectstatuseffects", locID));
            locParams.AddRange(MatchUtils.GetCardConditionalListLocParams("effecttarget", incomingConditions));
            return locParams;
        }

        internal bool DoesIncomingMeetConditions(MatchEntity entityWithEffect, StateInformation stateInformation)
        {
            // All conditions must pass. They are evaluated against the entity carrying the effect,
            // not against the incoming card.
            return MatchUtils.AllConditionalVariablesPassed(entityWithEffect, stateInformation, incomingConditions);
        }
    }
}
