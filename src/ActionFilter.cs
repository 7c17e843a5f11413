/*
 * Decides whether a card entity passes a rule about its actions, judged against a self entity and
 * the current state. ContainedInFilter first asks ActionFilterEvaluatorFactory for an evaluator.
 * When it gets one other than NullActionFilterEvaluator, that evaluator's answer is final.
 * Otherwise it loops over the card's actions for the remaining filter types, and meetsAny chooses
 * between any-action and every-action semantics. Non-card comparison entities never pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace MatchLogic
{
    [UsedImplicitly]
    public class ActionFilter : EntityFilter
    {
        /// <summary>
        /// When true, one qualifying action is enough to pass; when false, every action must
        /// qualify. If the loop ends with no early return, this flag decides the result: false when
        /// set, true when not.
        /// </summary>
        [JsonProperty] [UsedImplicitly] public bool meetsAny = false;

        /// <summary>
        /// The attribute gives CardHasAction as the serialization default. Without a populated
        /// value, the field itself starts at NONE, the first enum member.
        /// </summary>
        [JsonProperty]
        [DefaultValue(ActionFilterType.CardHasAction)]
        public ActionFilterType filterType;

        /// <summary>
        /// Read only by the ParentCanUseActionOfType evaluator built in
        /// ActionFilterEvaluatorFactory.
        /// </summary>
        [JsonProperty] public ActionType actionTypeToFilterBy;

        /// <summary>
        /// Yields the action name to compare against; a null total makes the name an empty string.
        /// </summary>
        [JsonProperty] [UsedImplicitly] public StringVariableTotal stringVariableTotal = new StringVariableTotal();

        /// <summary>
        /// ParentCanUseActionOfType, CardHasAction and CardHasDamageCounterMovementAbility are
        /// answered by dedicated evaluators. The rest are handled by the loop in ContainedInFilter.
        /// </summary>
        public enum ActionFilterType
        {
            NONE,
            ParentMeetsActionConditions,
            ParentMeetsActionEnergyRequirements,
            CardHasAction,
            ParentCanUseActionOfType,
            CardActionIsBlocked,
            CardHasDamageCounterMovementAbility,
        }

        [JsonConstructor]
        public ActionFilter()
        {
        }

        public override bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            if (!(comparisonEntity is CardEntity comparisonCardEntity))
                return false;

            var selfCardEntity = selfEntity as CardEntity;
            var actionFilterEvaluatorFactory =
                new ActionFilterEvaluatorFactory(comparisonCardEntity, selfEntity, stateInformation);
            var actionFilterEvaluator = actionFilterEvaluatorFactory.GetActionFilterEvaluator(this);
            // A card that is private during an action outcome also gets a non-null evaluator here,
            // so its fixed result overrides every filter type.
            if (!(actionFilterEvaluator is NullActionFilterEvaluator))
                return actionFilterEvaluator.ContainedInFilter();

            // Only the conditions and energy cases set this; CardActionIsBlocked leaves it false.
            var resultFromPreviousMeetsConditionsRequiredEvaluator = false;

            var actionsToCheck = new List<MatchAction>();
            actionsToCheck.AddRange(comparisonCardEntity.GetAllActions());

            // Evaluated once against the self entity, not once per action.
            var comparisonActionName = stringVariableTotal?.GetValue(selfEntity, stateInformation) ?? "";

            foreach (var matchAction in actionsToCheck)
            {
                switch (filterType)
                {
                    case ActionFilterType.CardActionIsBlocked:
                        // Only actions whose name equals the configured name are checked for
                        // blocking, and the first blocked one makes the card pass.
                        if (StringConditional.StringCompare(StringConditional.ConditionalType.Equal,
                            matchAction.actionName, comparisonActionName))
                        {
                            // The current action and sub-action process IDs are passed as null
                            // when the operation has no current action.
                            var actionBlockChecker = new ActionBlockChecker(stateInformation.matchOperation,
                                stateInformation,
                                selfEntity, matchAction, stateInformation.matchOperation.GetCurrentAction()
                                    ?.actionProcessID,
                                selfEntity.entityID,
                                stateInformation.matchOperation.GetCurrentAction()?.GetCurrentSubActionProcessID());

                            if (actionBlockChecker
                                .IsActionBlocked(comparisonEntity).ActionIsBlocked)
                            {
                                return true;
                            }
                        }
                        break;
                    case ActionFilterType.ParentMeetsActionConditions:
                        resultFromPreviousMeetsConditionsRequiredEvaluator =
                            MatchUtils.CanUseAction(matchAction, selfEntity, stateInformation);
                        // Example: with meetsAny true, an unusable action A followed by a usable B
                        // returns true at B. With meetsAny false, A alone returns false.
                        if (resultFromPreviousMeetsConditionsRequiredEvaluator && meetsAny)
                            return true;
                        if (!resultFromPreviousMeetsConditionsRequiredEvaluator && !meetsAny)
                            return false;
                        break;
                    case ActionFilterType.ParentMeetsActionEnergyRequirements:
                        // This check runs only inside the loop, so a card with no actions never
                        // reaches it.
                        if (selfCardEntity == null)
                            return false;
                        // Compares the self card's total energy with this action's cost; the cast
                        // to CardAction yields null for any other kind of action.
                        resultFromPreviousMeetsConditionsRequiredEvaluator =
                            MatchUtils.EnergyValueContained(
                                selfCardEntity.GetTotalEnergy(stateInformation),
                                selfCardEntity.GetEnergyCost(stateInformation, matchAction as CardAction));
                        if (resultFromPreviousMeetsConditionsRequiredEvaluator && meetsAny)
                            return true;
                        if (!resultFromPreviousMeetsConditionsRequiredEvaluator && !meetsAny)
                            return false;
                        break;
                    case ActionFilterType.NONE:
                        break;
                    default:
                        // Factory-handled types never reach this line, because the factory always
                        // returns a dedicated evaluator for them.
                        throw new ArgumentOutOfRangeException(nameof(filterType),
                            "Unhandled ActionFilterType: " + filterType);
                }
            }

            // For CardActionIsBlocked the flag is never set, so a card with no blocked matching
            // action ends here as false.
            if (filterType == ActionFilterType.CardHasAction ||
                filterType == ActionFilterType.CardActionIsBlocked)
            {
                if (!resultFromPreviousMeetsConditionsRequiredEvaluator)
                    return false;
            }

            // Reaching this point means no early return happened. Under any-semantics nothing
            // qualified; under all-semantics nothing failed, which includes a card with no actions
            // and the NONE type.
            if (meetsAny)
            {
                return false;
            }

            return true;
        }
    }
}
