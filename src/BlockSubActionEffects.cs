/*
 * Defines a status effect that blocks sub-actions of a chosen type within actions of a chosen
 * action type. It can be narrowed by action properties and incoming conditions, and it can
 * separately cover dragging from or to the entity. GetLocParams builds up to three kinds of
 * parameters in order: the blocked action or property, the sub-action type, then one entry per
 * incoming condition. DoesIncomingMeetConditions evaluates those conditions against the entity
 * with the effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class BlockSubActionEffects : StatusEffect
    {
        [JsonProperty]
        [DefaultValue(SubAction.SubActionType.Damage)]
        public SubAction.SubActionType blockedSubActionType;

        [JsonProperty]
        [DefaultValue(ActionType.Ability)]
        public ActionType blockedActionType;

        [JsonProperty]
        [DefaultValue(EffectTag.BlockSubActions)]
        public EffectTag effectTag = EffectTag.BlockSubActions;

        /// <summary>
        /// An empty list adds no property restriction to the printed or localized output.
        /// </summary>
        [JsonProperty]
        public List<ActionProperties> actionProperties = new List<ActionProperties>();

        [JsonProperty]
        public List<ConditionalVariable> incomingConditions = new List<ConditionalVariable>();

        [JsonProperty]
        [DefaultValue(true)]
        public bool affectsDraggingFromEntity = true;

        [JsonProperty]
        [DefaultValue(true)]
        public bool affectsDraggingToEntity = true;

        public enum EffectTag
        {
            None,
            BlockSubActions,
            BlockSubActionsOnCoinFlipHeads,
        }

        [JsonConstructor]
        public BlockSubActionEffects()
        {
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity receiveTarget, StateInformation state)
        {
            // This effect exposes no string value.
            return string.Empty;
        }

        public override string PrintInheritor(bool verbose)
        {
            var strBuilder = new StringBuilder();

            strBuilder.AppendLine($"EffectTag: {effectTag}");
            strBuilder.AppendLine($"BlockedSubActionType: {blockedSubActionType}");
            strBuilder.AppendLine($"BlockedActionType: {blockedActionType}");

            // The properties heading is printed only when the list has entries, and each property
            // follows on its own tab-indented line.
            if (actionProperties.Count > 0)
            {
                strBuilder.AppendLine("ActionProperties:");
                foreach (var prop in actionProperties)
                {
                    strBuilder.AppendLine("\t" + $"{prop}");
                }
            }

            return strBuilder.ToString();
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();

            // This is the blocked actions or properties
            if (actionProperties.Count == 1 && actionProperties[0] == ActionProperties.GxAttack)
            {
                locParams.Add(new Tuple<string, string>("effectaction", $"{actionProperties[0].ToString().ToLower()}"));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("effectaction", $"{blockedActionType.ToString().ToLower()}"));
            }

            // This is the subaction type
            if(blockedActionType == ActionType.Trainer && blockedSubActionType == SubAction.SubActionType.AllSubActions)
            {
                locParams.Add(new Tuple<string, string>("effectsubaction", SubAction.SubActionType.OnlyEffects.ToString().ToLower()));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("effectsubaction", blockedSubActionType.ToString().ToLower()));
            }
            

            // This is the conditions that the actions doing the blocking need to have
            locParams.AddRange(MatchUtils.GetCardConditionalListLocParams("effecttarget", incomingConditions));

            return locParams;
        }

        internal bool DoesIncomingMeetConditions(MatchEntity entityWithEffect, StateInformation stateInformation)
        {
            // Every incoming condition must pass for the entity carrying the effect.
            return MatchUtils.AllConditionalVariablesPassed(entityWithEffect, stateInformation, incomingConditions);
        }
    }
}
