/*
 * Moves, swaps, transfers or sets damage counters on cards as one step of a match action, and
 * records each change as a MoveDCModification on the match operation. RunSubAction resolves the
 * source and target groupings, then stops if every source carries a movement block. It then picks
 * a mode. With no damageSelectionSettings it applies swap, transfer, set or a general move
 * straight to the cards. Otherwise it opens or replays a player DamageSelection and applies that
 * selection through HandleDragDamageCounterSelection. A card that blocks the sub-action has its
 * share zeroed and gets a UI effect queued.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    [Serializable]
    public class MoveDamageCounters : SubAction
    {
        /// <summary>
        /// Source grouping; a null value is treated as an empty source list.
        /// </summary>
        [JsonProperty]
        [CanBeNull]
        public EntityGrouping from = new EntityGrouping();

        /// <summary>
        /// Target grouping; a null value is treated as an empty target list.
        /// </summary>
        [JsonProperty]
        [CanBeNull]
        public EntityGrouping to = new EntityGrouping();

        /// <summary>
        /// The mode flags are checked in the order swap, transfer, set, and the first one set wins;
        /// with none set the general move runs. All of them are ignored when
        /// damageSelectionSettings is non-null.
        /// </summary>
        [JsonProperty]
        public bool isSwap;

        [JsonProperty]
        public bool isTransfer;

        [JsonProperty]
        public bool isSet;

        /// <summary>
        /// Quantity for transfer, set and move. A null total counts as 0, and -1 stands for all
        /// counters in transfer and in the source side of move.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal damageCountersValue = new NumberVariableTotal();

        /// <summary>
        /// When true, a quantity divisible by 10 is divided by 10, e.g. 30 becomes 3 while 25 stays
        /// 25. -1 is left as is because -1 % 10 is -1 in C#.
        /// </summary>
        [JsonProperty]
        public bool convertValueToCounters;

        /// <summary>
        /// When non-null, the counter change comes from a player selection with this id instead of
        /// from the mode flags.
        /// </summary>
        [JsonProperty]
        public DamageSelectionSettings damageSelectionSettings;

        [JsonConstructor]
        public MoveDamageCounters()
        {
        }

        /// <summary>
        /// Returns true when some counters changed. On the selection path it returns whatever
        /// HandleDragDamageCounterSelection reports.
        /// </summary>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

            // Resolving a grouping can request player input, so status is checked after each
            // resolution and before any card is written.
            var fromEntities = from == null ? new List<MatchEntity>() : from.GetEntities(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            var toEntities = to == null ? new List<MatchEntity>() : to.GetEntities(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            // If every source has an active movement block, the whole sub-action ends here after
            // queuing the block feedback.
            if (TryBlockDamageCounterMovement(parentAction, selfEntity, stateInformation, fromEntities))
            {
                return false;
            }

            if (damageSelectionSettings == null)
            {
                //swap HP between 2 targets
                if (isSwap)
                {
                    // Swap uses only the first entity of each list and ignores any others.
                    if (fromEntities.Count == 0 || toEntities.Count == 0)
                    {
                        return false;
                    }

                    if (fromEntities[0] is not CardEntity fromCard || toEntities[0] is not CardEntity toCard)
                    {
                        return false;
                    }

                    // Can't swap with a card no longer in play
                    if (fromCard.IsOutOfPlay() || toCard.IsOutOfPlay())
                    {
                        return false;
                    }

                    var move = new MoveDCModification(parentAction, selfEntity, actionProcessID, subactionProcessID, true);
                    // Both values are captured before either card is written, so each side
                    // receives the other's pre-swap value.
                    int fromOriginalCounters = fromCard.damageCounters;
                    bool fromBlocked = MatchUtils.IsSubActionBlocked(fromCard, new SubActionDataObject { SubActionType = GetSubActionType() }, parentAction, false, stateInformation);
                    if (fromBlocked)
                    {
                        // A blocked card keeps its own counters but offers 0 to the other side.
                        // For example, a blocked from card with 4 and a to card with 2 leaves from
                        // at 4 and sets to to 0.
                        fromOriginalCounters = 0;
                        var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID, true, true,
                            ClientTrigger.ActionEffect, 2, fromCard.entityID);
                        stateInformation.matchOperation.AddModification(blockedUIEffect);
                    }

                    int toOriginalCounters = toCard.damageCounters;
                    bool toBlocked = MatchUtils.IsSubActionBlocked(toCard, new SubActionDataObject { SubActionType = GetSubActionType() }, parentAction, false, stateInformation);
                    if (toBlocked)
                    {
                        toOriginalCounters = 0;
                        var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID, true, true,
                            ClientTrigger.ActionEffect, 2, toCard.entityID);
                        stateInformation.matchOperation.AddModification(blockedUIEffect);
                    }

                    if (!fromBlocked)
                    {
                        move.AddModifiedCard(fromCard, stateInformation, fromCard.damageCounters, toOriginalCounters, false);
                        fromCard.SetDamageCounters(toOriginalCounters);
                    }

                    if (!toBlocked)
                    {
                        move.AddModifiedCard(toCard, stateInformation, toCard.damageCounters, fromOriginalCounters, false);
                        toCard.SetDamageCounters(fromOriginalCounters);
                    }

                    stateInformation.matchOperation.AddModification(move);

                    // True when either captured value is nonzero. Swapping two cards that hold no
                    // counters, or two blocked cards, reports false.
                    return fromOriginalCounters != 0 || toOriginalCounters != 0;
                }

                //transfer all or some HP from many targets to 1 target
                if (isTransfer)
                {
                    if (fromEntities.Count == 0 || toEntities.Count == 0)
                    {
                        return false;
                    }

                    // The quantity is computed only after the empty-list check, and status is
                    // checked again because computing it can also request input.
                    var transferQuantity = damageCountersValue?.GetValue(selfEntity, stateInformation) ?? 0;
                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    {
                        return false;
                    }

                    if (convertValueToCounters && transferQuantity % 10 == 0)
                    {
                        transferQuantity /= 10;
                    }

                    // All sources feed the single first target. A non-card or out-of-play target
                    // ends the transfer before any source is touched.
                    var toCard = toEntities[0] as CardEntity;
                    if (toCard == null)
                    {
                        return false;
                    }
                    // Can't transfer to a card no longer in play
                    if (toCard.IsOutOfPlay())
                    {
                        return false;
                    }

                    var transfer = new MoveDCModification(parentAction, selfEntity, actionProcessID, subactionProcessID, true);
                    var toMove = 0;
                    foreach (CardEntity from in fromEntities)
                    {
                        if (!from.IsOutOfPlay())
                        {
                            //-1 represents all damage counters. Otherwise only transfer as much as it will go
                            var counters = transferQuantity;
                            // Each source gives at most what it holds. For example, quantity 3
                            // taken from cards holding 5 and 1 yields 3 + 1 = 4 for the target.
                            if (transferQuantity == -1 || transferQuantity > from.damageCounters)
                            {
                                counters = from.damageCounters;
                            }

                            // Sources are tested with the OnlyEffects type here, not with this
                            // sub-action's DamageCounters type.
                            bool isBlocked = MatchUtils.IsSubActionBlocked(from, new SubActionDataObject { SubActionType = SubActionType.OnlyEffects }, parentAction, false, stateInformation);
                            if (isBlocked)
                            {
                                counters = 0;

                                var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID,
                                    true, true, ClientTrigger.ActionEffect, 2, from.entityID);
                                stateInformation.matchOperation.AddModification(blockedUIEffect);
                            }

                            // Sources are debited before the target's block is checked, so a
                            // blocked target still leaves the sources reduced.
                            transfer.AddModifiedCard(from, stateInformation, from.damageCounters, from.damageCounters - counters, false);
                            from.ModifyDamageCounters(-(counters));
                            toMove += counters;
                        }
                    }

                    // If nothing was taken from the sources, the transfer modification is not
                    // added and the transfer reports false.
                    if (toMove == 0)
                    {
                        return false;
                    }

                    bool toBlocked = MatchUtils.IsSubActionBlocked(toCard, new SubActionDataObject { SubActionType = GetSubActionType() }, parentAction, false, stateInformation);
                    if (toBlocked)
                    {
                        toMove = 0;

                        var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID,
                            true, true, ClientTrigger.ActionEffect, 2, toCard.entityID);
                        stateInformation.matchOperation.AddModification(blockedUIEffect);
                    }

                    // The target entry is recorded even when the target is blocked, with an
                    // unchanged value, so the modification still lists it.
                    transfer.AddModifiedCard(toCard, stateInformation, toCard.damageCounters, toCard.damageCounters + toMove, false);
                    toCard.ModifyDamageCounters(toMove);
                    stateInformation.matchOperation.AddModification(transfer);

                    return toMove > 0;
                }

                //Set one card HP to counter quantity
                if (isSet)
                {
                    // Set looks only at the first target and never reads the source list.
                    if (toEntities.Count == 0)
                    {
                        return false;
                    }

                    if (toEntities[0] is not CardEntity card)
                    {
                        return false;
                    }

                    var setQuantity = damageCountersValue?.GetValue(selfEntity, stateInformation) ?? 0;
                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    {
                        return false;
                    }

                    if (convertValueToCounters && setQuantity % 10 == 0)
                    {
                        setQuantity /= 10;
                    }

                    if (card.IsOutOfPlay())
                    {
                        return false;
                    }

                    bool cardIsBlocked = MatchUtils.IsSubActionBlocked(card, new SubActionDataObject { SubActionType = GetSubActionType() }, parentAction, false, stateInformation);
                    if (cardIsBlocked)
                    {
                        // When the card is blocked it is not written at all. setQuantity is zeroed
                        // only so that the return value comes out false.
                        setQuantity = 0;

                        var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID,
                            true, true, ClientTrigger.ActionEffect, 2, card.entityID);
                        stateInformation.matchOperation.AddModification(blockedUIEffect);
                    }

                    if (!cardIsBlocked)
                    {
                        var moveSet = new MoveDCModification(parentAction, selfEntity, actionProcessID, subactionProcessID, true);
                        moveSet.AddModifiedCard(card, stateInformation, card.damageCounters, setQuantity, false);
                        card.SetDamageCounters(setQuantity);
                        stateInformation.matchOperation.AddModification(moveSet);
                    }

                    // A successful set to 0 also returns false, so clearing a card's counters
                    // reports no change.
                    return setQuantity != 0;
                }

                {
                    //Move HP between groups
                    var moveQuantity = damageCountersValue?.GetValue(selfEntity, stateInformation) ?? 0;
                    // In the general move every in-play source loses counters and every in-play
                    // target gains them. The two amounts are not required to match.
                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    {
                        return false;
                    }

                    if (convertValueToCounters && moveQuantity % 10 == 0)
                    {
                        moveQuantity /= 10;
                    }

                    {
                        var move = new MoveDCModification(parentAction, selfEntity, actionProcessID, subactionProcessID, true);
                        {
                            var toMove = 0;
                            // Holds each touched card's earlier value in visit order, so that a
                            // later input request can put the cards back.
                            var originalCounters = new List<Tuple<CardEntity, int>>();
                            foreach (CardEntity from in fromEntities)
                            {
                                if (!from.IsOutOfPlay())
                                {
                                    //-1 represents all damage counters. Otherwise only transfer as much as it will go
                                    var counters = moveQuantity;
                                    // Clamped to what the source holds, as in transfer.
                                    if (moveQuantity == -1 || moveQuantity > from.damageCounters)
                                    {
                                        counters = from.damageCounters;
                                    }

                                    bool isBlocked = MatchUtils.IsSubActionBlocked(from, new SubActionDataObject { SubActionType = SubActionType.OnlyEffects }, parentAction, false, stateInformation);
                                    if (isBlocked)
                                    {
                                        counters = 0;

                                        var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID,
                                            true, true, ClientTrigger.ActionEffect, 2, from.entityID);
                                        stateInformation.matchOperation.AddModification(blockedUIEffect);
                                    }

                                    // The value before debiting is saved here so the rollback
                                    // below can restore it.
                                    originalCounters.Add(Tuple.Create(from, from.damageCounters));
                                    move.AddModifiedCard(from, stateInformation, from.damageCounters, from.damageCounters - counters, false);
                                    from.ModifyDamageCounters(-(counters));
                                    toMove += counters;
                                }
                            }

                            foreach (CardEntity to in toEntities)
                            {
                                if (!to.IsOutOfPlay())
                                {
                                    var counters = moveQuantity;
                                    // For targets, -1 means remaining HP divided by 10, e.g. 60 HP
                                    // gives 6 counters. Any other quantity is added in full,
                                    // without clamping to what the sources gave up.
                                    if (moveQuantity == -1)
                                    {
                                        counters = to.GetRemainingHP(stateInformation) / 10;
                                    }

                                    var toIsBlocked = MatchUtils.IsSubActionBlocked(to, new SubActionDataObject { SubActionType = GetSubActionType() }, parentAction, false, stateInformation);
                                    // Checked after the block test because that test can request
                                    // input; changes made so far in this run are undone before
                                    // this returns.
                                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                                    {
                                        // Restoring from the end back to the start means a card
                                        // recorded twice, as both source and target, ends at its
                                        // first saved value.
                                        for (var i = originalCounters.Count - 1; i >= 0; i--)
                                        {
                                            originalCounters[i].Item1.SetDamageCounters(originalCounters[i].Item2);
                                        }
                                        return false;
                                    }

                                    if (toIsBlocked)
                                    {
                                        counters = 0;

                                        var blockedUIEffect = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID,
                                            true, true, ClientTrigger.ActionEffect, 2, to.entityID);
                                        stateInformation.matchOperation.AddModification(blockedUIEffect);
                                    }

                                    originalCounters.Add(Tuple.Create(to, to.damageCounters));
                                    // The final flag passed is true only when there were no
                                    // sources at all.
                                    move.AddModifiedCard(to, stateInformation, to.damageCounters, to.damageCounters + counters, fromEntities.Count == 0);
                                    to.ModifyDamageCounters(counters);
                                    // toMove adds up the amounts from both loops, so the return is
                                    // true when either side recorded a nonzero change.
                                    toMove += counters;
                                }
                            }

                            stateInformation.matchOperation.AddModification(move);

                            return toMove != 0;
                        }
                    }
                }
            }

            if (damageSelectionSettings != null)
            {
                // If a selection with this id is already recorded and holds a DamageSelection, it
                // is applied directly and no new selection is opened.
                var playerSelection = stateInformation.matchOperation.GetPlayerSelectionByID(damageSelectionSettings.selectionID);
                if (playerSelection?.variableSelection is DamageSelection damageSelection)
                {
                    var actionModifications = new List<ActionModification>();
                    //HandleDragDamageCounterSelection SHOULD BE the place wherein we apply the damage counter changes
                    bool result =
                        HandleDragDamageCounterSelection(damageSelection, stateInformation.currentAction.parentAction, selfEntity, stateInformation, ref actionModifications);
                    // The list is added even when HandleDragDamageCounterSelection returns false,
                    // so any restored values are still recorded.
                    stateInformation.matchOperation.AddModification(actionModifications);
                    return result;
                }

                if (fromEntities.Count > 0)
                {
                    // If we can only select one counter, we allow abilities to work on it
                    if ((damageSelectionSettings.maxSourceSelectionCount?.GetValue(selfEntity, stateInformation) ?? 0) != 1)
                    {
                        MatchUtils.RemoveBlockedSubActionEntities(fromEntities, SubActionType.OnlyEffects, selfEntity, parentAction, false, stateInformation);
                    }

                    // We shouldn't open selections for 0 entities, no damage counters can be moved
                    if (fromEntities.Count == 0)
                    {
                        return false;
                    }
                }

                // The selection is built only from the sources that survived filtering, with the
                // targets as they were resolved.
                damageSelection = new DamageSelection(selfEntity, stateInformation, damageSelectionSettings, fromEntities, toEntities);

                //If the player is inactive, we can't modify the data since the player can't see it
                if (stateInformation.PlayerInputIsBlocked(damageSelection.forPlayer1))
                {
                    return false;
                }

                // After auto selection, the stored selection is fetched again by id and its
                // DamageSelection, if any, is applied. If it holds none, result stays true.
                stateInformation.matchOperation.AddSelection(damageSelection);
                //Perform autoselection will return true if the player has no choices to make
                if (damageSelection.PerformAutoSelection(stateInformation))
                {
                    playerSelection = stateInformation.matchOperation.GetPlayerSelectionByID(damageSelectionSettings.selectionID);
                    var actionModifications = new List<ActionModification>();
                    //AutoSelect SHOULD BE the place wherein we apply the damage counter changes
                    var result = true;
                    if (playerSelection.variableSelection is DamageSelection selection)
                    {
                        result = HandleDragDamageCounterSelection(selection, stateInformation.currentAction.parentAction, selfEntity, stateInformation, ref actionModifications);
                    }
                    stateInformation.matchOperation.AddModification(actionModifications);
                    if (result)
                    {
                        // The selection is marked complete only when the apply step reports a
                        // move.
                        playerSelection.MarkComplete();
                    }
                    return result;
                }
            }

            // Reached when PerformAutoSelection returns false. The selection stays added and no
            // counters change yet.
            return false;
        }

        /// <summary>
        /// Returns whatever TryGetDamageCounterMovementBlocker returns. The block and feedback
        /// modifications are added only when the effect it found is a BlockDamageCounterMovement.
        /// </summary>
        private bool TryBlockDamageCounterMovement(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, List<MatchEntity> fromEntities)
        {
            var hasBlocker = TryGetDamageCounterMovementBlocker(stateInformation, fromEntities, out var damageCounterMovementBlocker);

            if (hasBlocker && damageCounterMovementBlocker?.statusEffect is BlockDamageCounterMovement blockDamageCounterMovement)
            {
                var blockedActionModification = new BlockedActionModification(stateInformation.matchOperation);
                blockedActionModification.AddBlockedDelta(selfEntity, stateInformation.matchOperation, damageCounterMovementBlocker);

                stateInformation.matchOperation.AddModification(blockedActionModification);
                stateInformation.matchOperation.AddModification(
                    blockDamageCounterMovement.GetFeedbackModifications(parentAction, selfEntity, stateInformation, damageCounterMovementBlocker.appliedByEntityID,
                        damageCounterMovementBlocker.actionSourceID));
            }

            return hasBlocker;
        }

        /// <summary>
        /// A blocker exists only when every source has at least one active
        /// BlockDamageCounterMovement effect; an empty list means no blocker. The effect handed
        /// back is the first one on the last source checked. When the result is false, the out
        /// value may still hold an effect from an earlier source.
        /// </summary>
        public static bool TryGetDamageCounterMovementBlocker(StateInformation stateInformation, List<MatchEntity> fromEntities, out AppliedStatusEffect damageCounterMovementBlocker)
        {
            damageCounterMovementBlocker = null;
            if (fromEntities.Count == 0)
            {
                return false;
            }

            var hasBlocker = true;

            foreach (var entity in fromEntities)
            {
                var blockMovementEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType<BlockDamageCounterMovement>(entity, stateInformation);

                if (!blockMovementEffects.Any())
                {
                    hasBlocker = false;
                    break;
                }

                damageCounterMovementBlocker = blockMovementEffects.First();
            }

            return hasBlocker;
        }

        /// <summary>
        /// Applies a finished DamageSelection by writing each card's new counter value into one
        /// MoveDCModification. A first pass looks for a source card that refuses to give up
        /// counters; if one is found, that card is restored and the other entries are held to their
        /// current values. A second pass refuses increases on cards that block incoming counters.
        /// With isMatchInputUpdate true, the modification flag is false and the feedback effects
        /// are skipped.
        /// </summary>
        public static bool HandleDragDamageCounterSelection(DamageSelection damageSelection,
                                                            MatchAction parentAction,
                                                            MatchEntity parentEntity,
                                                            StateInformation stateInformation,
                                                            ref List<ActionModification> actionModifications,
                                                            bool isMatchInputUpdate = false)
        {
            var didMove = false;
            var actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            var move = new MoveDCModification(parentAction, parentEntity, actionProcessID, subactionProcessID, !isMatchInputUpdate);

            // True when fromDamageSelections is empty. It is passed as the last flag for each
            // recorded card.
            var allDragsAreFromCard = damageSelection.fromDamageSelections.Count == 0;

            //If moving damage counters off a card, that card may prevent this from happening
            CardEntity moveOffCard = null;
            bool preventDamageCounterMovement = false;
            bool preventedIncreasing = false;
            if (!allDragsAreFromCard)
            {
                foreach (var damageDragSelection in GetFinalDamageSelectionsWhereDamageWasMovedFromEntities(damageSelection))
                {
                    //This represents a selection moving off damage counters
                    moveOffCard = stateInformation.matchOperation.workingBoard.GetEntityByID(damageDragSelection.entityID) as CardEntity;
                    //Will return true if the card cannot have damage counters extracted from it
                    List<AppliedStatusEffect> appliedStatusEffects = new List<AppliedStatusEffect>();
                    // Each decreasing card that is listed as a source is checked with FromEntityId
                    // set. appliedStatusEffects collects the effects that caused the block.
                    preventDamageCounterMovement = MatchUtils.IsSubActionBlocked(moveOffCard, new SubActionDataObject { SubActionType = SubActionType.DamageCounters, FromEntityId = moveOffCard?.entityID }, parentAction, false, stateInformation,
                        appliedStatusEffects);
                    if (preventDamageCounterMovement)
                    {
                        preventedIncreasing = damageDragSelection.newDamageCounters > damageDragSelection.currentDamageCounters;
                        //Undo any changes to the damage counters before returning
                        int normalizedCounters = damageDragSelection.currentDamageCounters;
                        // The blocked source is written back to its current value, and move is
                        // added to the list right away, inside the loop.
                        move.AddModifiedCard(moveOffCard, stateInformation, damageDragSelection.currentDamageCounters, normalizedCounters, allDragsAreFromCard);
                        moveOffCard.SetDamageCounters(normalizedCounters);
                        actionModifications.Add(move);
                        if (isMatchInputUpdate)
                            break;
                        var firstAppliedStatusEffect = appliedStatusEffects.FirstOrDefault();
                        if (firstAppliedStatusEffect?.statusEffect is BlockDamageCounterMovement blockDamageCounterMovement)
                        {
                            stateInformation.matchOperation.AddModification(blockDamageCounterMovement.GetFeedbackModifications(
                                parentAction, parentEntity, stateInformation, firstAppliedStatusEffect.appliedByEntityID, firstAppliedStatusEffect.actionSourceID));
                        }
                        else
                        {
                            //Send the proper VFX
                            MatchUtils.AddFizzleVfxModification(parentAction, parentEntity, stateInformation, actionProcessID, subactionProcessID, moveOffCard.entityID);
                        }

                        // Only the first blocked source is handled; the remaining candidates are
                        // not checked.
                        break;
                    }
                }
            }

            foreach (var damageDragSelection in damageSelection.finalDamageSelections)
            {
                var card = stateInformation.matchOperation.workingBoard.GetEntityByID(damageDragSelection.entityID) as CardEntity;
                var damageCounters = damageDragSelection.newDamageCounters;
                if (preventDamageCounterMovement)
                {
                    // Once a source is blocked, the other entries keep their current value unless
                    // preventedIncreasing is true. The blocked source itself is skipped because it
                    // was already restored.
                    damageCounters = preventedIncreasing ? damageDragSelection.newDamageCounters : damageDragSelection.currentDamageCounters;
                    if (moveOffCard.entityID == damageDragSelection.entityID)
                    {
                        continue;
                    }
                }

                bool cardIsBlocked = MatchUtils.IsSubActionBlocked(card, new SubActionDataObject { SubActionType = SubActionType.DamageCounters, ToEntityId = card?.entityID }, parentAction, false, stateInformation);
                // Only increases are refused on a blocked card, while decreases pass. For example,
                // with A going from 3 to 1 and a blocked B going from 0 to 2, A ends at 1, B stays
                // at 0 and didMove is true.
                if (cardIsBlocked && damageDragSelection.newDamageCounters > damageDragSelection.currentDamageCounters)
                {
                    damageCounters = damageDragSelection.currentDamageCounters;
                    if (!isMatchInputUpdate)
                    {
                        MatchUtils.AddFizzleVfxModification(parentAction, parentEntity, stateInformation, actionProcessID, subactionProcessID, card.entityID);
                    }
                }
                else
                {
                    // didMove is set by every entry not refused above, including entries whose
                    // written value equals the current one.
                    didMove = true;
                }

                move.AddModifiedCard(card, stateInformation, damageDragSelection.currentDamageCounters, damageCounters, allDragsAreFromCard);
                card.SetDamageCounters(damageCounters);
            }

            actionModifications.Add(move);

            return didMove;
        }

        /// <summary>
        /// Yields each final entry whose counters went down and whose entity also appears in
        /// fromDamageSelections. An entry is yielded once per matching from entry, so a repeated id
        /// comes out more than once.
        /// </summary>
        static IEnumerable<DamageSelectionFinal> GetFinalDamageSelectionsWhereDamageWasMovedFromEntities(DamageSelection damageSelection)
        {
            foreach (var damageDragSelection in damageSelection.finalDamageSelections)
            {
                // The damage drag selections are indicating damage movement off from another location
                if (damageDragSelection.newDamageCounters < damageDragSelection.currentDamageCounters)
                {
                    foreach (var fromSelection in damageSelection.fromDamageSelections)
                    {
                        // The changes show the same entity ID we removed the DC's from pending changes where the pending DC's were also pulled from this entity
                        if (fromSelection.entityID == damageDragSelection.entityID)
                        {
                            yield return damageDragSelection;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The localization parameters come from the filters of the source and target groupings,
        /// under the keys source and target. A null grouping adds nothing.
        /// </summary>
        internal override List<Tuple<string, string>> GetLocParams()
        {
            var locParams = new List<Tuple<string, string>>();
            if (from != null)
            {
                locParams.AddRange(from.GetFilterLocParams("source"));
            }

            if (to != null)
            {
                locParams.AddRange(to.GetFilterLocParams("target"));
            }

            return locParams;
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.DamageCounters;
        }
    }
}
