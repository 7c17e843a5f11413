/*
 * Defines a status effect that stops card actions from being used, configured entirely through
 * JSON-serialized fields. The fields choose the blocked action type, a card format and a specific
 * action name, plus an allow name that exempts one action. BlocksAction applies these rules: a
 * matching allow name returns false at once; otherwise both the format test and the action-type
 * test must pass. GetLocParams and GetStrValue expose the same settings for localized text,
 * picking a specific-action, attack-property or action-type key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class BlockCardActions : StatusEffect
    {
        [JsonProperty]
        public bool blockNonMatching;

        [JsonProperty]
        [DefaultValue(ActionType.Ability)]
        public ActionType blockedCardActions;

        [JsonProperty]
        [DefaultValue(ActionProperties.AnyAttack)]
        public ActionProperties blockedAttackProperties;

        [JsonProperty]
        [DefaultValue(CardFormat.NONE)]
        public CardFormat blockedCardFormats;

        [JsonProperty]
        public NumberVariableTotal coinFlipsAmount;

        [JsonProperty]
        public bool removeAction;

        [JsonProperty]
        public bool blockAnyMatchingActionUsedByParent;

        // The specific action you want to prevent.
        [JsonProperty]
        public StringVariableTotal blockedSpecificAction = new StringVariableTotal();

        // When other actions are blocked for whatever reason, this saves them from being blocked.
        [JsonProperty]
        public StringVariableTotal allowSpecificAction = new StringVariableTotal();

        [JsonProperty]
        [DefaultValue(EffectTag.BlockCardActions)]
        public EffectTag effectTag = EffectTag.BlockCardActions;

        public enum EffectTag
        {
            None,
            BlockCardActions,
            BlockCardActionsOnCoinFlipHeads,
            BlockCardActionsOnCoinFlipTails
        }

        [JsonConstructor]
        public BlockCardActions()
        {
            // Setting this in the JsonConstructor means it holds for instances that Newtonsoft
            // builds as well as for those created in code.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Resolves the blocked action name against the effect's owner and returns an empty
            // string when the variable is null.
            return blockedSpecificAction?.GetValue(statusEffectOwner, state) ?? "";
        }

        public override string PrintInheritor(bool verbose)
        {
            var strBuilder = new StringBuilder();

            strBuilder.Append($"EffectTag: {effectTag}\n");
            strBuilder.Append($"BlockedCardActions: {blockedCardActions}\n");
            // This line has no trailing newline, so callers that concatenate the output get no
            // blank line after the last entry.
            strBuilder.Append($"BlockedAttackProperties: {blockedAttackProperties}");

            return strBuilder.ToString();
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            // The specific key is used only when the variable is one of these three concrete
            // kinds. A plain StringVariableTotal, which is what the field initializer creates,
            // falls through to the attack-property or action-type branch.
            if(blockedSpecificAction != null && (blockedSpecificAction is CombineStringVariable || blockedSpecificAction is SingleStringTotal || blockedSpecificAction is StringListTotal))
            {
                locParams.Add(new Tuple<string, string>("effectaction", "specific"));
            }
            else if(blockedAttackProperties == ActionProperties.GxAttack)
            {
                // The enum name is lowercased, so GxAttack gives "gxattack".
                locParams.Add(new Tuple<string, string>("effectaction", blockedAttackProperties.ToString().ToLower()));
            }
            else
            {
                locParams.Add(new Tuple<string, string>("effectaction", blockedCardActions.ToString().ToLower()));
            }
            return locParams;
        }

        public bool BlocksAction(MatchAction action, MatchEntity ownerOfAction, StateInformation stateInformation)
        {
            // Only the plain BlockCardActions tag blocks here. The coin-flip tags return false, as
            // does any null argument.
            if (effectTag != EffectTag.BlockCardActions || action == null || ownerOfAction == null || stateInformation == null)
            {
                return false;
            }

            var allowedActionName = allowSpecificAction?.GetValue(ownerOfAction, stateInformation) ?? "";
            // An exact, case-sensitive name match exempts the action even when every other rule
            // would block it.
            if (!string.IsNullOrEmpty(allowedActionName) && allowedActionName.Equals(action.actionName))
            {
                return false;
            }

            // NONE accepts any owner. Otherwise the owner must be a CardEntity whose format, read
            // from the working board, equals blockedCardFormats exactly.
            bool matchedCardFormat = blockedCardFormats == CardFormat.NONE
                || (ownerOfAction is CardEntity card && blockedCardFormats == card.GetCardFormat(stateInformation.matchOperation.workingBoard));
            // For example, with blockedCardActions set to Ability, an action of type Attack is not
            // blocked, while ActionType.Any matches every type.
            bool blocks = blockedCardActions == ActionType.Any || blockedCardActions == action.actionType;

            return matchedCardFormat && blocks;
        }
    }
}
