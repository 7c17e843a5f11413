/*
 * Moves the cards picked by the from grouping to moveToPos, with optional shuffles of the source,
 * the destination or the moved cards themselves. RunSubAction resolves and filters the entities,
 * lets prize-redirect status effects change the destination, groups the cards by their current
 * board position and passes each group to MoveCardEntityGroup. MoveCardEntityGroup moves the group
 * on the working board and queues a MoveCardsModification that records who sees the cards and
 * their start and end indices. The private underscore fields are reset at the start of each run
 * and shared by all helpers. Fragment cards crossing into or out of play are reported in a
 * separate modification.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using MatchLogic.Utils;

namespace MatchLogic
{
    [Serializable]
    public class MoveCards : SubAction
    {
        #region JSON serialized variables
        [JsonProperty]
        public EntityGrouping from = new EntityGrouping();
        [JsonProperty]
        public bool revealCardToOwner;
        [JsonProperty]
        public bool revealCardToOpponent;
        /// <summary>
        /// Where the cards go. Each group's owner side turns it into a board position, and a prize
        /// redirect can replace it for one run through _movingToPosition.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EntityPosition.Hand)]
        public EntityPosition moveToPos;
        /// <summary>
        /// With shuffleFromLocation also set, the source positions are shuffled before the move.
        /// With neither location flag set, the moved cards themselves are shuffled after the move
        /// by OnlyShuffleBeforeMove.
        /// </summary>
        [JsonProperty]
        public bool shuffleBeforeMove;
        /// <summary>
        /// Shuffles the source after the move when the selection was partial. When nothing could be
        /// moved, the first source position is still shuffled if it holds cards.
        /// </summary>
        [JsonProperty]
        public bool shuffleFromLocation;
        /// <summary>
        /// Shuffles the destination after a group moves. When nothing is moved, the destination is
        /// shuffled only if willTouchDeck is also set.
        /// </summary>
        [JsonProperty]
        public bool shuffleToLocation;
        /// <summary>
        /// Copied into _ignorePrizeCardsTakenTracking at the start of each run. A ModifyMovement
        /// prize redirect can overwrite that copy.
        /// </summary>
        [JsonProperty]
        public bool ignorePrizeCardsTaken;
        [JsonProperty]
        public bool ignoreMovementTracking;

		/// <summary>
		/// While MoveEntity runs for each card, the card carries a CardSpecializedState of
		/// RetreatEnergyDiscard, which is cleared right after.
		/// </summary>
		[JsonProperty]
		public bool isRetreatDiscard;

		[JsonProperty]
		[DefaultValue(false)]
		public bool shouldDiscardAttachedCardsWhenMovingOutOfPlay;

		/// <summary>
		/// Read only when nothing is moved, where it must be set together with shuffleToLocation
		/// for the destination to be shuffled.
		/// </summary>
		[JsonProperty]
		public bool willTouchDeck; // Run subaction will check for a change to the destination state
        #endregion

        /// <summary>
        /// Decides separately for each player whether the moved cards are shown; used only by
        /// DeterminePlayerReveals.
        /// </summary>
        [JsonIgnore]
        private readonly MoveCardsRevealEvaluator _moveCardsRevealEvaluator = new MoveCardsRevealEvaluator();

        #region Non-serialized variables
        /// <summary>
        /// Working destination for the current run. It starts as moveToPos and may be replaced by
        /// CheckForModifyPrizeTakenMovement, and GetLocParams reads the value left by the last run.
        /// </summary>
        [JsonIgnore]
        private EntityPosition _movingToPosition;
        [JsonIgnore]
        private bool _ignorePrizeCardsTakenTracking = false;
        /// <summary>
        /// Set by MoveCardEntityGroup to the number of cards its group moved. Each group overwrites
        /// it, and both RunSubAction's result and a group's shuffles depend on it.
        /// </summary>
        [JsonIgnore]
        private int _numberOfCardsMoved;
        #endregion


        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity
            , StateInformation stateInformation)
        {
            // Both process IDs tag every modification this run queues, including the shuffle,
            // fizzle and UI trigger ones.
            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // Per-run copies are reset here so that a redirect applied in an earlier run does not
            // carry over.
            _movingToPosition = moveToPos;
            _ignorePrizeCardsTakenTracking = ignorePrizeCardsTaken;
            _numberOfCardsMoved = 0;
            List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers = new List<ActionResolutionInfluencingFactorBase>();

            // Runs before the entities below are resolved, so that resolution sees the source
            // after any shuffle.
            if (shuffleBeforeMove)
            {
                ShuffleBeforeMove(actionProcessID, subActionProcessID, parentAction, selfEntity, stateInformation);
            }

            List<MatchEntity> entities = GetValidEntities(parentAction, selfEntity, stateInformation);
            // If resolving the grouping started a player selection, nothing moves yet. When that
            // selection puts a card into the active spot from a grouping that includes the bench,
            // its method is switched to DragActive.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                var previousSelection = stateInformation.matchOperation.GetPreviousSelection().variableSelection as EntitySelection;
                if (previousSelection != null && _movingToPosition == EntityPosition.Active)
                {
                    if (from.entityLocations.Any(location => location.entityPositions.Contains(EntityPosition.Bench)))
                        previousSelection.OverrideSelectionMethod(VariableSelectionSettings.SelectionMethod.DragActive);
                }
                return false;
            }

            // A card going into play is dropped if an active BlockCardPlay effect tagged
            // BlockCardPlay accepts it as incoming. The backward loop keeps RemoveAt from skipping
            // entries, and break stops at the first matching effect.
            if (_movingToPosition == EntityPosition.Active || _movingToPosition == EntityPosition.Bench)
            {
                for (int i = entities.Count - 1; i >= 0; i--)
                {
                    foreach (var pair in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(BlockCardPlay), entities[i], stateInformation))
                    {
                        var blockCardPlayStatusEffect = pair.statusEffect as BlockCardPlay;
                        if (blockCardPlayStatusEffect != null && blockCardPlayStatusEffect.effectTag == BlockCardPlay.EffectTag.BlockCardPlay && blockCardPlayStatusEffect.DoesIncomingMeetConditions(entities[i], stateInformation))
                        {
                            entities.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            if (!entities.Any())
            {
                if (shuffleFromLocation && from.entityLocations.Any())
                {   //If there are no entities to move from this location we still want it to shuffle
                    //This situation happens when things are retreated when the prize card locations is empty.
                    BoardPos fromBoardPos = from.entityLocations[0].GetBoardPos(selfEntity, stateInformation);
                    // The grouping gave nothing, so cards are read straight from the first
                    // location's board position, and shuffle blocking is checked against the first
                    // card found there.
                    var fromEntities = MatchUtils.GetEntities(fromBoardPos, stateInformation);
                    if (fromEntities.Count > 0) //If there any entities and there were none to move it should still shuffle
                    {
                        if(!MatchUtils.IsSubActionBlocked(fromEntities[0], new SubActionDataObject{SubActionType = SubActionType.ShuffleCards }, parentAction, false, stateInformation))
                            if (MatchUtils.ShuffleCardsAtBoardPos(fromBoardPos, stateInformation)) //If for some reason there are no valid cards to move it should still shuffle the deck.
                            {

                                ActionModification shuffleCardsAction = new ShuffleCardsModification(fromBoardPos, parentAction, selfEntity, actionProcessID, subActionProcessID);
                                stateInformation.matchOperation.AddModification(shuffleCardsAction);
                            }
                    }
                }

                if (shuffleToLocation && willTouchDeck)
                {
                    // Uses selfEntity's side because no moved card is left to take an owner from.
                    BoardPos toLoc = EntityLocation.GetBoardPosFromLocation(selfEntity.isPlayer1, _movingToPosition);
                    ShuffleBoardPosition(toLoc, actionProcessID, subActionProcessID, parentAction, selfEntity, stateInformation);
                }

                return false;
            }

            // Prize redirects are checked for all entities before grouping, so a changed
            // destination applies to every group of this run.
            if (!_ignorePrizeCardsTakenTracking)
            {
                CheckForModifyPrizeTakenMovement(entities, stateInformation, moveCardsEffectModifiers);
            }

            // Grouping by current board position gives each group one source for index lookups,
            // reveals and shuffles. For example, two cards from the deck and one from the discard
            // make two groups and two MoveCardsModifications.
            var entitiesToMoveKeyedOnBoardPos = new Dictionary<BoardPos, List<MatchEntity>>();
            foreach (var entityToMove in entities)
            {
                if (!entitiesToMoveKeyedOnBoardPos.ContainsKey(entityToMove.currentPos))
                {
                    entitiesToMoveKeyedOnBoardPos.Add(entityToMove.currentPos, new List<MatchEntity>());
                }

                entitiesToMoveKeyedOnBoardPos[entityToMove.currentPos].Add(entityToMove);
            }

            foreach (var boardPos in entitiesToMoveKeyedOnBoardPos.Keys)
            {
                MoveCardEntityGroup(parentAction, selfEntity, stateInformation, entitiesToMoveKeyedOnBoardPos[boardPos], actionProcessID, subActionProcessID, moveCardsEffectModifiers);
            }

            return _numberOfCardsMoved > 0;
        }

        /// <summary>
        /// The first card of the group gives both the source position and the owner side used for
        /// the destination, so every card in the group goes to that owner's board position.
        /// </summary>
        private void MoveCardEntityGroup(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, List<MatchEntity> copyOfEntitiesToMove, string actionProcessID, string subActionProcessID, List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers)
        {
            var moveCardsModification = new MoveCardsModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID);

            BoardPos fromBoardPos = copyOfEntitiesToMove[0].currentPos;
            var toBoardPos = EntityLocation.GetBoardPosFromLocation(copyOfEntitiesToMove[0].isPlayer1, _movingToPosition);
            // An EntityPosition with no board mapping ends the run with an exception instead of
            // moving cards to no location.
            if (toBoardPos == BoardPos.NONE)
            {
                throw new ArgumentOutOfRangeException("toBoardPos", $"Attempting to move to unknown location {_movingToPosition}.");
            }

            DeterminePlayerReveals(copyOfEntitiesToMove, fromBoardPos, toBoardPos, moveCardsModification, selfEntity);

            // Source indices are taken before any card moves, so the modification can report where
            // each card started. A card not found there records -1.
            List<MatchEntity> startingBoardState = MatchUtils.GetEntities(fromBoardPos, stateInformation);

            Dictionary<CardEntity, int> startingCardIndices = new Dictionary<CardEntity, int>();
            foreach (CardEntity cardEntity in copyOfEntitiesToMove)
            {
                startingCardIndices.Add(cardEntity, startingBoardState.IndexOf(cardEntity));
            }

            // When this condition holds, the starting indices recorded above are replaced with
            // randomized ones before any card moves, so AddMoveCard later reports those values
            // instead of the real deck positions.
            if (fromBoardPos == BoardPos.Player1Deck || fromBoardPos == BoardPos.Player2Deck && startingBoardState.Count > 1 && copyOfEntitiesToMove.Count > 1)
            {
                RandomizeStartingDeckIndices(copyOfEntitiesToMove, startingBoardState, startingCardIndices, stateInformation);
            }

            List<CardEntity> entitiesMoved = new List<CardEntity>();

            HashSet<CardEntity> fragmentedCardsMoved = new HashSet<CardEntity>();
            string mainFragmentId = string.Empty;
            // The list can shrink while this loop runs: MoveEntityOnBoard removes later entries
            // that moved along with the current card, so they are not moved twice.
            for (var i = 0; i < copyOfEntitiesToMove.Count; i++)
            {
                CardEntity cardEntity = copyOfEntitiesToMove[i] as CardEntity;
                if (cardEntity == null)
                    continue;

                // A main fragment crossing between in play and out of play is tracked together
                // with its attached fragments. These cards are left out of the main modification
                // and reported by CreateFragmentMoveModification, and mainFragmentId keeps the
                // last such card.
                if (cardEntity.mainFragmentCard)
                {
                    bool fromOutOfPlay = MatchUtils.IsOutOfPlay(cardEntity.currentGamePos);
                    bool toOutOfPlay = MatchUtils.IsOutOfPlay(toBoardPos);
                    if (fromOutOfPlay != toOutOfPlay)
                    {
                        mainFragmentId = cardEntity.entityID;
                        fragmentedCardsMoved.Add(cardEntity);
                        foreach (var attachedFragmentCard in cardEntity.attachedDaldedor.Where(attachedDaldedor => attachedDaldedor.attachedFragmentCard))
                        {
                            fragmentedCardsMoved.Add(attachedFragmentCard);
                        }
                    }
                }

                entitiesMoved.AddRange(MoveEntityOnBoard(cardEntity, copyOfEntitiesToMove, startingCardIndices, toBoardPos, i, stateInformation, moveCardsEffectModifiers));

                _numberOfCardsMoved = entitiesMoved.Count;

                // With tracking on, prize-taken metadata is set for each card. With tracking off,
                // the owner's prize total metadata is still recomputed when the card comes from a
                // prize or goes to a prize position.
                if (!_ignorePrizeCardsTakenTracking)
                {
                    MatchUtils.SetMetaDataForPrizeCardsTaken(selfEntity, cardEntity, parentAction, toBoardPos, actionProcessID, subActionProcessID, stateInformation);
                }
                else if (MatchUtils.CardIsComingFromPrize(selfEntity, cardEntity, toBoardPos) || toBoardPos == BoardPos.Player1Prize || toBoardPos == BoardPos.Player2Prize)
                {
                    PlayerEntity playerEntity = cardEntity.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                    SetMetaDataModification metaDataModification = new SetMetaDataModification(parentAction, selfEntity, actionProcessID, subActionProcessID);
                    MatchUtils.SetPlayerPrizesTakenTotalMetaData(playerEntity, stateInformation, selfEntity, metaDataModification);
                }
            }

            // Final indices are read only after the whole group has moved, so each one reflects
            // the finished board. Extra cards added by MoveEntityOnBoard already have a starting
            // index, so the dictionary lookup finds them.
            foreach (CardEntity cardEntity in entitiesMoved)
            {
                if (!fragmentedCardsMoved.Contains(cardEntity))
                {
                    int finalCardIndex = MatchUtils.GetEntities(cardEntity.currentPos, stateInformation).IndexOf(cardEntity);
                    moveCardsModification.AddMoveCard(cardEntity, stateInformation, startingCardIndices[cardEntity], finalCardIndex, ignoreMovementTracking);
                }
            }

            // The modifier list is shared by all groups of the run, so redirect factors from
            // CheckForModifyPrizeTakenMovement are attached to every group's modification.
            moveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(moveCardsEffectModifiers);

            stateInformation.matchOperation.AddModification(moveCardsModification);

            if (fragmentedCardsMoved.Count > 0)
            {
                CreateFragmentMoveModification(parentAction, selfEntity, actionProcessID, subActionProcessID, mainFragmentId, toBoardPos, fragmentedCardsMoved, startingCardIndices, stateInformation, moveCardsEffectModifiers);
            }

            // The group's shuffles are skipped when the moved count is zero.
            if (_numberOfCardsMoved <= 0)
            {
                return;
            }

            HandleShuffle(copyOfEntitiesToMove, fromBoardPos, toBoardPos, actionProcessID, subActionProcessID, parentAction, selfEntity, stateInformation);
        }

        /// <summary>
        /// Resolves and filters the from grouping. Both RunSubAction and ShuffleBeforeMove call it,
        /// so one run can resolve the grouping twice.
        /// </summary>
        internal List<MatchEntity> GetValidEntities(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            var entityGroupingCalculationResult = from.CalculateEntitiesInGrouping(selfEntity,stateInformation);
            var entities = entityGroupingCalculationResult.EntitiesInGrouping;
            // Ordered results are reversed unless the destination is DeckBottom. For example,
            // ordered A, B, C are moved as C, B, A to any other destination.
            if (entityGroupingCalculationResult.EntitiesAreInOrder && _movingToPosition != EntityPosition.DeckBottom)
            {
                entities.Reverse();
            }

            // Blocked entities are removed from entities in place; the returned list is used only
            // to queue fizzle effects.
            var blockedEntities = MatchUtils.RemoveBlockedSubActionEntities(entities,
                SubActionType.MoveCards, selfEntity, parentAction, false, stateInformation);

            foreach(var entity in blockedEntities)
            {
                var currentPlayerSelection = stateInformation != null ? stateInformation.matchOperation?.GetPreviousSelection() : null;
                if (currentPlayerSelection == null)
                    continue;
                // One fizzle effect is queued per blocked entity, and only when the previous
                // selection is complete and came from selfEntity.
                if (currentPlayerSelection.isComplete && currentPlayerSelection.originCardEntityID == selfEntity.entityID)
                {
                    MatchUtils.AddFizzleVfxModification(parentAction, selfEntity, stateInformation, stateInformation.matchOperation.GetCurrentAction().actionProcessID, stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID(), entity.entityID);
                }
            }

            RemoveInvalidVUnionCards(entities, _movingToPosition);

            return entities;
        }

        /// <summary>
        /// Shuffles each distinct source board position before the move. It needs
        /// shuffleFromLocation, at least one valid entity and a partial selection, and the HashSet
        /// stops a position shared by several locations from being shuffled twice.
        /// </summary>
        private void ShuffleBeforeMove(string actionProcessID, string subActionProcessID, MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (!shuffleFromLocation)
                return;
            var entities = GetValidEntities(parentAction, selfEntity, stateInformation);
            if (!entities.Any())
                return;
            var locations = new HashSet<BoardPos>();
            foreach (var entityLocation in from.entityLocations)
            {
                locations.Add(entityLocation.GetBoardPos(selfEntity, stateInformation));
            }

            if (!locations.Any())
                return;

            foreach (var boardPos in locations)
                ShuffleFromLocationThatWasAPartialSelection(
                    boardPos,
                    actionProcessID,
                    subActionProcessID,
                    parentAction,
                    selfEntity,
                    stateInformation);
        }

        private void ShuffleFromLocationThatWasAPartialSelection(BoardPos fromLocation, string actionProcessID,
            string subActionProcessID, MatchAction parentAction, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            if (!from.WasAPartialSelection(stateInformation)) return;

            ShuffleBoardPosition(fromLocation, actionProcessID, subActionProcessID, parentAction, selfEntity, stateInformation);
        }

        /// <summary>
        /// Queues a ShuffleCardsModification only when ShuffleCardsAtBoardPos reports a shuffle.
        /// The shuffleBeforeMovement flag mirrors shuffleBeforeMove even for shuffles done after
        /// the move.
        /// </summary>
        private void ShuffleBoardPosition(BoardPos boardPos, string actionProcessID, string subActionProcessID, MatchAction parentAction, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            if (!MatchUtils.ShuffleCardsAtBoardPos(boardPos, stateInformation)) return;
            ActionModification shuffleCardsAction = new ShuffleCardsModification(
                boardPos,
                parentAction,
                selfEntity,
                actionProcessID, subActionProcessID,
                shuffleBeforeMovement: shuffleBeforeMove);
            stateInformation.matchOperation.AddModification(shuffleCardsAction);
        }

        /// <summary>
        /// Shuffles the group's own entity list rather than a board position, using a seed from the
        /// match's seed generator. When the destination is out of play, each card's attached cards
        /// are detached and appended to the list if absent, and each card's address is recorded.
        /// Appended entries are visited by the same loop because the bound is re-read on each pass,
        /// and with an in-play destination the recorded list stays empty.
        /// </summary>
        private void OnlyShuffleBeforeMove(List<MatchEntity> fromEntities, BoardPos toBoardPos,
            string actionProcessID, string subActionProcessID, MatchAction parentAction, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            var moveToOutOfPlay = MatchUtils.IsOutOfPlay(toBoardPos);
            var shuffledCards = new List<CardAddress>();
            for (var index = 0; index < fromEntities.Count; index++)
            {
                var entityToMove = fromEntities[index];
                if (moveToOutOfPlay)
                {
                    if (entityToMove is CardEntity card)
                    {
                        shuffledCards.Add(new CardAddress(card, stateInformation));
                        foreach (var attachedCard in card.AllAttachedCards())
                        {
                            card.DetachCard(attachedCard);
                            if (!fromEntities.Any(fromEntity => fromEntity.entityID.Equals(attachedCard.entityID)))
                            {
                                fromEntities.Add(attachedCard);
                            }
                        }
                    }
                }
            }

            fromEntities.ShuffleList(new SystemRandomNumberGenerator(stateInformation.matchOperation.RandomSeedGenerator.GetRandomSeed()));
            var shuffleCardsAction = new ShuffleCardsModification(shuffledCards, BoardPos.NONE, parentAction, selfEntity,
                actionProcessID, subActionProcessID, shuffleBeforeMovement: shuffleBeforeMove);
            stateInformation.matchOperation.AddModification(shuffleCardsAction);
        }

        /// <summary>
        /// Called only after a group moved cards. The source shuffle is skipped when
        /// shuffleBeforeMove is set, since ShuffleBeforeMove already covered it. The destination is
        /// shuffled whenever shuffleToLocation is set, and the moved cards are shuffled only when
        /// shuffleBeforeMove is the sole shuffle flag.
        /// </summary>
        private void HandleShuffle(List<MatchEntity> copyOfFromEntities, BoardPos fromLocation, BoardPos toBoardPos, string actionProcessID, string subActionProcessID, MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (!shuffleBeforeMove && shuffleFromLocation && from.WasAPartialSelection(stateInformation))
            {
                ShuffleFromLocationThatWasAPartialSelection(fromLocation, actionProcessID, subActionProcessID,
                    parentAction, selfEntity, stateInformation);
            }

            if (shuffleToLocation)
            {
                ShuffleBoardPosition(toBoardPos, actionProcessID, subActionProcessID, parentAction, selfEntity,
                    stateInformation);
            }

            if (shuffleBeforeMove && !shuffleToLocation && !shuffleFromLocation)
                OnlyShuffleBeforeMove(copyOfFromEntities, toBoardPos, actionProcessID, subActionProcessID, parentAction, selfEntity, stateInformation);
        }

        private void CheckForModifyPrizeTakenMovement(List<MatchEntity> fromEntities, StateInformation stateInformation, List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers)
        {
            foreach (var entityToMove in fromEntities)
            {
                var statusEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyMovement), entityToMove, stateInformation);

                var typedAppliedStatusEffects = new Dictionary<EntityPosition, TypedAppliedStatusEffect<ModifyMovement>>();
                foreach (var statusEffect in statusEffects)
                {
                    var modifyMovementStatusEffect = statusEffect.statusEffect as ModifyMovement;
                    // Only prize cards are redirected. Of several effects with the same destination,
                    // the first is kept.
                    if (modifyMovementStatusEffect != null && modifyMovementStatusEffect.effectTag == ModifyMovement.EffectTag.PrizeMoveToLocation && entityToMove.currentPos.IsPrize()
                        && !typedAppliedStatusEffects.ContainsKey(modifyMovementStatusEffect.moveToPos))
                    {
                        typedAppliedStatusEffects.Add(modifyMovementStatusEffect.moveToPos, TypedAppliedStatusEffect<ModifyMovement>.GetInstance(statusEffect, modifyMovementStatusEffect));
                    }
                }

                // When several destinations remain, EntityPositionPriorityChooser picks one. The
                // chosen effect is recorded as an influencing factor for this card.
                if (typedAppliedStatusEffects.Count > 0)
                {
                    var entityPositionPriorityChooser = new EntityPositionPriorityChooser();
                    if (typedAppliedStatusEffects.TryGetValue(entityPositionPriorityChooser.GetPriorityForPrizeTakenOverrideMovement(typedAppliedStatusEffects.Keys.ToList()), out var typedAppliedStatusEffect))
                    {
                        moveCardsEffectModifiers.Add(StatusEffectInfluencingFactor.GetInstance(
                            typedAppliedStatusEffect.AppliedStatusEffect,
                            new CardAddress(entityToMove, stateInformation)));
                        // These are run-wide fields, so when several entities are redirected, the
                        // last one checked sets the destination and the tracking flag for every
                        // group.
                        _movingToPosition = typedAppliedStatusEffect.TypedStatusEffect.moveToPos;
                        _ignorePrizeCardsTakenTracking = typedAppliedStatusEffect.TypedStatusEffect.ignorePrizeCardsTakenTracking;
                    }
                }
            }
        }

        /// <summary>
        /// Moves one card on the working board and returns every card that MoveEntity moved with
        /// it.
        /// </summary>
        private List<CardEntity> MoveEntityOnBoard(CardEntity cardToMove, IList<MatchEntity> fromEntities, IDictionary<CardEntity, int> startingCardIndices, BoardPos toBoardPos, int moveIndex, StateInformation stateInformation, List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers)
        {
            AddSpecializedMovementFlagsToCard(cardToMove);

            // Passed as MoveEntity's top-of-deck argument and true only when the destination is
            // DeckBottom.
            bool isMovingToTopOfDeck = _movingToPosition == EntityPosition.DeckBottom;

            var movedCards = stateInformation.matchOperation.workingBoard.MoveEntity(cardToMove, toBoardPos, stateInformation, moveCardsEffectModifiers, isMovingToTopOfDeck, shouldDiscardAttachedCardsWhenMovingOutOfPlay);

            RemoveSpecializedMovementFlagsOnCard(cardToMove);

            // Each card that moved along is removed from the group list, searching only positions
            // after moveIndex, so the caller's loop never moves it again.
            foreach (var movedCard in movedCards)
            {
                for (int i = fromEntities.Count - 1; i > moveIndex; i--)
                {
                    if (fromEntities[i].entityID.Equals(movedCard.entityID))
                    {
                        fromEntities.RemoveAt(i);
                        break;
                    }
                }
            }

            // Extra moved cards inherit the first moved card's starting index, or 0 if it has
            // none, so AddMoveCard later finds an entry for each. For example, a card from index 3
            // that moves with two others records 3 for all three.
            if (movedCards.Count <= 1) return movedCards;

            var cardEntity = movedCards[0];
            int index = startingCardIndices.ContainsKey(cardEntity) ? startingCardIndices[cardEntity] : 0;
            for (int i = 1; i < movedCards.Count; i++)
            {
                cardEntity = movedCards[i];
                if (!startingCardIndices.ContainsKey(cardEntity))
                {
                    startingCardIndices.Add(cardEntity, index);
                }
            }
            return movedCards;
        }

        /// <summary>
        /// Reports the fragment cards kept out of the main modification. Going out of play, a
        /// VUnion UI trigger keyed on mainFragmentId is queued first and every fragment card is
        /// recorded. Going into play, only main fragment cards are recorded, and a card with no
        /// starting index records -1.
        /// </summary>
        private void CreateFragmentMoveModification(MatchAction parentAction, MatchEntity selfEntity, string actionProcessID, string subActionProcessID, string mainFragmentId, BoardPos toBoardPos, HashSet<CardEntity> fragmentedCardsMoved, IReadOnlyDictionary<CardEntity, int> startingCardIndices, StateInformation stateInformation, List<ActionResolutionInfluencingFactorBase> moveCardsEffectModifiers)
        {
            var moveToOutOfPlay = MatchUtils.IsOutOfPlay(toBoardPos);
            if (moveToOutOfPlay)
            {
                var triggerModification = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID, true, true, ClientTrigger.VUnion, 0, mainFragmentId);
                stateInformation.matchOperation.AddModification(triggerModification);
            }

            var moveCardsModification = new MoveCardsModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subActionProcessID);
            foreach (CardEntity cardEntity  in fragmentedCardsMoved)
            {
                if (!(cardEntity.mainFragmentCard || moveToOutOfPlay))
                    continue;;
                int finalCardIndex = MatchUtils.GetEntities(cardEntity.currentPos, stateInformation).IndexOf(cardEntity);
                int startCardIdx = startingCardIndices.GetValueOrDefault(cardEntity, -1);
                moveCardsModification.AddMoveCard(cardEntity, stateInformation, startCardIdx, finalCardIndex, ignoreMovementTracking);
            }

            moveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(moveCardsEffectModifiers);

            stateInformation.matchOperation.AddModification(moveCardsModification);
        }

        /// <summary>
        /// Replaces the recorded deck indices with random ones, using seeds from the match
        /// operation.
        /// </summary>
        private void RandomizeStartingDeckIndices(List<MatchEntity> fromEntities, List<MatchEntity> cardList, Dictionary<CardEntity, int> startingCardIndices, StateInformation stateInformation)
        {
            // Cards taken from the top, at positions 0 to n-1, get those same positions shuffled
            // among them. For example, three cards from 0, 1 and 2 might record 2, 0 and 1.
            if (CardsAreFromFront(fromEntities, cardList))
            {
                List<int> possibleStartingCardIndices = new List<int>();
                for (int i = 0; i < startingCardIndices.Count; i++)
                {
                    possibleStartingCardIndices.Add(i);
                }

                possibleStartingCardIndices.ShuffleList(new SystemRandomNumberGenerator(stateInformation.matchOperation.RandomSeedGenerator.GetRandomSeed()));
                int randomStartingCardIndicesIndex = 0;

                foreach (var cardEntity in new List<CardEntity>(startingCardIndices.Keys).Where(startingCardIndices.ContainsKey))
                {
                    startingCardIndices[cardEntity] = possibleStartingCardIndices[randomStartingCardIndicesIndex++];
                }
            }
            else if (CardsAreFromBottom(fromEntities, cardList))
            {
                List<int> possibleStartingCardIndices = new List<int>();
                for (int i = cardList.Count - 1; i >= cardList.Count - fromEntities.Count; i--)
                {
                    possibleStartingCardIndices.Add(i);
                }

                possibleStartingCardIndices.ShuffleList(new SystemRandomNumberGenerator(stateInformation.matchOperation.RandomSeedGenerator.GetRandomSeed()));
                int randomStartingCardIndicesIndex = 0;

                //Might as well randomize by position since it can improve animation behaviors later if we know the end position of movement

                foreach (var cardEntity in new List<CardEntity>(startingCardIndices.Keys).Where(startingCardIndices.ContainsKey))
                {
                    startingCardIndices[cardEntity] = possibleStartingCardIndices[randomStartingCardIndicesIndex++];
                }
            }
            else
            {
                // Otherwise a random start is drawn and the cards get consecutive positions from
                // it, wrapping to 0 at the end of the list. For example, a 10-card deck with 3
                // chosen gives range 6 and a start from 1 to 5, so a start of 4 records 4, 5 and
                // 6.
                Random random = new Random(stateInformation.matchOperation.GetRandomSeed());
                int range = cardList.Count - fromEntities.Count - 1;
                if (range < 1)
                    range = 1;
                int currentStartingCardIndex = random.Next(1, range);

                //Might as well randomize by position since it can improve animation behaviors later if we know the end position of movement

                foreach (CardEntity cardEntity in new List<CardEntity>(startingCardIndices.Keys))
                {
                    startingCardIndices[cardEntity] = currentStartingCardIndex++;
                    if (currentStartingCardIndex >= cardList.Count)
                    {
                        currentStartingCardIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// True when the chosen cards fill positions 0 to n-1 of the origin list, checked position
        /// by position. For example, chosen cards at 0 and 1 return true, while cards at 0 and 2
        /// stop at position 1 and return false; an empty choice returns true.
        /// </summary>
        private bool CardsAreFromFront(IReadOnlyCollection<MatchEntity> chosenCards, IList<MatchEntity> originList)
        {
            var i = 0;
            while (i < chosenCards.Count)
            {
                if (!chosenCards.Any(card => originList.IndexOf(card) == i))
                    break;
                i++;
            }

            return i == chosenCards.Count;
        }

        /// <summary>
        /// Mirror check from the end of the list. For example, in a 5-card list with chosen cards
        /// at 4 and 3, the loop ends with i equal to 2, which matches 5 - 2 - 1, so the result is
        /// true.
        /// </summary>
        private bool CardsAreFromBottom(List<MatchEntity> chosenCards, List<MatchEntity> originList)
        {
            var i = originList.Count - 1;
            while (i >= originList.Count - chosenCards.Count)
            {
                if (!chosenCards.Any(card => originList.IndexOf(card) == i))
                    break;
                i--;
            }

            return i == originList.Count - chosenCards.Count - 1;
        }

        /// <summary>
        /// The tag is set with no player side or state information and lasts until canceled. In
        /// practice it lasts only for the MoveEntity call, because
        /// RemoveSpecializedMovementFlagsOnCard runs right after.
        /// </summary>
        private void AddSpecializedMovementFlagsToCard(CardEntity cardEntity)
        {
            if (cardEntity == null) return;

			if (isRetreatDiscard)
			{
				cardEntity.SetMetaData(MetaDataKey.CardSpecializedState, CardSpecializedState.RetreatEnergyDiscard.ToString(), false, null, PlayerDuration.UntilCanceled);
			}
        }

        /// <summary>
        /// Clears the whole CardSpecializedState entry, not only the retreat value.
        /// </summary>
        private void RemoveSpecializedMovementFlagsOnCard(CardEntity cardEntity)
        {
            if (cardEntity == null) return;

            if (isRetreatDiscard)
            {
                cardEntity.ClearMetaData(MetaDataKey.CardSpecializedState);
            }
        }

        /// <summary>
        /// KeyRule: VUnion fragments can only move to active and bench areas if they are fragments in order to incentivize fragment selection strategy.
        /// </summary>
        private void RemoveInvalidVUnionCards(List<MatchEntity> fromEntities, EntityPosition toPosition)
        {
            if (fromEntities == null) return;
            if (toPosition != EntityPosition.Active && toPosition != EntityPosition.Bench) return;

            // Entities that are not cards stay, and so do VUnion cards that are main or attached
            // fragments. The backward loop keeps RemoveAt from skipping entries.
            for (int i = fromEntities.Count - 1; i >= 0; i--)
            {
                if (!(fromEntities[i] is CardEntity cardEntity) || !cardEntity.cardProperties.Contains(CardProperty.VUnion) || cardEntity.mainFragmentCard || cardEntity.attachedFragmentCard)
                    continue;

                fromEntities.RemoveAt(i);
            }
        }

        /// <summary>
        /// Uses the first card's owner and the source and destination positions to decide whether
        /// each player sees the group, and stores both answers with WhoViews.
        /// </summary>
        private void DeterminePlayerReveals(List<MatchEntity> fromEntities, BoardPos fromBoardPos, BoardPos toBoardPos, MoveCardsModification moveCardsModification, MatchEntity selfEntity)
        {
            if (fromEntities == null || fromEntities.Count == 0) return;

            PlayerNumber movedCardsPlayerNumber = fromEntities[0].isPlayer1 ? PlayerNumber.Player1 : PlayerNumber.Player2;

            EntityCategoryPlayerSubset? categorySubset = from.entitySelectionSettings?.selectionPlayer;
            EntityPosition fromEntityPosition = MatchUtils.ToEntityPos(fromBoardPos);
            EntityPosition toEntityPosition = MatchUtils.ToEntityPos(toBoardPos);

            // Stays NONE unless the grouping's selection player is SelfPlayer or SelfOpponent. In
            // those cases the matching evaluator maps selfEntity to a side.
            PlayerNumber willBecomeSelfPlayer = PlayerNumber.NONE;
            if (categorySubset == EntityCategoryPlayerSubset.SelfPlayer)
            {
                willBecomeSelfPlayer = new SelfPlayerCategorySubsetEvaluator().CorrespondsToPlayer1(selfEntity, null)
                    ? PlayerNumber.Player1
                    : PlayerNumber.Player2;
            }
            else if (categorySubset == EntityCategoryPlayerSubset.SelfOpponent)
            {
                willBecomeSelfPlayer = new SelfOpponentCategorySubsetEvaluator().CorrespondsToPlayer1(selfEntity, null)
                    ? PlayerNumber.Player1
                    : PlayerNumber.Player2;
            }

            bool player1ShouldReveal = _moveCardsRevealEvaluator.ShouldRevealToPlayer(PlayerNumber.Player1,
                movedCardsPlayerNumber, fromEntityPosition, toEntityPosition, revealCardToOwner, revealCardToOpponent,
                willBecomeSelfPlayer);
            bool player2ShouldReveal = _moveCardsRevealEvaluator.ShouldRevealToPlayer(PlayerNumber.Player2,
                movedCardsPlayerNumber, fromEntityPosition, toEntityPosition, revealCardToOwner, revealCardToOpponent,
                willBecomeSelfPlayer);
            moveCardsModification.WhoViews(player1ShouldReveal, player2ShouldReveal);
        }

        /// <summary>
        /// The destination parameter is the lower-cased name of _movingToPosition, so it reflects
        /// any redirect from the last run. For example, DeckBottom becomes deckbottom.
        /// </summary>
        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>() { new Tuple<string, string>("move_destination", _movingToPosition.ToString().ToLower()) };
        }

        #region Cloning Operations
        public override SubActionType GetSubActionType()
        {
            return SubActionType.MoveCards;
        }
        #endregion
    }
}
