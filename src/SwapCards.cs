/*
 * Swaps the first entity of the from grouping with the first entity of the to grouping on the
 * working board. Both are handled as cards. The flow is: resolve from, drop blocked entities,
 * resolve to, then swap. Each waiting-for-input point returns false; in two of them the pending
 * selection is first switched to DragActive. When
 * swapAttachmentsDamageEffectsMetadataAndMovementHistory is set, card properties are swapped and
 * status effects and damage counters are re-sent. Otherwise ApplySpecialEffectAndModifications
 * moves eligible special conditions. An empty selection or a partial from selection can trigger a
 * shuffle of the from location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class SwapCards : SubAction
    {
        [JsonProperty] public EntityGrouping from = new EntityGrouping();
        [JsonProperty] public EntityGrouping to = new EntityGrouping();
        /// <summary>
        /// Selects between swapping full card state (with SwapProperties and graphic refresh
        /// modifications) and swapping positions only (with special-condition moves).
        /// </summary>
        [JsonProperty] public bool swapAttachmentsDamageEffectsMetadataAndMovementHistory;
        [JsonProperty] public bool includePreviousStages;
        [JsonProperty] public bool keepCardsHidden;
        /// <summary>
        /// Enables shuffling the from location, either after a partial from selection or when no
        /// entities remain to swap.
        /// </summary>
        [JsonProperty] public bool shuffleFromLocation;
        /// <summary>
        /// When set, blocked entities are also filtered out of the to list.
        /// </summary>
        [JsonProperty] public bool checkForBlockersOnToEntityGrouping;

        [JsonConstructor]
        public SwapCards() { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // The grouping result is kept because it is passed to the blocker filter for both
            // lists.
            EntityGroupingCalculationResult groupingResult = from.CalculateEntitiesInGrouping(selfEntity, stateInformation);
            List<MatchEntity> fromEntities = groupingResult.EntitiesInGrouping;
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                // Applies when the pending selection drags a bench card onto an active position.
                if (to.entityLocations.Any(location => location.entityPositions.Contains(EntityPosition.Active)))
                {
                    if (from.entityLocations.Any(location => location.entityPositions.Contains(EntityPosition.Bench)))
                    {
                        // Precedence hack
                        if (stateInformation.matchOperation.GetPreviousSelection().variableSelection is EntitySelection selection)
                        {
                            selection.OverrideSelectionMethod(VariableSelectionSettings.SelectionMethod.DragActive);
                            selection.MarkBlockedSubActionEntities(selfEntity, stateInformation);
                        }
                    }
                }
                // Returns without changes while the from selection is pending.
                return false;
            }


            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

            // Removes blocked entities from fromEntities in place and sends one UI trigger for
            // each removed entity. The status is checked again afterwards.
            RemoveBlockedSubActionEntitiesAndSendUITriggerModificationForFizzle(fromEntities, selfEntity, parentAction, stateInformation, actionProcessID, subactionProcessID, groupingResult);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            // If every candidate was blocked or none was selected, the swap is abandoned, but the
            // from location may still be shuffled.
            if (fromEntities.Count == 0)
            {
                DetermineNoEntitiesRequiresShuffle(parentAction, selfEntity, actionProcessID, subactionProcessID, stateInformation);
                return false;
            }

            // The position is captured before the swap moves the card, so a later shuffle targets
            // where the card was taken from.
            BoardPos boardPos = fromEntities[0].currentPos;

            List<MatchEntity> toEntities = to.GetEntities(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                // Under C# precedence, && binds tighter than ||. The test is therefore: from
                // targets Active; or from has the Self category and the first from card is at
                // Player1Active; or the first from card is at Player2Active.
                if (from.entityLocations.Any(location => location.entityPositions.Contains(EntityPosition.Active)) ||
                    (from.entityLocations.Any(location => location.category == EntityCategory.Self) && fromEntities[0].currentPos == BoardPos.Player1Active || fromEntities[0].currentPos == BoardPos.Player2Active))
                {
                    if (to.entityLocations.Any(location => location.entityPositions.Contains(EntityPosition.Bench)))
                    {
                        if (stateInformation.matchOperation.GetPreviousSelection().variableSelection is EntitySelection selection)
                        {
                            selection.OverrideSelectionMethod(VariableSelectionSettings.SelectionMethod.DragActive);
                        }
                    }
                }

                // Returns without changes while the to selection is pending.
                return false;
            }

            if (checkForBlockersOnToEntityGrouping)
            {
                // Only blocked to entities are removed here; the returned status is not rechecked.
                RemoveBlockedSubActionEntitiesAndSendUITriggerModificationForFizzle(toEntities, selfEntity, parentAction, stateInformation, actionProcessID, subactionProcessID, groupingResult);
            }

            // An empty to list takes the same no-swap path as an empty from list.
            if (toEntities.Count == 0)
            {
                DetermineNoEntitiesRequiresShuffle(parentAction, selfEntity, actionProcessID, subactionProcessID, stateInformation);
                return false;
            }

            SwapCardsModification swapModification = new SwapCardsModification(swapAttachmentsDamageEffectsMetadataAndMovementHistory, keepCardsHidden, parentAction, selfEntity, actionProcessID, subactionProcessID);
            // Only the first entity of each list takes part in the swap, and both are cast to
            // CardEntity.
            CardEntity firstCardEntity = fromEntities[0] as CardEntity;
            CardEntity secondCardEntity = toEntities[0] as CardEntity;

            // Attachments of both cards are gathered before the swap, so the list reflects the
            // pre-swap attachments.
            var relevantCards = new List<CardEntity>();
            relevantCards.AddRange(firstCardEntity.AllAttachedCards());
            relevantCards.AddRange(secondCardEntity.AllAttachedCards());

            if (swapAttachmentsDamageEffectsMetadataAndMovementHistory)
            {
                firstCardEntity.SwapProperties(secondCardEntity, stateInformation, includePreviousStages);
            }

            // The names are crossed. indexOfCardFrom is the second card's index and indexOfCardTo
            // is the first card's. For example, if the first card is at 2 and the second at 5,
            // then indexOfCardTo is 2 and indexOfCardFrom is 5.
            int indexOfCardFrom = MatchUtils.GetCardIndexAtPosition(secondCardEntity, stateInformation.matchOperation);
            int indexOfCardTo = MatchUtils.GetCardIndexAtPosition(firstCardEntity, stateInformation.matchOperation);

            // Filled by SwapEntity with the status effects that influenced the move; it is used
            // only for the move modification below.
            var statusEffects = new List<ActionResolutionInfluencingFactorBase>();
            // Returns every card the board changed. With more than two entries, cards other than
            // the pair were affected as well.
            List<CardEntity> modifiedEntities = stateInformation.matchOperation.workingBoard.SwapEntity(swapAttachmentsDamageEffectsMetadataAndMovementHistory, indexOfCardTo, firstCardEntity, indexOfCardFrom, secondCardEntity, stateInformation, statusEffects);

            // In a position-only swap where either card ends out of play, the other affected cards
            // are reported as moves. Each move uses the card's current and previous positions, and
            // the move modification is added before the swap modification.
            if(!swapAttachmentsDamageEffectsMetadataAndMovementHistory && modifiedEntities.Count > 2)
            {
                if(MatchUtils.IsOutOfPlay(firstCardEntity.currentGamePos) || MatchUtils.IsOutOfPlay(secondCardEntity.currentGamePos))
                {
                    MoveCardsModification moveModification = new MoveCardsModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID);
                    foreach(CardEntity card in modifiedEntities)
                    {
                        // The two swapped cards are skipped here because the swap modification
                        // reports them.
                        if(card != firstCardEntity && card != secondCardEntity)
                        {
                            moveModification.AddMoveCard(card, card.currentPos, card.previousPos, stateInformation);
                        }
                    }

                    moveModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(statusEffects);
                    stateInformation.matchOperation.AddModification(moveModification);
                }
            }


            // Each card is recorded as old index then new index. Continuing the example, the first
            // card goes 2 to 5 and the second goes 5 to 2.
            swapModification.AddSwappedCard(firstCardEntity, indexOfCardTo, indexOfCardFrom);
            swapModification.AddSwappedCard(secondCardEntity, indexOfCardFrom, indexOfCardTo);
            stateInformation.matchOperation.AddModification(swapModification);

            if (swapAttachmentsDamageEffectsMetadataAndMovementHistory)
            {
                foreach (CardEntity attachedCard in relevantCards)
                {
                    // Attachments are recorded with index 0 for both positions, after the swap
                    // modification has already been added to the operation.
                    swapModification.AddSwappedCard(attachedCard, 0, 0);
                }

                // Take care of updating all gfx information    
                MoveDCModification moveDCModification = new MoveDCModification(parentAction, selfEntity, actionProcessID, subactionProcessID, true);
                ApplyStatusEffectModification applyModification = new ApplyStatusEffectModification(parentAction, selfEntity, actionProcessID, subactionProcessID);
                ActivateStatusEffectModification activateModification = new ActivateStatusEffectModification(parentAction, selfEntity, actionProcessID, subactionProcessID);

                // Cards that ended out of play get no status-effect or damage-counter refresh.
                if (!MatchUtils.IsOutOfPlay(secondCardEntity.currentGamePos))
                {
                    foreach (AppliedStatusEffect appliedEffect in secondCardEntity.GetAllAppliedStatusEffects())
                    {
                        applyModification.AddStatusEffectEntity(secondCardEntity, appliedEffect, appliedEffect.remainingDuration, stateInformation);
                        activateModification.AddStatusEffectEntity(secondCardEntity, appliedEffect, stateInformation);
                    }
                    // The other card's counters are passed first and this card's own counters
                    // second.
                    moveDCModification.AddModifiedCard(secondCardEntity, stateInformation, firstCardEntity.damageCounters, secondCardEntity.damageCounters, false);
                }
                if (!MatchUtils.IsOutOfPlay(firstCardEntity.currentGamePos))
                {
                    foreach (AppliedStatusEffect appliedEffect in firstCardEntity.GetAllAppliedStatusEffects())
                    {
                        applyModification.AddStatusEffectEntity(firstCardEntity, appliedEffect, appliedEffect.remainingDuration, stateInformation);
                        activateModification.AddStatusEffectEntity(firstCardEntity, appliedEffect, stateInformation);
                    }
                    moveDCModification.AddModifiedCard(firstCardEntity, stateInformation, secondCardEntity.damageCounters, firstCardEntity.damageCounters, false);
                }


                // The apply modification is added even when it holds no entities. The activate
                // modification is added only if an entity was updated.
                stateInformation.matchOperation.AddModification(applyModification);
                if (activateModification.updatedEntities.Count > 0)
                {
                    stateInformation.matchOperation.AddModification(activateModification);
                }
                stateInformation.matchOperation.AddModification(moveDCModification);

            }
            else
            {
                // A false result means input is now awaited, so the sub-action stops before any
                // shuffle.
                if(!ApplySpecialEffectAndModifications(firstCardEntity, secondCardEntity, stateInformation, selfEntity, parentAction, actionProcessID, subactionProcessID))
                {
                    return false;
                }
            }


            // The shuffle uses the position captured before the swap.
            if (shuffleFromLocation && from.WasAPartialSelection(stateInformation))
            {
                HandleShuffleLocation(boardPos, parentAction, selfEntity, actionProcessID, subactionProcessID, stateInformation);
            }

            return true;
        }

        /// <summary>
        /// Used when no swap can take place. It shuffles the position of the first from location if
        /// shuffling is enabled and at least one location exists.
        /// </summary>
        private void DetermineNoEntitiesRequiresShuffle(MatchAction parentAction, MatchEntity selfEntity, string actionProcessID, string subactionProcessID, StateInformation stateInformation)
        {
            if (shuffleFromLocation && from.entityLocations.Count > 0)
            {
                BoardPos boardPos = from.entityLocations[0].GetBoardPos(selfEntity, stateInformation);
                HandleShuffleLocation(boardPos, parentAction, selfEntity, actionProcessID, subactionProcessID, stateInformation);

            }
        }

        /// <summary>
        /// Filters a selection in place through MatchUtils.RemoveBlockedSubActionEntities. It then
        /// emits a CreateUITriggerModification for each entity that was removed.
        /// </summary>
        private static void RemoveBlockedSubActionEntitiesAndSendUITriggerModificationForFizzle(List<MatchEntity> selectedEntities, MatchEntity selfEntity, MatchAction parentAction, StateInformation stateInformation, string actionProcessID, string subactionProcessID, EntityGroupingCalculationResult groupingResult)
        {
            // A copy is taken before filtering so that Except can find exactly the entities the
            // filter removed.
            List<MatchEntity> prevEntities = new List<MatchEntity>(selectedEntities);
            MatchUtils.RemoveBlockedSubActionEntities(selectedEntities, SubAction.SubActionType.SwapCards, selfEntity, parentAction, false, stateInformation);
            foreach (MatchEntity removedEntity in prevEntities.Except(selectedEntities))
            {
                var uiAffectEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID, true, true, ClientTrigger.ActionEffect, 2, removedEntity.entityID);
                stateInformation.matchOperation.AddModification(uiAffectEffect);
            }
            prevEntities.Clear();
        }

        /// <summary>
        /// Moves special conditions between the two swapped cards according to
        /// ModifySpecialConditions effects active on either card. It returns false only when
        /// cloning an effect leaves the operation waiting for input.
        /// </summary>
        public bool ApplySpecialEffectAndModifications(CardEntity cardFrom, CardEntity cardTo, StateInformation stateInformation, MatchEntity selfEntity, MatchAction parentAction, string actionProcessID, string subActionProcessID)
        {
            // From might not have special manage effects to move, so we need to check it's inverse too.
            List<AppliedStatusEffect> fromSpecialEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifySpecialConditions), cardFrom, stateInformation);
            List<AppliedStatusEffect> toSpecialEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifySpecialConditions), cardTo, stateInformation);
            // Effects from both cards are visited, so a modifier present on only one card still
            // takes effect.
            foreach (AppliedStatusEffect appliedEffect in fromSpecialEffects.Concat(toSpecialEffects))
            {
                if (appliedEffect.statusEffect is ModifySpecialConditions modifySpecialConditionsEffect)
                {
                    CardEntity fromEntity = null;
                    CardEntity toEntity = null;
                    // The effect's groupings are matched crosswise. If its fromEntities include
                    // cardTo and its toEntities include cardFrom, conditions flow from cardFrom to
                    // cardTo. The mirrored match reverses that direction, and no match skips the
                    // effect.
                    if (modifySpecialConditionsEffect.fromEntities.Includes(cardTo, selfEntity, stateInformation) && modifySpecialConditionsEffect.toEntities.Includes(cardFrom, selfEntity, stateInformation))
                    {
                        fromEntity = cardFrom;
                        toEntity = cardTo;
                    }
                    else if (modifySpecialConditionsEffect.fromEntities.Includes(cardFrom, selfEntity, stateInformation) && modifySpecialConditionsEffect.toEntities.Includes(cardTo, selfEntity, stateInformation))
                    {
                        fromEntity = cardTo;
                        toEntity = cardFrom;
                    }

                    if (fromEntity != null)
                    {
                        foreach (AppliedStatusEffect specialCondition in fromEntity.GetAllAppliedStatusEffects())
                        {
                            if (specialCondition.statusEffect is SpecialConditionEffect specialConditionEffect)
                            {
                                if (modifySpecialConditionsEffect.effectTag == ModifySpecialConditions.EffectTag.MoveSpecialConditions)
                                {
                                    // Only special conditions whose tag is listed in
                                    // validSpecialConditions are moved, and only for the
                                    // MoveSpecialConditions tag.
                                    if (modifySpecialConditionsEffect.validSpecialConditions.Contains(specialConditionEffect.effectTag))
                                    {
                                        // The clone keeps the original applier and remaining
                                        // duration and attributes the source to the parent action.
                                        AppliedStatusEffect clonedEffect = new AppliedStatusEffect(stateInformation.matchOperation.workingBoard.GetEntityByID(specialCondition.appliedByEntityID), toEntity, specialCondition.statusEffect, specialCondition.remainingDuration, stateInformation, "", parentAction.actionName, parentAction.actionSourceID, parentAction.actionType);

                                        if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                                        {
                                            return false;
                                        }

                                        List<AppliedStatusEffect> toModifySpecialConditionsEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifySpecialConditions), toEntity, stateInformation);
                                        // toSpecialEffects was counted for cardTo at the start.
                                        // More modifiers on the destination now means new ones
                                        // arrived, so the method runs again from the beginning
                                        // instead of adding this clone.
                                        if (toSpecialEffects.Count < toModifySpecialConditionsEffects.Count)
                                        {
                                            // Since someone else passed, we should recheck from the beginning.
                                            ApplySpecialEffectAndModifications(fromEntity, toEntity, stateInformation, selfEntity, parentAction, actionProcessID, subActionProcessID);
                                        }
                                        else
                                        {
                                            var blockStatusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType<BlockStatusEffects>(toEntity, stateInformation);
                                            // The clone is added only if no BlockStatusEffects on
                                            // the destination would block it.
                                            if (!stateInformation.matchOperation.workingBoard.CheckIfStatusEffectWouldBeBlocked(blockStatusEffects, clonedEffect, toEntity, stateInformation, true))
                                            {
                                                toEntity.AddStatusEffect(clonedEffect);
                                                // The destination's cached effect list is cleared
                                                // after the addition.
                                                toEntity.cachedAppliedEffectList.Clear();

                                                ApplyStatusEffectModification applyModification = new ApplyStatusEffectModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
                                                // The modifications report the source's applied
                                                // effect and its remaining duration against the
                                                // destination entity.
                                                applyModification.AddStatusEffectEntity(toEntity, specialCondition, specialCondition.remainingDuration, stateInformation);
                                                stateInformation.matchOperation.AddModification(applyModification);

                                                ActivateStatusEffectModification activateModification = new ActivateStatusEffectModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
                                                activateModification.AddStatusEffectEntity(toEntity, specialCondition, stateInformation);
                                                if (activateModification.updatedEntities.Count > 0)
                                                {
                                                    stateInformation.matchOperation.AddModification(activateModification);
                                                } 
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shuffles the given position and records a ShuffleCardsModification only if the shuffle
        /// helper reports success.
        /// </summary>
        private void HandleShuffleLocation(BoardPos location, MatchAction parentAction, MatchEntity selfEntity, string actionProcessID, string subactionProcessID, StateInformation stateInformation)
        {
            if (MatchUtils.ShuffleCardsAtBoardPos(location, stateInformation))
            {
                ActionModification actionModification = new ShuffleCardsModification(location, parentAction, selfEntity, actionProcessID, subactionProcessID);
                stateInformation.matchOperation.AddModification(actionModification);
            }
        }

        #region Client-only functions
        internal override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParamList = new List<Tuple<string, string>>();

            return locParamList;
        }
        #endregion

        public override SubActionType GetSubActionType()
        {
            return SubActionType.SwapCards;
        }
    }
}
