/*
 * Resolves the configured source cards (from) and target cards (to) and attaches the sources to a
 * target card, recording each board change as a modification on the match operation. RunSubAction
 * drives everything: it drops blocked sources and targets, then either builds or applies a
 * ReparentSelection (when reparentSelectionSettings is set) or attaches every remaining source to
 * the first target. Many steps can leave the operation's status at WaitingForInput; RunSubAction
 * checks for this after them and returns false without going further. The static helpers are
 * shared by both paths: CheckForMovementModifiers can send a card elsewhere instead of attaching
 * it, ClearCardDamageAndStatusEffects heals and strips effects before each attach, and
 * AddCardToAttachCardsModification records each attach. All state is read from and written to
 * stateInformation's workingBoard and matchOperation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Fields are read and written by Json.NET through [JsonProperty]. The [DefaultValue] attribute
    /// on attachType is only metadata and does not assign the field itself.
    /// </summary>
    [Serializable]
	/// <summary>
	/// A sub action that allows the attaching of cards.
	/// </summary>
    public class AttachCards : SubAction
    {
		#region Variables
        /// <summary>
        /// Relates to which cards will be affected by this action.
        /// </summary>
		[JsonProperty]
        public EntityGrouping from = new EntityGrouping();

        /// <summary>
        /// Relates to which cards will be attached to by the cards matched in from.
        /// </summary>
        [JsonProperty]
        public EntityGrouping to = new EntityGrouping();

        /// <summary>
        /// fromParents will restrict the set of cards flagged by from to cards currently attached to a card matching fromParents.
        /// </summary>
        [JsonProperty]
        public EntityGrouping fromParents = new EntityGrouping();

        [JsonProperty]
        public bool revealCardToOwner;

        [JsonProperty]
        public bool revealCardToOpponent;

        [JsonProperty]
        [DefaultValue(AttachType.Energy)]
        public AttachType attachType;

        /// <summary>
        /// When true, the source location is shuffled after cards are taken, but only if from
        /// reports a partial selection. It is also shuffled when from matched nothing and has at
        /// least one configured location.
        /// </summary>
        [JsonProperty]
        public bool shuffleFromLocation;

        /// <summary>
        /// When true, the target is flagged mainFragmentCard and each attached card
        /// attachedFragmentCard. Sources are then attached in descending entityID order, and the
        /// flag is passed into the AttachCardsModification.
        /// </summary>
        [JsonProperty]
        public bool combineCards;

        /// <summary>
        /// If either this flag or validateCardAttachmentEntityGroupings is set,
        /// RemoveInvalidAttachments runs with both flag values to prune the source list before any
        /// attach.
        /// </summary>
        [JsonProperty]
        public bool validateCardAttachmentConditions;

        [JsonProperty]
        public bool validateCardAttachmentEntityGroupings;

        /// <summary>
        /// When non-null, RunSubAction takes the selection path: it skips the sub-action block
        /// filter, and its selectionID is used to find a selection the player has already answered.
        /// </summary>
        [JsonProperty]
        /// <summary>
        /// reparentSelectionSettings defines the 
        /// - Which cards are candidates to be reparented
        /// - Where they can be reparented
        /// </summary>
        public ReparentSelectionSettings reparentSelectionSettings;

        /// <summary>
        /// Used for deserialization; the grouping fields keep their initializer values unless the
        /// JSON overrides them.
        /// </summary>
        [JsonConstructor]
        public AttachCards() { }
		#endregion Variables

        #region Public Functions

        /// <summary>
		/// Where potentially the actions of this sub action take place.
		/// </summary>
		/// <param name="parentAction">Parent action.</param>
        /// <param name="selfEntity">Self entity.</param>
        /// <param name="stateInformation">State information.</param>
        /// <exception cref="Exception">Unable to attach to non-card Action:" + parentAction.actionName </exception>
        /// <returns>Returns if actions took place</returns>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Both IDs are read once, so every modification made during this run carries the same
            // action and sub-action process IDs.
            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

			// Working out the from grouping can leave the operation waiting for player input. The
			// check just below returns false at once in that case, before any filtering or board
			// change.
			EntityGroupingCalculationResult entityGroupingCalculationResult = from.CalculateEntitiesInGrouping(selfEntity, stateInformation);
			List<MatchEntity> fromEntities = entityGroupingCalculationResult.EntitiesInGrouping;
            if(stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            if (reparentSelectionSettings == null)
            {
                // Only the direct path applies this filter. On the reparent path, each card is
                // checked for a block later, inside HandleDragReParentSelection.
                MatchUtils.RemoveBlockedSubActionEntities(fromEntities, SubActionType.AttachCards, selfEntity, parentAction, false, stateInformation);
            }
            // The count is taken after the sub-action block filter but before the BlockCardPlay
            // filter below. Later code uses it to tell "from found nothing" apart from "from found
            // cards that were all blocked".
            int fromEntityAtStart = fromEntities.Count;
            // A source is dropped when some BlockCardPlay effect on it has the BlockCardPlay tag,
            // accepts the card as incoming, matches its name (or names no card), and sets
            // blockAllAttachTargets. Effects that block only some targets are handled later by
            // RemoveBlockedCards against the target list.
            fromEntities.RemoveAll(x =>
            {
                List<AppliedStatusEffect> blockAttachEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), x, stateInformation);
                foreach (AppliedStatusEffect appliedBlockCardPlay in blockAttachEffects)
                {
                    if (appliedBlockCardPlay.statusEffect is BlockCardPlay statusEffect)
                    {
                        if (x is CardEntity card)
                        {
                            if (statusEffect.effectTag == BlockCardPlay.EffectTag.BlockCardPlay &&
                                statusEffect.DoesIncomingMeetConditions(card, stateInformation))
                            {
                                // An empty strVal makes the block apply to any card. Otherwise the
                                // card name must match exactly, using ordinal, case-sensitive
                                // string.Equals.
                                if (string.IsNullOrEmpty(appliedBlockCardPlay.strVal) ||
                                    appliedBlockCardPlay.strVal.Equals(card.cardName))
                                {
                                    if (statusEffect.blockAllAttachTargets)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            });
			// Targets are gathered once here and narrowed in place afterwards. Only index 0 is
			// used by the direct attach.
			List<MatchEntity> toEntities = to.GetEntities(selfEntity, stateInformation);

			if(validateCardAttachmentConditions || validateCardAttachmentEntityGroupings)
            {
                MatchUtils.RemoveInvalidAttachments(fromEntities, toEntities, stateInformation, validateCardAttachmentConditions, validateCardAttachmentEntityGroupings);
            }


            // The position comes from the first configured location, not from any found card, so
            // it is known even when from matched nothing. BoardPos.NONE when no location is
            // configured.
            BoardPos actionEntityPos = from.entityLocations.Any() ? from.entityLocations[0].GetBoardPos(selfEntity, stateInformation) : BoardPos.NONE;
            // These two flags decide the "attach from a hand" special case below. They also decide
            // whether a new reparent selection is auto-resolved.
            bool entityIsInMyHand = MatchUtils.IsPlayersHand(actionEntityPos, selfEntity.isPlayer1);
            bool entityIsInOpponentHand = MatchUtils.IsOpponentsHand(actionEntityPos, selfEntity.isPlayer1);
            // Example: the location is the deck and nothing is found, so the method returns false.
            // The location is my hand and no card is found, so fromEntityAtStart is 0 and the run
            // goes on. The location is my hand with two cards found but both blocked, so
            // fromEntityAtStart is 2 and the method returns false.
            if (fromEntities.Count == 0)
            {
                // The shuffle happens even though nothing is attached. This case uses the
                // configured position, because no card supplies one.
                if (shuffleFromLocation && from.entityLocations.Count > 0)
                {
                    AddShuffleModification(actionEntityPos, parentAction, selfEntity, actionProcessID, subActionProcessID, stateInformation);
                }
                //if the first entity is valid we do not exit early.
                //This is a special case where we do not return false if there are no from cards found if the configuration is valid: to anything from hand.
                if ((!entityIsInMyHand && !entityIsInOpponentHand) || fromEntityAtStart > 0)
                {
                    return false;
                }
            }
            else
            {
                // When cards were found, the first card's real position replaces the configured
                // one. It is used later for shuffling and for looking up old zone indices.
                actionEntityPos = fromEntities[0].currentPos;
                // A card in a hidden pending zone is treated as being in the zone it came from,
                // through previousGamePos. The shuffle and the index lookup then target that zone.
                if (actionEntityPos == BoardPos.Player1HiddenPending || actionEntityPos == BoardPos.Player2HiddenPending)
                {
                    if (fromEntities[0] is CardEntity cardEntity)
                    {
                        actionEntityPos = cardEntity.previousGamePos;
                    }
                }
            }

            // Reparent path: the player (or auto-selection) picks which cards go to which parent,
            // instead of everything going to toEntities[0].
            if (reparentSelectionSettings != null)
            {
                PlayerSelection previousPlayerSelection;
                // If an earlier step left an entity selection pending, its valid options are cut
                // down to the entities no source card is blocked from. If no option is left, the
                // status is set back to InProgress. The method still returns false either way.
                if(stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    if (stateInformation.matchOperation.GetPreviousSelection().variableSelection is EntitySelection entitySelection)
                    {
                        List<MatchEntity> singleEntityOptions = entitySelection.allOptions.Select(ca =>
                        {
                            return stateInformation.matchOperation.workingBoard.GetEntityByID(ca.entityID);
                        }).ToList();

                        // The loop walks the sources backwards and stops as soon as every option
                        // has been removed, because further checks could not remove more.
                        for (int i = fromEntities.Count - 1; i >= 0; i--)
                        {
                            RemoveBlockedCards(singleEntityOptions, fromEntities[i], stateInformation);
                            if (singleEntityOptions.Count == 0)
                            {
                                stateInformation.matchOperation.status = OperationStatus.InProgress;
                                break;
                            }
                        }

                        // allValidOptions is rebuilt from the remaining options, while allOptions
                        // stays as it was. Each CardAddress is made from the board entity looked
                        // up by ID.
                        entitySelection.allValidOptions = new List<CardAddress>();
                        foreach(MatchEntity option in singleEntityOptions)
                        {
                            entitySelection.allValidOptions.Add(new CardAddress(option, stateInformation));
                        }
                    }

                    return false;
                }

                // A target is removed if any source card has a BlockCardPlay effect that covers
                // it. With no target left, no attach is possible and the method returns false.
                for (int i = fromEntities.Count - 1; i >= 0; i--)
                {
                    RemoveBlockedCards(toEntities, fromEntities[i], stateInformation);
                }
                if (toEntities.Count == 0)
                {
                    return false;
                }

                // A selection already stored under this selectionID means the choice was made
                // earlier. It is applied now with isFinal set, so movement redirects are checked.
                previousPlayerSelection = stateInformation.matchOperation.GetPlayerSelectionByID(reparentSelectionSettings.selectionID);
                if (previousPlayerSelection != null)
                {
                    List<ActionModification> cardMoveModifications = new List<ActionModification>();
                    // If the stored selection is a ReparentSelection and applying it attaches
                    // nothing overall, whatever modifications were produced are still recorded and
                    // the method returns false.
                    if (previousPlayerSelection.variableSelection is ReparentSelection previousReparentSelection &&
                        HandleDragReParentSelection(previousReparentSelection, parentAction, selfEntity, stateInformation, ref cardMoveModifications, true) == false)
                    {
                        stateInformation.matchOperation.AddModification(cardMoveModifications);
                        return false;
                    }

                    stateInformation.matchOperation.AddModification(cardMoveModifications);
                    // The source zone is shuffled only when from reports that just part of it was
                    // taken.
                    if(shuffleFromLocation && from.WasAPartialSelection(stateInformation))
                    {
                        AddShuffleModification(actionEntityPos, parentAction, selfEntity, actionProcessID, subActionProcessID, stateInformation);
                    }
                    return true;
                }

                // create a new reparent selection.
                List<MatchEntity> reparentParentOptions = fromParents.GetEntities(selfEntity, stateInformation);

                //There are 2 possible states for reparenting.
                //1. There are from entities specified
                //    - This can cause selection which we want to avoid until we can do it automatically
                //2. There are no from entities specified
                //    - This is where the cards are pulled from the automatically because they're defaulted to the cards attached to the fromParent entities.
                ReparentSelection newReparentSelection = new ReparentSelection(selfEntity, stateInformation, reparentSelectionSettings, toEntities, reparentParentOptions, fromEntities, from, to, attachType);
                // If this player may not give input, no selection is created and the method
                // returns false.
                if (stateInformation.PlayerInputIsBlocked(newReparentSelection.forPlayer1))
                {
                    return false;
                }
                // The selection is added before PerformAutoSelection runs, because the lookup by
                // selectionID just below expects to find it stored.
                stateInformation.matchOperation.AddSelection(newReparentSelection);

                // Auto-resolution is tried when the source is not a hand, or when from has its own
                // selection that was not auto-selected. Otherwise, and when auto-selection fails,
                // the added selection stays pending and the method returns false.
                if (!(entityIsInMyHand || entityIsInOpponentHand) || (from.HasSelection() && !entityGroupingCalculationResult.DidAutoSelect))
                {
                    if(newReparentSelection.PerformAutoSelection(stateInformation))
                    {
                        previousPlayerSelection = stateInformation.matchOperation.GetPlayerSelectionByID(reparentSelectionSettings.selectionID);
                        List<ActionModification> cardMoveModifications = new List<ActionModification>();
                        if (previousPlayerSelection.variableSelection is ReparentSelection previousReparentSelection &&
                            HandleDragReParentSelection(previousReparentSelection, parentAction, selfEntity, stateInformation, ref cardMoveModifications, true) == false)
                        {
                            stateInformation.matchOperation.AddModification(cardMoveModifications);
                            return false;
                        }
                        else
                        {
                            stateInformation.matchOperation.AddModification(cardMoveModifications);
                            if (shuffleFromLocation && from.WasAPartialSelection(stateInformation))
                            {
                                AddShuffleModification(actionEntityPos, parentAction, selfEntity, actionProcessID, subActionProcessID, stateInformation);
                            }
                            // The stored selection is marked complete only after its attaches and
                            // any shuffle have been recorded.
                            previousPlayerSelection.MarkComplete();
                            return true;
                        }
                    }
                }
                return false;
            }

            // Cards the player chose through from's selection are first moved to their owner's
            // visible pending zone, with the indices they had in their old zones recorded.
            if(from.HasSelection())
            {
                MoveEntitiesToVisiblePendingBasedOnIndices(parentAction, selfEntity, stateInformation, actionProcessID, subActionProcessID, fromEntities);
            }

            // Same narrowing of a pending entity selection as on the reparent path, applied here
            // after the move to pending.
            if(stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                if (stateInformation.matchOperation.GetPreviousSelection().variableSelection is EntitySelection entitySelection)
                {
                    List<MatchEntity> singleEntityOptions = entitySelection.allOptions.Select(ca =>
                    {
                        return stateInformation.matchOperation.workingBoard.GetEntityByID(ca.entityID);
                    }).ToList();

                    for (int i = fromEntities.Count - 1; i >= 0; i--)
                    {
                        RemoveBlockedCards(singleEntityOptions, fromEntities[i], stateInformation);
                        if (singleEntityOptions.Count == 0)
                        {
                            stateInformation.matchOperation.status = OperationStatus.InProgress;
                            break;
                        }
                    }

                    entitySelection.allValidOptions = new List<CardAddress>();
                    foreach (MatchEntity option in singleEntityOptions)
                    {
                        entitySelection.allValidOptions.Add(new CardAddress(option, stateInformation));
                    }
                }
                
                return false;
            }
            
            // Targets that any source is partly blocked from are removed. If none is left, the
            // method returns false before any attach.
            for (int i = fromEntities.Count - 1; i >= 0; i--)
            {
                RemoveBlockedCards(toEntities, fromEntities[i], stateInformation);
            }
            if (toEntities.Count == 0)
            {
                return false;
            }
            
            // Only the first remaining target receives the attachments. A target that is not a
            // card throws, naming the parent action.
            CardEntity attachCardEntity = toEntities[0] as CardEntity;
            if (attachCardEntity == null)
            {
                throw new Exception("Unable to attach to non-card Action:" + parentAction.actionName);
            }

			// Checks whether an attach onto this target is blocked. If it is, the sources are
			// discarded with a fizzle effect instead of being attached, and the method returns
			// false at the end.
			bool sourceWasFizzled = MatchUtils.IsSubActionBlocked(attachCardEntity, new SubActionDataObject() { SubActionType = GetSubActionType() }, parentAction, false, stateInformation, null);

            // The block check itself can ask for input; the method returns false here before
            // either outcome is recorded.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            if (sourceWasFizzled == true)
            {
                MoveEntitiesToDiscardAndTriggerFizzleOnSource(parentAction, selfEntity, stateInformation, actionProcessID, subActionProcessID, fromEntities);
            }
            else
            {
                AttachCardsModification attachCardsModification = new AttachCardsModification(parentAction, selfEntity, combineCards, actionProcessID, subActionProcessID);
                // With combineCards set, sources are ordered by descending entityID. The attach
                // loop below then runs in that order, while the backwards redirect loop visits
                // them in reverse.
                if (combineCards)
                {
                    attachCardEntity.mainFragmentCard = true;
                    fromEntities = fromEntities.OrderByDescending(cardId => cardId.entityID).ToList();
                }
                // The loop walks backwards so that RemoveAt does not skip the next card. A card
                // that a ModifyMovement effect sends elsewhere is removed and never attached.
                for (int i = fromEntities.Count - 1; i >= 0; i--)
                {
                    if (CheckForMovementModifiers(parentAction, fromEntities[i], actionProcessID, subActionProcessID, stateInformation))
                    {
                        fromEntities.RemoveAt(i);
                    }

                    // A coin flip inside the redirect check can wait for input. The method returns
                    // false then, leaving any cards not yet checked unattached.
                    if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    {
                        return false;
                    }
                }

                // If every source was redirected, there is nothing left to attach and no
                // AttachCardsModification is recorded.
                if (fromEntities.Count == 0)
                {
                    return false;
                }

                // A snapshot of the source zone is taken before any attach, so each card's old
                // index can be found in it. A card not in that zone gets -1 from IndexOf.
                List<MatchEntity> fromListBeforeModification = stateInformation.matchOperation.workingBoard.GetEntitiesByPos(actionEntityPos);
                // Each card is healed and stripped of status effects before it is attached to the
                // target, one card at a time.
                foreach (MatchEntity fromOb in fromEntities)
                {
                    if (fromOb is CardEntity cardEntityToAttach)
                    {
                        ClearCardDamageAndStatusEffects(cardEntityToAttach, parentAction, actionProcessID, subActionProcessID, stateInformation);
                        stateInformation.matchOperation.workingBoard.AttachEntity(attachCardEntity, cardEntityToAttach, attachType, stateInformation);
                        if(combineCards)
                        {
                            cardEntityToAttach.attachedFragmentCard = true;
                        }
                    }
                }

                // Recording happens in a second pass, after every attach, so each card's previous
                // and current parent IDs already reflect the new parent.
                foreach (MatchEntity fromOb in fromEntities)
                {
                    if (fromOb is CardEntity cardEntityToAttach)
                    {
                        int oldAttachedEntityIndex = fromListBeforeModification.IndexOf(cardEntityToAttach);
                        AddCardToAttachCardsModification(cardEntityToAttach, oldAttachedEntityIndex, attachCardsModification, stateInformation);


                        // A card that came from a prize zone updates its owner's prizes-taken meta
                        // data through a new SetMetaDataModification.
                        if(MatchUtils.CardIsComingFromPrize(selfEntity, cardEntityToAttach, cardEntityToAttach.currentPos) ||
                            cardEntityToAttach.previousPos == BoardPos.Player1Prize ||
                            cardEntityToAttach.previousPos == BoardPos.Player2Prize)
                        {
                            PlayerEntity playerForMetaData = cardEntityToAttach.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                            SetMetaDataModification setMetaDataModification = new SetMetaDataModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
                            MatchUtils.SetPlayerPrizesTakenTotalMetaData(playerForMetaData, stateInformation, selfEntity, setMetaDataModification);
                        }
                    }
                }
                //attach to cards
                stateInformation.matchOperation.AddModification(attachCardsModification);
            }

            // Also reached after a fizzle, so the source zone can be shuffled even when nothing
            // was attached.
            if (shuffleFromLocation && from.WasAPartialSelection(stateInformation))
            {
                AddShuffleModification(actionEntityPos, parentAction, selfEntity, actionProcessID, subActionProcessID, stateInformation);
            }

            return !sourceWasFizzled;
        }

        /// <summary>
        /// Handles the drag reparent selection.
        /// </summary>
        /// <returns><c>true</c>, if at least one card was attached, <c>false</c> otherwise.</returns>
        /// <param name="reparentSelection">Reparent selection.</param>
        /// <param name="parentAction">Parent action.</param>
        /// <param name="parentEntity">Parent entity.</param>
        /// <param name="stateInformation">State information.</param>
        /// <param name="actionModifications">Action modifications.</param>
        public static bool HandleDragReParentSelection(ReparentSelection reparentSelection, MatchAction parentAction, MatchEntity parentEntity, StateInformation stateInformation, ref List<ActionModification> actionModifications, bool isFinal = false)
        {
            // A single AttachCardsModification heads the list of changes. Any discard moves for
            // blocked parents are appended after it, so the attaches come first.
            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            AttachCardsModification changeParentModification = new AttachCardsModification(parentAction, parentEntity, false, actionProcessID, subActionProcessID);
            List<ActionModification> cardMoveModifications = new List<ActionModification>() { changeParentModification };

            // A net count: blocked attaches subtract from it. It decides the return value, while
            // the delta count below decides whether anything is recorded.
            int amountOfAttachments = 0;
            foreach (ReparentOption reparentOption in reparentSelection.reparentOptions)
            {
                // An option counts as moved when a new parent ID is set and differs from the old
                // one, or when wasReparented is already set.
                bool didReparent = !string.IsNullOrEmpty(reparentOption.newParentEntityID) && reparentOption.newParentEntityID != reparentOption.parentEntityID;
                if (reparentOption.wasReparented || didReparent)
                {
                    MatchBoard board = stateInformation.matchOperation.workingBoard;
                    CardEntity card = board.GetEntityByID(reparentOption.entityID) as CardEntity;
                    if(card != null)
                    {
                        // Redirects are checked only when the selection is applied for real
                        // (isFinal); a redirected card is skipped entirely.
                        if(isFinal)
                        {
                            if(CheckForMovementModifiers(parentAction, card, actionProcessID, subActionProcessID, stateInformation))
                            {
                                continue;
                            }
                        }

                        if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                        {
                            return false;
                        }

                        // If the card itself is blocked, the new parent is ignored and the card is
                        // reattached to its current parent. Example: -1 here and +1 after the
                        // attach gives a net 0 for that card.
                        if (MatchUtils.IsSubActionBlocked(card, new SubActionDataObject() { SubActionType = SubActionType.AttachCards }, parentAction, false, stateInformation))
                        {
                            didReparent = false;
                            MatchUtils.AddFizzleVfxModification(parentAction, parentEntity, stateInformation, actionProcessID, subActionProcessID, parentEntity.entityID);
                            amountOfAttachments--;
                        }

                        // The parent is either the chosen new parent or the card's current one. If
                        // that entity is not a card, the option is skipped without changing the
                        // count.
                        CardEntity parentCardEntity = didReparent ? board.GetEntityByID(reparentOption.newParentEntityID) as CardEntity : board.GetEntityByID(card.currentParentEntityID) as CardEntity;
                        if (parentCardEntity != null)
                        {
                            // The index is read before AttachEntity moves the card, so the
                            // modification can place it where it was.
                            int oldAttachedEntityIndex = MatchUtils.GetCardIndexAtPosition(card, stateInformation.matchOperation);
                            // Only a real move to a new parent is checked for a block on that
                            // parent; a card staying with its own parent is never checked.
                            bool newParentIsBlocked = didReparent ? MatchUtils.IsSubActionBlocked(parentCardEntity, new SubActionDataObject() { SubActionType = SubActionType.AttachCards }, parentAction, false, stateInformation) : false;
                            ClearCardDamageAndStatusEffects(card, parentAction, actionProcessID, subActionProcessID, stateInformation);
                            stateInformation.matchOperation.workingBoard.AttachEntity(parentCardEntity, card, reparentSelection.attachType, stateInformation);
                            AddCardToAttachCardsModification(card, oldAttachedEntityIndex, changeParentModification, stateInformation);
                            amountOfAttachments++;
                            // If the new parent is blocked, the attach is still recorded and then
                            // the card is sent to its owner's discard. Example: +1 then -1 gives a
                            // net 0.
                            if (newParentIsBlocked)
                            {
                                MatchUtils.AddFizzleVfxModification(parentAction, parentEntity, stateInformation, actionProcessID, subActionProcessID, parentEntity.entityID);
                                MoveCardsModification moveCardsModification = MoveEntityToDiscard(parentAction, parentEntity, stateInformation, actionProcessID, subActionProcessID, card);
                                cardMoveModifications.Add(moveCardsModification);
                                amountOfAttachments--;
                            }
                            else if(MatchUtils.CardIsComingFromPrize(parentEntity, card, card.currentPos) ||
                                card.previousPos == BoardPos.Player1Prize ||
                                card.previousPos == BoardPos.Player2Prize)
                            {
                                PlayerEntity playerForMetaData = card.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                                SetMetaDataModification setMetaDataModification = new SetMetaDataModification(parentAction, parentEntity, actionProcessID, subActionProcessID);
                                MatchUtils.SetPlayerPrizesTakenTotalMetaData(playerForMetaData, stateInformation, parentEntity, setMetaDataModification);
                            }
                        }
                    }
                }
            }

            // If nothing was attached, the method returns false and adds nothing to
            // actionModifications, not even discard moves.
            if (changeParentModification.attachCardDeltas.Count == 0)
            {
                return false;
            }

            //attach to cards
            actionModifications.AddRange(cardMoveModifications);
            // Example: three cards move, one of them to a blocked parent. The count is 3 - 1 = 2,
            // so the method returns true.
            return amountOfAttachments > 0;
        }

        /// <summary>
        /// Adds cards to the modification to note the cards that were attached.
        /// </summary>
        /// <param name="attachedEntity">Attached entity.</param>
        /// <param name="oldAttachedEntityIndex">Old attached entity index.</param>
        /// <param name="attachCardsModification">Attach cards modification.</param>
        private static void AddCardToAttachCardsModification(CardEntity attachedEntity, int oldAttachedEntityIndex, AttachCardsModification attachCardsModification, StateInformation stateInformation)
        {
            //Record changes
            if (attachedEntity == null)
            {
                return;
            }

            // Both parents are looked up from the card's stored IDs; an empty ID leaves that
            // parent null in the recorded change.
            CardEntity previousAttachedEntity = null;
            CardEntity newAttachedEntity = null;
            if (!string.IsNullOrEmpty(attachedEntity.previousParentEntityID))
            {
                previousAttachedEntity = (CardEntity)stateInformation.matchOperation.workingBoard.GetEntityByID(attachedEntity.previousParentEntityID);
            }

            if (!string.IsNullOrEmpty(attachedEntity.currentParentEntityID))
            {
                newAttachedEntity = (CardEntity)stateInformation.matchOperation.workingBoard.GetEntityByID(attachedEntity.currentParentEntityID);
            }

            attachCardsModification.AddAttachedCard(attachedEntity, oldAttachedEntityIndex, previousAttachedEntity, newAttachedEntity, stateInformation);
        }

        /// <summary>
        /// Heal and remove status effects from a card that has left a board that manages them.
        /// </summary>
        /// <param name="cardToAttach">Card to attach.</param>
        /// <param name="parentAction">Parent action.</param>
        /// <param name="actionProcessID"></param>
        /// <param name="stateInformation">State information.</param>
        private static void ClearCardDamageAndStatusEffects(CardEntity cardToAttach, MatchAction parentAction, string actionProcessID, string subActionProcessID, StateInformation stateInformation)
        {
            // A heal is recorded only when the card has damage counters; the amount is
            // GetTotalDamage, passed in as both the healed and the total value.
            if(cardToAttach.damageCounters > 0)
            {
                HealModification healModification = new HealModification(parentAction, cardToAttach, actionProcessID, subActionProcessID);
                int healAmount = cardToAttach.GetTotalDamage();
                healModification.AddHealedCard(cardToAttach, stateInformation, healAmount, healAmount, 0);
                stateInformation.matchOperation.AddModification(healModification);
            }

            RemoveStatusEffectModification removeStatusEffectModification = new RemoveStatusEffectModification(parentAction, cardToAttach, actionProcessID, subActionProcessID);
            List<AppliedStatusEffect> originEffectList = cardToAttach.GetStatusEffectsOriginatingFromEntity(stateInformation, false);
            foreach (AppliedStatusEffect appliedStatusEffect in originEffectList)
            {
                StatusEffect statusEffect = appliedStatusEffect.statusEffect;
                if (statusEffect != null)
                {
                    // An effect is recorded as removed only when the card reports that its removal
                    // succeeded, so the modification never lists an effect the card did not drop.
                    if (cardToAttach.RemoveStatusEffectByType(StatusEffect.GetTypeFromKey(statusEffect.statusEffectType), appliedStatusEffect.statusEffect.GetEffectEnumValue()) == true)
                    {
                        removeStatusEffectModification.AddRemoveStatusEffect(cardToAttach, statusEffect.statusEffectType, statusEffect.GetEffectEnumValue(), statusEffect.statusEffectApplicationType, stateInformation);
                    }
                }
            }

            // The removal modification is added only if at least one effect was removed.
            if(removeStatusEffectModification.RemoveStatusEffectDeltas.Count > 0)
            {
                stateInformation.matchOperation.AddModification(removeStatusEffectModification);
            }
        }

        /// <summary>
        /// ShuffleCardsAtBoardPos performs the shuffle; a ShuffleCardsModification is recorded only
        /// when it reports success.
        /// </summary>
        private void AddShuffleModification(BoardPos fromLocation, MatchAction parentAction, MatchEntity selfEntity, string actionProcessID, string subActionProcessID, StateInformation stateInformation)
        {
            if(MatchUtils.ShuffleCardsAtBoardPos(fromLocation, stateInformation))
            {
                ActionModification shuffleModification = new ShuffleCardsModification(fromLocation, parentAction, selfEntity, actionProcessID, subActionProcessID);
                stateInformation.matchOperation.AddModification(shuffleModification);
            }
        }

		/// <summary>
		/// Removes the blocked cards from the parentList
		/// </summary>
        private void RemoveBlockedCards(List<MatchEntity> parentList, MatchEntity comparedEntity, StateInformation stateInformation)
		{
            // A null list is ignored, so callers may pass an optional list.
            if(parentList == null)
            {
                return;
            }
			// The effects are read from the source card, not from the targets. Each effect's
			// blockPartialAttachTargets decides which targets it covers, judged against the entity
			// the effect is applied to.
			List<AppliedStatusEffect> blockAttachEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), comparedEntity, stateInformation);
			foreach(AppliedStatusEffect appliedStatusEffect in blockAttachEffects)
			{
				if(appliedStatusEffect.statusEffect is BlockCardPlay blockCardPlay)
				{
					if (blockCardPlay.effectTag == BlockCardPlay.EffectTag.BlockCardPlay && 
						blockCardPlay.DoesIncomingMeetConditions(comparedEntity, stateInformation))
					{
						// The loop runs backwards so that removing an entry does not skip the one
						// after it.
						for(int i = parentList.Count - 1; i >= 0; i--)
						{
							if(blockCardPlay.blockPartialAttachTargets.Includes(parentList[i], stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedToEntityID), stateInformation))
							{
								parentList.RemoveAt(i);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Returns true when an AttachmentRedirect effect on the card moved it; only the first
        /// effect that passes is applied. It also returns false mid-flip when input is needed, so
        /// callers must check the status.
        /// </summary>
        internal static bool CheckForMovementModifiers(MatchAction parentAction, MatchEntity comparedEntity, string actionProcessID, string subActionProcessID, StateInformation stateInformation)
        {
            List<AppliedStatusEffect> movementEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyMovement), comparedEntity, stateInformation);
            List<ActionResolutionInfluencingFactorBase> influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            foreach (AppliedStatusEffect appliedStatusEffect in movementEffects)
            {
                if (appliedStatusEffect.statusEffect is ModifyMovement modifyMovement)
                {
                    if (modifyMovement.effectTag == ModifyMovement.EffectTag.AttachmentRedirect)
                    {
                        MatchEntity effectEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID);
                        // The effect source's position is read before the move and becomes the
                        // origin position of each recorded move.
                        BoardPos oldPos = effectEntity.currentPos;
                        AppliedStatusEffectAction influencingEffect = new AppliedStatusEffectAction(appliedStatusEffect, stateInformation);
                        // With a required outcome, the redirect happens only if enough coins land
                        // that way; otherwise the loop moves on to the card's next effect.
                        if (modifyMovement.requiredCoinFlipOutcome != CoinFlipOutcome.NONE)
                        {
                            int coinsToFlip = modifyMovement.coinsToFlip.GetValue(comparedEntity, stateInformation);
                            // The card is set as the targeted entity and the effect as the current
                            // check while the coins are flipped, then both are cleared.
                            stateInformation.SetEntityCategory(MatchLogic.EntityCategory.TargetedEntity, comparedEntity.entityID);
                            stateInformation.SetCurrentStatusEffectCheck(influencingEffect);
                            int headsCount = CoinFlip.FlipCoins(parentAction, comparedEntity, stateInformation, stateInformation.matchOperation.GetCoinFlipRandomBoolGetter(), coinsToFlip).HeadsCount;
                            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                            {
                                return false;
                            }
                            stateInformation.ClearEntityCategory(MatchLogic.EntityCategory.TargetedEntity);
                            stateInformation.SetCurrentStatusEffectCheck(null);
                            // Example: three coins flipped with one heads and Tails required twice
                            // gives 3 - 1 = 2 tails, which meets the requirement, so the card is
                            // redirected.
                            if (modifyMovement.requiredCoinFlipOutcome == CoinFlipOutcome.Heads)
                            {
                                int requiredHeadsCount = modifyMovement.amountRequired.GetValue(comparedEntity, stateInformation);
                                if (headsCount < requiredHeadsCount)
                                {
                                    continue;
                                }
                            }
                            else if (modifyMovement.requiredCoinFlipOutcome == CoinFlipOutcome.Tails)
                            {
                                int requiredTailsCount = modifyMovement.amountRequired.GetValue(comparedEntity, stateInformation);
                                if (coinsToFlip - headsCount < requiredTailsCount)
                                {
                                    continue;
                                }
                            }
                        }
                         
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(appliedStatusEffect, new CardAddress(comparedEntity, stateInformation)));
                        // The destination is moveToPos resolved for the card's owner. The effect
                        // is recorded as the influencing factor of the move.
                        List<CardEntity> movedCards = stateInformation.matchOperation.workingBoard.MoveEntity(comparedEntity as CardEntity, EntityLocation.GetBoardPosFromLocation(comparedEntity.isPlayer1, modifyMovement.moveToPos), stateInformation, influencingFactors, false, false);

                        // One MoveCardsModification is recorded for each card the board reports as
                        // moved, all credited to the redirecting effect.
                        foreach (CardEntity movedCard in movedCards)
                        {
                            MoveCardsModification moveCardsModification = new MoveCardsModification(influencingEffect, effectEntity, oldPos, actionProcessID, subActionProcessID);

                            moveCardsModification.AddMoveCard(movedCard, movedCard.currentGamePos, movedCard.previousGamePos, stateInformation);
                            moveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(influencingFactors);
                            stateInformation.matchOperation.AddModification(moveCardsModification);
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion Public Functions

        /// <summary>
        /// Each grouping adds its filter parameters under a fixed prefix: fromParents as "source",
        /// from as "attach" and to as "target". Null groupings are skipped.
        /// </summary>
        internal override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> outputVal = new List<Tuple<string, string>>();
            if (fromParents != null)
            {
                outputVal.AddRange(fromParents.GetFilterLocParams("source"));
            }
            if(from != null)
            {
                outputVal.AddRange(from.GetFilterLocParams("attach"));
            }
            if(to != null)
            {
                outputVal.AddRange(to.GetFilterLocParams("target"));
            }
            return outputVal;
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.AttachCards;
        }

        /// <summary>
        /// Moves the card to its owner's discard and returns the move without adding it, so the
        /// caller decides when it is recorded.
        /// </summary>
        internal static MoveCardsModification MoveEntityToDiscard(MatchAction parentAction, MatchEntity parentEntity, StateInformation stateInformation, string actionProcessID, string subActionProcessID, CardEntity reparentEntity)
        {
            MoveCardsModification moveCardsModification = new MoveCardsModification(parentAction, parentEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID);

            List<ActionResolutionInfluencingFactorBase> influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            BoardPos discardPos = reparentEntity.isPlayer1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
            stateInformation.matchOperation.workingBoard.MoveEntity(reparentEntity, discardPos, stateInformation, influencingFactors);
            moveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(influencingFactors);
            moveCardsModification.AddMoveCard(reparentEntity, stateInformation, 0, 0);
            moveCardsModification.WhoViews(!reparentEntity.isPlayer1, reparentEntity.isPlayer1);
            return moveCardsModification;
        }

        /// <summary>
        /// Every card the board reports as moved goes into one modification, and each moved card
        /// also gets its own fizzle visual effect.
        /// </summary>
        internal static void MoveEntitiesToDiscardAndTriggerFizzleOnSource(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, string actionProcessID, string subActionProcessID, List<MatchEntity> entitiesToMove)
        {
            List<ActionResolutionInfluencingFactorBase> movingPlayerInfluencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            MoveCardsModification movingPlayerMoveCardsModification = new MoveCardsModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID);

            foreach (MatchEntity fromOb in entitiesToMove)
            {
                if (fromOb is CardEntity cardEntityToMove)
                {
                    BoardPos discardPos = cardEntityToMove.isPlayer1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
                    foreach(CardEntity movedCard in stateInformation.matchOperation.workingBoard.MoveEntity(cardEntityToMove, discardPos, stateInformation, movingPlayerInfluencingFactors))
                    {
                        movingPlayerMoveCardsModification.AddMoveCard(movedCard, stateInformation, 0, 0);
                        MatchUtils.AddFizzleVfxModification(parentAction, selfEntity, stateInformation, actionProcessID, subActionProcessID, movedCard.entityID);
                    }
                    movingPlayerMoveCardsModification.WhoViews(!cardEntityToMove.isPlayer1, cardEntityToMove.isPlayer1);

                }
            }
            movingPlayerMoveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(movingPlayerInfluencingFactors);
            stateInformation.matchOperation.AddModification(movingPlayerMoveCardsModification);
        }

        /// <summary>
        /// Each card's index in its current zone is captured before any move, because moving cards
        /// changes the positions of those left behind.
        /// </summary>
        internal static void MoveEntitiesToVisiblePendingBasedOnIndices(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, string actionProcessID, string subActionProcessID, List<MatchEntity> entitiesToMove)
        {
            List<ActionResolutionInfluencingFactorBase> movingPlayerInfluencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            MoveCardsModification movingPlayerMoveCardsModification = new MoveCardsModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID);
            Dictionary<CardEntity, int> cardEntityToIndexDictionary = new Dictionary<CardEntity, int>();
            foreach (MatchEntity fromOb in entitiesToMove)
            {
                if (fromOb is CardEntity cardEntityToMove)
                {
                    // Each card must appear only once in entitiesToMove, because Dictionary.Add
                    // throws ArgumentException on a duplicate key.
                    cardEntityToIndexDictionary.Add(cardEntityToMove, MatchUtils.GetEntities(cardEntityToMove.currentPos, stateInformation).IndexOf(cardEntityToMove));
                }
            }
            foreach (MatchEntity fromOb in entitiesToMove)
            {
                if (fromOb is CardEntity cardEntityToMove)
                {
                    BoardPos pendingPos = cardEntityToMove.isPlayer1 ? BoardPos.Player1VisiblePending : BoardPos.Player2VisiblePending;
                    foreach (CardEntity movedCard in stateInformation.matchOperation.workingBoard.MoveEntity(cardEntityToMove, pendingPos, stateInformation, movingPlayerInfluencingFactors))
                    {
                        // A moved card not in the dictionary, such as one moved along with
                        // another, is recorded with index 0.
                        int oldIndex = cardEntityToIndexDictionary.GetValueOrDefault(movedCard);
                        movingPlayerMoveCardsModification.AddMoveCard(movedCard, stateInformation, oldIndex, 0);
                    }
                    movingPlayerMoveCardsModification.WhoViews(!cardEntityToMove.isPlayer1, cardEntityToMove.isPlayer1);

                }
            }
            movingPlayerMoveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(movingPlayerInfluencingFactors);
            stateInformation.matchOperation.AddModification(movingPlayerMoveCardsModification);
        }
    }
}
