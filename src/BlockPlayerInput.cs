/*
 * Defines a status effect that blocks player selections. The effect carries only a tag and a list
 * of incoming conditions. DoesIncomingMeetConditions passes only when every condition holds for
 * the entity with the effect. It has no string value and no localization parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class BlockPlayerInput : StatusEffect
    {
        [JsonProperty]
        [DefaultValue(EffectTag.BlockPlayerSelections)]
        public EffectTag effectTag = EffectTag.BlockPlayerSelections;

        [JsonProperty]
        public List<ConditionalVariable> incomingConditions = new List<ConditionalVariable>();

        public enum EffectTag
        {
            None,
            BlockPlayerSelections
        }

        [JsonConstructor]
        public BlockPlayerInput()
        {
            // Set in the JsonConstructor so it also applies to deserialized instances.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity receiveTarget, StateInformation state)
        {
            // This effect has no string value of its own.
            return "";
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}\n";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            return locParams;
        }

        internal bool DoesIncomingMeetConditions(MatchEntity entityWithEffect, StateInformation stateInformation)
        {
            // Every condition must pass, and they are evaluated against the entity that carries
            // the effect.
            return MatchUtils.AllConditionalVariablesPassed(entityWithEffect, stateInformation, incomingConditions);
        }
    }
}
