/*
 * Builds a string describing a set of match actions. The actions come either from the trigger's
 * current operation action or from every entity in entityGrouping plus one pair found through
 * searchByAttackGUID, deduplicated by action GUID. When userSelectsAction is set and no selection
 * with the configured ID exists yet, it queues an ActionSelection for a player and returns an
 * empty string. Once that selection exists, the chosen action replaces the list. Remaining actions
 * pass IsValidAction checks (type, properties, conditions, energy), and each is written out
 * according to actionField, joined with ';'.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic {
    public class ActionDataStrings : StringVariable {
        /// <summary>
        /// Chooses what is written per action. NONE writes nothing, so the result stays empty.
        /// ActionGUID and ActionName write the value in brackets, e.g. "[g1];[g2]". AttackCost
        /// writes the trigger card's energy cost without brackets.
        /// </summary>
        public enum ActionField {
            NONE,
            ActionGUID,
            ActionName,
            AttackCost,
        }
            
        [JsonConstructor]
        public ActionDataStrings() { }
        
        /// <summary>
        /// When true, card entities contribute GetAllActions(stateInformation), and
        /// onlyActionsOnCard is not consulted.
        /// </summary>
        [JsonProperty]
        public bool includeActionsFromEffects;

        /// <summary>
        /// When true, GetValue uses only the trigger event's current operation action. It skips the
        /// grouping, the GUID search, player selection and all IsValidAction filtering.
        /// </summary>
        [JsonProperty, DefaultValue(true)]
        public bool currentOperationAction = true;

        /// <summary>
        /// Turns the collected list into a player choice identified by
        /// variableSelectionSettings.selectionID.
        /// </summary>
        [JsonProperty]
        public bool userSelectsAction;

        [JsonProperty]
        public ActionSelection.EnergyFillDisplayMode energyFillDisplayMode;

        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        /// <summary>
        /// Actions are collected and validated only when their actionType equals this value.
        /// </summary>
        [JsonProperty, DefaultValue(ActionType.Ability)]
        public ActionType actionType;

        [JsonProperty, DefaultValue(ActionField.AttackCost)]
        public ActionField actionField;

        /// <summary>
        /// Evaluated to a GUID whose owner pair is appended after the grouped actions; when GUIDs
        /// are duplicated, this pair is the one kept.
        /// </summary>
        [JsonProperty]
        public StringVariableTotal searchByAttackGUID = new StringVariableTotal();

        /// <summary>
        /// When set, IsValidAction requires the self card to cover at least one possible cost of
        /// the action; the flag is also forwarded to the ActionSelection.
        /// </summary>
        [JsonProperty]
        public bool selfMeetsEnergyReqs;

        [JsonProperty]
        public bool selfMeetsConditions;

        /// <summary>
        /// True filters the list before the player chooses, so only valid actions are offered.
        /// False offers the full list and passes the valid ones separately as possibleActions.
        /// </summary>
        [JsonProperty]
        public bool filterBeforePlayerSelection;

        /// <summary>
        /// Inverts the actionProperties test: true rejects matching attacks, false rejects
        /// non-matching ones.
        /// </summary>
        [JsonProperty]
        public bool excludeActionProperties;

        /// <summary>
        /// Negated and passed to GetAllEnergyCostsForAction, so true leaves the self card's own
        /// cost modifications out.
        /// </summary>
        [JsonProperty]
        public bool ignoreEnergyCostModificationsOnSelf;

        /// <summary>
        /// Used only when includeActionsFromEffects is false; card entities then give triggered
        /// plus use actions instead of GetAllActions().
        /// </summary>
        [JsonProperty, DefaultValue(true)]
        public bool onlyActionsOnCard = true;

        /// <summary>
        /// Its selectionID links the selection queued by one call to the lookup made on a later
        /// call.
        /// </summary>
        [JsonProperty]
        public VariableSelectionSettings variableSelectionSettings = new VariableSelectionSettings();

        /// <summary>
        /// Consulted only for Attack actions, and only when the list is non-empty.
        /// </summary>
        [JsonProperty]
        public List<ActionProperties> actionProperties = new List<ActionProperties>();

        /// <summary>
        /// An empty result covers several cases: no trigger, no entities, no actions left, blocked
        /// input, or a selection just queued for the player.
        /// </summary>
        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation) {
            List<Tuple<string, MatchAction>> matchActions = new List<Tuple<string, MatchAction>>();
            if (currentOperationAction) {
                if (stateInformation.triggerEvent == null) {
                    return "";
                }

                MatchAction currentOperationAction = MatchUtils.GetCurrentOperationAction(stateInformation);

                if (currentOperationAction == null) {
                    return "";
                }
                
                // Pairs the action with the trigger entity's ID. No filtering follows in this
                // branch, so the action is written out without IsValidAction's checks.
                matchActions.Add(new Tuple<string, MatchAction>(stateInformation.triggerEvent.triggerEntity.entityID, currentOperationAction));
            }
            else {
                List<MatchEntity> entities = entityGrouping.GetEntities(selfEntity, stateInformation);
                // An empty grouping ends evaluation here, so searchByAttackGUID is not consulted
                // at all.
                if (entities.Count == 0) {
                    return "";
                }

                PopulateMatchActionsFromEntityGrouping(entities,selfEntity,stateInformation, matchActions);
                // Appended last. When the lookup finds nothing, the added entry is null and the
                // next line takes it out.
                matchActions.Add(stateInformation.matchOperation.workingBoard.GetParentActionPairByGUID(searchByAttackGUID.GetValue(selfEntity, stateInformation)));
                matchActions.Remove(null);
                
                HashSet<string> addedActionGuids = new HashSet<string>();
                // Walks from the end so RemoveAt does not shift unvisited items. Because the last
                // occurrence of a GUID is seen first, it is the one kept. For example, grouped A
                // and B followed by a searched B leaves A and the searched B.
                for (int i = matchActions.Count - 1; i >= 0; i--) {
                    MatchAction action = matchActions[i].Item2;
                    if (action == null) {
                        matchActions.RemoveAt(i);
                        continue;
                    }

                    // Ensure we don't have duplicates caused by the matchActions included from search by GUID being a subset of our available actions.
                    if (!addedActionGuids.Add(action.actionGuid))
                    {
                        matchActions.RemoveAt(i);
                    }
                }

                if (userSelectsAction) {
                    // A non-null result means a selection with this ID already exists, as queued
                    // by an earlier call.
                    PlayerSelection userSelection = stateInformation.matchOperation.GetPlayerSelectionByID(variableSelectionSettings.selectionID, -1);

                    if (userSelection != null) {
                        // The selected action replaces the whole list and is still filtered at the
                        // bottom unless filterBeforePlayerSelection is true. A selection of
                        // another kind leaves the list as it is.
                        if (userSelection.variableSelection is ActionSelection actionSelection) {
                            matchActions.Clear();
                            matchActions.Add(actionSelection.GetSelectedAction(stateInformation));
                        }
                    }
                    else {
                        HashSet<MatchAction> possibleActions = null;
                        
                        // possibleActions stays null when the list itself is filtered first.
                        if (!filterBeforePlayerSelection) {
                            possibleActions = new HashSet<MatchAction>();
                            foreach (Tuple<string,MatchAction> action in matchActions)
                            {
                                if (IsValidAction(action,selfEntity,stateInformation))
                                {
                                    possibleActions.Add(action.Item2);
                                }
                            }
                        }
                        else {
                            RemoveInvalidActions(matchActions, selfEntity, stateInformation);
                        }
                        
                        // Nothing is left to choose from, so no selection is queued.
                        if (matchActions.Count == 0) {
                            return "";
                        }
                        
                        // The current action's GUID is handed to the selection, or null when there
                        // is no trigger event.
                        MatchAction currentOperationAction = stateInformation.triggerEvent == null ? null : MatchUtils.GetCurrentOperationAction(stateInformation);
                        ActionSelection selection = new ActionSelection(energyFillDisplayMode, selfMeetsEnergyReqs, currentOperationAction?.actionGuid, possibleActions, matchActions, variableSelectionSettings, selfEntity, stateInformation);

                        // When this player's input is blocked, nothing is queued.
                        if (stateInformation.PlayerInputIsBlocked(selection.forPlayer1)) {
                            return "";
                        }
                        // The empty return stands for a value not yet known; a later call finds
                        // this selection by ID and takes the branch above.
                        stateInformation.matchOperation.AddSelection(selection);
                        return "";
                    }
                }

                // Skipped only when the player chose from a list that was already filtered before
                // selection.
                if (!userSelectsAction || !filterBeforePlayerSelection) {
                    RemoveInvalidActions(matchActions, selfEntity, stateInformation);
                }
            }

            string strVal = "";
            foreach (Tuple<string, MatchAction> actionData in matchActions) {
                // A separator is added only after some text exists, so actions that write nothing
                // add no ';'.
                if (!string.IsNullOrEmpty(strVal)) {
                    strVal += ";";
                }

                switch (actionField) {
                    case ActionField.NONE:
                        break;
                    case ActionField.ActionGUID:
                        strVal += "[" + actionData.Item2.actionGuid + "]";
                        break;
                    case ActionField.ActionName:
                        strVal += "[" + actionData.Item2.actionName + "]";
                        break;
                    case ActionField.AttackCost:
                        // The cost comes from the trigger entity's card, not from the entity the
                        // action was collected from. Without a card trigger or a CardAction,
                        // nothing is written.
                        if (stateInformation.triggerEvent?.triggerEntity is CardEntity card) {
                            if (actionData.Item2 is CardAction cardAction) {
                                strVal += card.GetEnergyCost(stateInformation, cardAction, null);
                            }
                        }

                        break;
                    default:
                        // Any ActionField value outside the listed members throws.
                        throw new ArgumentOutOfRangeException(nameof(actionField), $"Unhandled ActionField: {actionField.ToString()}");
                }
            }

            return strVal;
        }

        /// <summary>
        /// Iterating backwards keeps the indices of unvisited items valid while removing.
        /// </summary>
        private void RemoveInvalidActions(List<Tuple<string, MatchAction>> matchActions, MatchEntity parentEntity, StateInformation stateInformation) {
            for (int i = matchActions.Count - 1; i >= 0; i--) { 
                if (!IsValidAction(matchActions[i], parentEntity, stateInformation)) {
                    matchActions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Checks run in this order, and the first failure returns false: type, attack properties,
        /// usability, then energy.
        /// </summary>
        private bool IsValidAction(Tuple<string, MatchAction> actionData, MatchEntity parentEntity, StateInformation stateInformation)
        {
            MatchAction matchAction = actionData.Item2;
            if (actionType != matchAction.actionType) {
                return false;
            }
            
            // For an Attack with a non-empty actionProperties and excludeActionProperties false,
            // the action is rejected unless ActionTypeMatches is true. With
            // excludeActionProperties true, it is rejected when ActionTypeMatches is true. Other
            // action types, or an empty list, skip this test.
            bool excludeThis       = excludeActionProperties && MatchUtils.ActionTypeMatches(matchAction, actionType, actionProperties);
            bool doNotIncludeThis  = !excludeActionProperties && !MatchUtils.ActionTypeMatches(matchAction, actionType, actionProperties);
            if (actionProperties.Count != 0 && actionType == ActionType.Attack && (excludeThis || doNotIncludeThis)) {
                return false;
            }
            
            // The operation's selected action is passed along to CanUseAction.
            if (selfMeetsConditions && !MatchUtils.CanUseAction(matchAction, parentEntity, stateInformation, stateInformation.matchOperation.operationSelectedAction)) {
                return false;
            }
                        
            // Applies only when the self entity is a card and the action is a CardAction;
            // otherwise the energy test is skipped and the action passes.
            if (selfMeetsEnergyReqs && parentEntity is CardEntity parentCard && matchAction is CardAction action) { 
                // Gather the possible passive energy cost modifications most recently provided by the parentCard for this attack
                // since they are not included in parent card cache while they are being computed.
                List<AppliedStatusEffect> passiveModificationStatusEffectsForAction = new List<AppliedStatusEffect>();
                    
                // Item1 is the ID of the entity the action was collected from. Its passive
                // ModifyAttackCost effects named like this action, whose conditions pass for the
                // self card, are wrapped as AppliedStatusEffects on the self card.
                if(stateInformation.matchOperation.workingBoard.GetEntityByID(actionData.Item1) is CardEntity cardEntityForAction)
                {
                    foreach (PassiveAction passiveAction in cardEntityForAction.GetPassiveActions(true))
                    {
                        if (passiveAction.EffectName.Equals(matchAction.actionName) &&
                            passiveAction.passiveEffect.statusEffectType ==  StatusEffectKey.ModifyAttackCost &&
                            MatchUtils.AllConditionalVariablesPassed(parentCard, stateInformation, passiveAction.passiveEffect.affectConditions))
                        {
                            passiveModificationStatusEffectsForAction.Add(new AppliedStatusEffect(parentCard, parentCard, passiveAction.passiveEffect,
                                PlayerDuration.UntilCanceled, stateInformation, passiveAction.actionGuid,
                                passiveAction.EffectName, passiveAction.actionSourceID, passiveAction.actionType, -1));
                        }
                    }
                }

                List<string> energyCostsForAction = new List<string>();
                // Yields every possible cost string for the action with the gathered modifiers
                // applied; the out value is discarded.
                energyCostsForAction.AddRange(parentCard.GetAllEnergyCostsForAction(stateInformation, action, out _, passiveModificationStatusEffectsForAction, !ignoreEnergyCostModificationsOnSelf));
                
                bool canCover = false;
                // One affordable cost is enough. For example, with two cost strings where the
                // total energy contains only the second, canCover ends true.
                foreach (string cost in energyCostsForAction)
                {
                    canCover |= MatchUtils.EnergyValueContained(parentCard.GetTotalEnergy(stateInformation), cost, null);
                }

                if (!canCover) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds an entity-ID and action pair for each action of the configured actionType on each
        /// grouped entity; no other validity check happens here.
        /// </summary>
        private void PopulateMatchActionsFromEntityGrouping(List<MatchEntity> entities, MatchEntity selfEntity, StateInformation stateInformation, List<Tuple<string, MatchAction>> matchActions) {
            foreach (MatchEntity matchEntity in entities) {
                //Adding card fragments not attached or attached with the main card causes the same action to be double counted.
                if (matchEntity is CardEntity fragmentCard && fragmentCard.cardSource.isCardFragment && !fragmentCard.mainFragmentCard && !fragmentCard.attachedFragmentCard)
                {
                    continue;
                }

                List<MatchAction> actions = new List<MatchAction>();

                // Precedence is includeActionsFromEffects first, then onlyActionsOnCard, then
                // GetAllActions(). The middle branch runs only when includeActionsFromEffects is
                // false, so GetTriggeredActions there always receives false.
                if (includeActionsFromEffects && matchEntity is CardEntity cardEntity1) {
                    actions.AddRange(cardEntity1.GetAllActions(stateInformation));
                }
                else if (onlyActionsOnCard && matchEntity is CardEntity cardEntity) {
                    actions.AddRange(cardEntity.GetTriggeredActions(includeActionsFromEffects, stateInformation));
                    actions.AddRange(cardEntity.GetUseActions(true));
                }
                else {
                    // Non-card entities, and cards with both flags off, land here.
                    actions = matchEntity.GetAllActions();
                }
                
                //A card in the break stage also gets the use actions of its prior evolution.
                if (matchEntity is CardEntity breakCardEntity && breakCardEntity.GetCardStage(stateInformation) == CardStage.Break)
                {
                    // Appends to the same actions list, so these also pass through the type filter
                    // below.
                    breakCardEntity.GetAdditionalUseActionsFromPriorEvolutionOfBreakCard(stateInformation, breakCardEntity.GetAllAppliedStatusEffects(), actions);
                }
                
                foreach (MatchAction action in actions) {
                    if (actionType == action.actionType) {
                        matchActions.Add(new Tuple<string, MatchAction>(matchEntity.entityID, action));
                    }
                }
            }
        }
    }
}
