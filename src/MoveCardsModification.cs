/*
 * Records the card moves made by one action, counts match statistics as each move is recorded,
 * hides moves from a player who may not see them, and turns the recorded moves into match events.
 * Each AddMoveCard overload skips cards sitting at a hidden pending position; otherwise it updates
 * battle counters on the working board, registers the card as updated and appends a MoveCardDelta
 * with from and to addresses. WhoViews sets the reveal flags that Privatize and PrintInheritor
 * read. GetEventsTriggeredByModification pairs every updated entity with every delta through
 * MoveCardsEventProvider, and GetCardsPlayedByPlayerDuringModification yields the cards whose
 * delta counts as a move into play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace MatchLogic
{
    [System.Serializable]
    public class MoveCardsModification : ActionModification, ICardsPlayedDuringModificationEvaluator
    {
        /// <summary>
        /// Set only through WhoViews or the deserializer; it stays false otherwise, so Privatize
        /// then treats the moves as unrevealed to player 1.
        /// </summary>
        [JsonProperty]
        public bool revealToP1 { get; private set; }

        [JsonProperty]
        public bool revealToP2 { get; private set; }

        [JsonProperty]
        public List<MoveCardDelta> moveCardDeltas = new List<MoveCardDelta>();

        [JsonConstructor]
        public MoveCardsModification() { }

        /// <summary>
        /// Only the action's guid and the origin entity's ID are handed to the base class; the
        /// action and entity objects themselves are not stored here.
        /// </summary>
        public MoveCardsModification(MatchAction modificationAction, MatchEntity modificationOrigin, BoardPos originPos, string actionProcessID, string subActionProcessID)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID, originPos, null) { }

        /// <summary>
        /// Reads the card's own previousPos and currentPos, so the card must already be at its new
        /// position when this is called. A card at a hidden pending position is dropped entirely:
        /// no counters, no updated entity, no delta. ignoreMovementTracking skips only the
        /// statistics; the move is still recorded.
        /// </summary>
        public void AddMoveCard(CardEntity cardEntity, StateInformation stateInformation, int startIndex = 0, int endIndex = 0, bool ignoreMovementTracking = false)
        {
            if (cardEntity.currentPos == BoardPos.Player1HiddenPending || cardEntity.currentPos == BoardPos.Player2HiddenPending)
            {
                return;
            }
            UpdateMatchBattleFlags(ignoreMovementTracking, cardEntity, stateInformation);

            AddUpdatedEntity(cardEntity);
            moveCardDeltas.Add(new MoveCardDelta(cardEntity, startIndex, endIndex));
        }

        /// <summary>
        /// The delta uses the given oldPos and targetPos, but UpdateMatchBattleFlags still reads
        /// the card's own previousPos and currentPos, so the statistics follow the card's state
        /// rather than these arguments; tracking is never skipped in this overload.
        /// </summary>
        public void AddMoveCard(CardEntity cardEntity, BoardPos targetPos, BoardPos oldPos, StateInformation stateInformation, int startIndex = 0, int endIndex = 0)
        {
            if (cardEntity.currentPos == BoardPos.Player1HiddenPending || cardEntity.currentPos == BoardPos.Player2HiddenPending)
            {
                return;
            }
            UpdateMatchBattleFlags(false, cardEntity, stateInformation);
            AddUpdatedEntity(cardEntity);
            moveCardDeltas.Add(new MoveCardDelta(cardEntity, oldPos, targetPos, startIndex, endIndex));
        }

        public void WhoViews(bool revealToP1, bool revealToP2)
        {
            this.revealToP1 = revealToP1;
            this.revealToP2 = revealToP2;
        }

        #region Privatized

        /// <summary>
        /// Rewrites this modification in place for one viewing player. It returns at once when both
        /// players see the move, and skips deltas whose card was revealed when recorded. Moves
        /// between deck and prize are hidden whatever the viewer and flags are. Any other move is
        /// hidden when its destination belongs to the viewer's opponent, the viewer is not revealed
        /// to, and the move is private or either player is in setup. For example, with isPlayer1
        /// true, revealToP1 false and a private move into a Player2 position, the ID goes into
        /// hiddenEffects and the delta is anonymised.
        /// </summary>
        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            if (revealToP1 && revealToP2)
                return;

            foreach (var delta in moveCardDeltas)
            {
                if (delta.isRevealed)
                    continue;

                if ((MatchUtils.IsDeck(delta.fromCardAddress.pos) && MatchUtils.IsPrize(delta.toCardAddress.pos)) ||
                    (MatchUtils.IsPrize(delta.fromCardAddress.pos) && MatchUtils.IsDeck(delta.toCardAddress.pos)))
                {
                    // The card's ID is taken for RemoveUpdatedEntity before PrivatizeID runs on
                    // the addresses, and a placeholder entity is added carrying only positions:
                    // the source position first, then the destination twice.
                    RemoveUpdatedEntity(delta.toCardAddress.entityID);
                    delta.fromCardAddress.PrivatizeID();
                    delta.toCardAddress.PrivatizeID();
                    entitiesToUpdate.Add(new CardEntity("PRIVATE", delta.fromCardAddress.pos, delta.toCardAddress.pos, delta.toCardAddress.pos, null));
                }
                else if (MatchUtils.IsPlayer1Pos(delta.toCardAddress.pos) != isPlayer1 && 
                         ((isPlayer1 && !revealToP1) || (!isPlayer1 && !revealToP2)) && 
                         (MatchUtils.IsMovePrivate(delta.fromCardAddress.pos, delta.toCardAddress.pos) || p1InSetup || p2InSetup))
                {
                    // Only this second case reports the ID through hiddenEffects; deck and prize
                    // swaps are anonymised without it.
                    hiddenEffects.Add(delta.toCardAddress.entityID);
                    RemoveUpdatedEntity(delta.toCardAddress.entityID);
                    delta.fromCardAddress.PrivatizeID();
                    delta.toCardAddress.PrivatizeID();
                    entitiesToUpdate.Add(new CardEntity("PRIVATE", delta.fromCardAddress.pos, delta.toCardAddress.pos, delta.toCardAddress.pos, null));
                }
            }
        }

        #endregion

        /// <summary>
        /// A false reveal flag is printed only when verbose, so the default output lists just the
        /// players the move is shown to.
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            var sb = new System.Text.StringBuilder();
            if (verbose || revealToP1)
            {
                sb.AppendLine($"RevealToP1: {revealToP1}");
            }
            if (verbose || revealToP2)
            {
                sb.AppendLine($"RevealToP2: {revealToP2}");
            }
            if (moveCardDeltas.Count > 0)
            {
                sb.AppendLine("MoveCardDeltas:");
                for (var index = 0; index < moveCardDeltas.Count; index++)
                {
                    sb.AppendLine("-MoveCardDelta " + index + "-");
                    sb.AppendLine("\t" + moveCardDeltas[index].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns without counting when the card or stateInformation is null, or when tracking is
        /// off. The two switches are independent: the first counts by where the card came from, the
        /// second by where it is now, so one move can update counters in both. For example, a card
        /// going from Player1Discard to Player1Hand adds 1 to player 1's CardsPulledFromDiscard and
        /// to the card's CardEntityTimesPulledFromDiscard, then matches no case in the second
        /// switch.
        /// </summary>
        private void UpdateMatchBattleFlags(bool ignoreMovementTracking, CardEntity cardEntity, StateInformation stateInformation)
        {
            if (cardEntity == null ||
                stateInformation == null ||
                ignoreMovementTracking)
            {
                return;
            }

            var workingBoard = stateInformation.matchOperation.workingBoard;
            switch (cardEntity.previousPos)
            {
                // A draw is counted only for a deck-to-hand move on the same side; a deck card
                // going anywhere else is not counted here.
                case BoardPos.Player1Deck when cardEntity.currentPos == BoardPos.Player1Hand: 
                    workingBoard.player1.IncrementMatchData(MatchBattleFlag.CardsDrawnFromDeck, 1);
                    cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesDrawn, 1);
                    break;
                case BoardPos.Player2Deck when cardEntity.currentPos == BoardPos.Player2Hand:
                    workingBoard.player2.IncrementMatchData(MatchBattleFlag.CardsDrawnFromDeck, 1);
                    cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesDrawn, 1);
                    break;
                // There is no destination guard, so leaving a discard pile for any position counts
                // as pulled from discard.
                case BoardPos.Player1Discard:
                    workingBoard.player1.IncrementMatchData(MatchBattleFlag.CardsPulledFromDiscard, 1);
                    cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesPulledFromDiscard, 1);
                    break;
                case BoardPos.Player2Discard:
                    workingBoard.player2.IncrementMatchData(MatchBattleFlag.CardsPulledFromDiscard, 1);
                    cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesPulledFromDiscard, 1);
                    break;
            }

            // Each case here returns, so at most one destination counter is updated per move.
            switch (cardEntity.currentPos)
            {
                case BoardPos.Player1Discard:
                    workingBoard.player1.IncrementMatchData(MatchBattleFlag.CardsDiscarded, 1);
                    cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesDiscarded, 1);
                    return;
                case BoardPos.Player2Discard:
                    workingBoard.player2.IncrementMatchData(MatchBattleFlag.CardsDiscarded, 1);
                    cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesDiscarded, 1);
                    return;
                // The when clause covers both patterns, so swapping a card between its owner's
                // bench and active spot is not counted as a play; only arrivals from elsewhere
                // count.
                case BoardPos.Player1Bench or BoardPos.Player1Active when cardEntity.previousPos != BoardPos.Player1Active
                                                                       && cardEntity.previousPos != BoardPos.Player1Bench:
                    var player = workingBoard.player1;
                    player.IncrementMatchData(MatchBattleFlag.CardsPlayedDaldedor, 1);
                    // A missing count reads as -1, so a card's first play stores 0, its second
                    // play 1, and so on.
                    cardEntity.SetMetaData(MetaDataKey.CardTimesPlayed,
                        cardEntity.GetMetaData<int>(MetaDataKey.CardTimesPlayed, -1) + 1);
                    // Marked as a starter only when it lands in the active spot while the player's
                    // PlayerSetupState metadata equals 0 and the match mode is not SINGLES;
                    // missing setup metadata reads as -1 and fails the test.
                    if (cardEntity.currentPos == BoardPos.Player1Active
                        && player.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1) == 0 
                        && player.GetMatchBattleFlagData(MatchBattleFlag.PlayerMatchMode) != (uint)MatchMode.SINGLES)
                    {
                        cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityIsStarter, 1);
                    }

                    return;
                case BoardPos.Player2Bench or BoardPos.Player2Active when cardEntity.previousPos != BoardPos.Player2Active
                                                                       && cardEntity.previousPos != BoardPos.Player2Bench:
                    var player2 = workingBoard.player2;
                    player2.IncrementMatchData(MatchBattleFlag.CardsPlayedDaldedor, 1);
                    cardEntity.SetMetaData(MetaDataKey.CardTimesPlayed, cardEntity.GetMetaData<int>(MetaDataKey.CardTimesPlayed, -1) + 1);
                    if (cardEntity.currentPos == BoardPos.Player2Active
                        && player2.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1) == 0  
                        && player2.GetMatchBattleFlagData(MatchBattleFlag.PlayerMatchMode) != (uint)MatchMode.SINGLES)
                    {
                        cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityIsStarter, 1);
                    }
                    return;
                // Only supporter and item formats are counted for this pending position; any other
                // format changes no counter and does not touch CardTimesPlayed.
                case BoardPos.Player1VisiblePending:
                    var format = cardEntity.GetCardFormat(workingBoard);
                    if (format == CardFormat.TrainerSupporter)
                    {
                        workingBoard.player1.IncrementMatchData(MatchBattleFlag.CardsPlayedSupporter, 1);
                    }
                    else if (format == CardFormat.TrainerItem)
                    {
                        workingBoard.player1.IncrementMatchData(MatchBattleFlag.CardsPlayedItem, 1);
                    }
                    return;
                case BoardPos.Player2VisiblePending:
                    var format2 = cardEntity.GetCardFormat(workingBoard);
                    if (format2 == CardFormat.TrainerSupporter)
                    {
                        workingBoard.player2.IncrementMatchData(MatchBattleFlag.CardsPlayedSupporter, 1);
                    }
                    else if (format2 == CardFormat.TrainerItem)
                    {
                        workingBoard.player2.IncrementMatchData(MatchBattleFlag.CardsPlayedItem, 1);
                    }
                    return;
                // The stadium position belongs to neither side, so the count goes to the card's
                // owner via isPlayer1.
                case BoardPos.BoardStadium:

                    if (cardEntity.isPlayer1)
                    {
                        workingBoard.player1.IncrementMatchData(MatchBattleFlag.CardsPlayedStadium, 1);
                    }
                    else
                    {
                        workingBoard.player2.IncrementMatchData(MatchBattleFlag.CardsPlayedStadium, 1);
                    }

                    cardEntity.SetMetaData(MetaDataKey.CardTimesPlayed, cardEntity.GetMetaData<int>(MetaDataKey.CardTimesPlayed, -1) + 1);
                    return;
            }
        }

        /// <summary>
        /// Starts from the base class's events. For each updated entity, every delta is offered to
        /// a MoveCardsEventProvider together with the entity found on the board, and any events it
        /// yields are kept. The counter restarts for each entity; when more than one delta yields
        /// events for the same entity, an error is logged once for each extra match, but all those
        /// events are still returned. For example, matches on deltas 0 and 2 keep both sets of
        /// events and log once. A null delta list ends the loop and leaves only the base events.
        /// </summary>
        public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            var matchEvents = base.GetEventsTriggeredByModification(board);
            foreach (var entity in this.updatedEntities)
            {
                var matchEntity = board.GetEntityByID(entity.entityID);
                if (moveCardDeltas == null)
                    break;

                int matchedDeltaCounter = 0;
                foreach (var delta in moveCardDeltas)
                {
                    MoveCardsEventProvider provider = new(matchEntity, actionGUID, delta, this);

                    List<MatchEvent> newEvents = provider.Resolve().ToList();
                    if(newEvents.Any())
                    {
                        matchEvents.AddRange(newEvents);
                        ++matchedDeltaCounter;
                        if (matchedDeltaCounter > 1)
                        {
                            PelnetorServiceLogger.Log("Expecting exactly one moveCardDelta " +
                                                     $"matching entity id `{matchEntity.entityID}` " +
                                                     $"but found `{matchedDeltaCounter}`", PelnetorServiceLogger.LogLevel.ERROR);
                        }
                    }
                }
            }

            return matchEvents;
        }

        // Interface for immediate conditions triggered during a modification.
        public IEnumerable<CardEntity> GetCardsPlayedByPlayerDuringModification(bool ownerPlayerIsPlayer1, MatchBoard matchBoard)
        {
            foreach (var delta in moveCardDeltas)
            {
                var card = matchBoard.GetEntityByID(delta.toCardAddress.entityID);
                var cardPlayedBelongsInCanvasOwner = card != null && card.OwnedBySamePlayer(ownerPlayerIsPlayer1);
                if (cardPlayedBelongsInCanvasOwner && delta.RepresentsMovementIntoPlay())
                {
                    if (card is CardEntity playedCard)
                    {
                        yield return playedCard;
                    }
                }
            }
        }
        #region Modified Entities

        [System.Serializable]
        public class MoveCardDelta
        {
            [JsonProperty]
            public CardAddress toCardAddress;
            [JsonProperty]
            public CardAddress fromCardAddress;
            [JsonProperty]
            public bool isRevealed;

            [JsonConstructor]
            public MoveCardDelta() { }

            /// <summary>
            /// Both addresses come from the card's own current and previous positions and parent
            /// IDs, so the card must already have moved.
            /// </summary>
            public MoveCardDelta(CardEntity cardEntity, int startIndex, int endIndex)
            {
                toCardAddress = new CardAddress(cardEntity.entityID, cardEntity.currentPos, endIndex, cardEntity.currentParentEntityID);
                fromCardAddress = new CardAddress(cardEntity.entityID, cardEntity.previousPos, startIndex, cardEntity.previousParentEntityID);
                isRevealed = cardEntity.HasMetaData(MetaDataKey.CardIsRevealed);
            }

            /// <summary>
            /// The positions come from the arguments, but both parent IDs still come from the
            /// card's current and previous parents.
            /// </summary>
            public MoveCardDelta(CardEntity cardEntity, BoardPos oldPos, BoardPos targetPos, int startIndex, int endIndex)
            {
                toCardAddress = new CardAddress(cardEntity.entityID, targetPos, endIndex, cardEntity.currentParentEntityID);
                fromCardAddress = new CardAddress(cardEntity.entityID, oldPos, startIndex, cardEntity.previousParentEntityID);
                isRevealed = cardEntity.HasMetaData(MetaDataKey.CardIsRevealed);
            }

            /// <summary>
            /// Names the card found under the destination ID; the ID line appears only when
            /// verbose, and the last line has no trailing newline.
            /// </summary>
            public string Print(MatchBoard board, bool verbose)
            {
                var entity = board.GetEntityByID(toCardAddress.entityID);
                var cardName = "";
                if (entity is CardEntity castedEntity)
                {
                    cardName = "CardName: " + castedEntity.cardName + " (" + castedEntity.cardSourceID + ")\n";
                }
                return cardName +
                       (verbose ? "EntityID: " + toCardAddress.entityID + "\n" : string.Empty) +
                       $"ToPos: {toCardAddress.pos}\n" +
                       $"PrevPos: {fromCardAddress.pos}";
            }

            /**
             * Checks whether the move from position to position represents a card that is not in the card resolver
             * local card pool to a position that the card resolver deems a card play location.
             */ 
            public bool RepresentsMovementIntoPlay()
            {
                return 
                    (MatchUtils.IsOutOfPlay(fromCardAddress.pos) && !MatchUtils.IsOutOfPlay(toCardAddress.pos) 
                                                                || MatchUtils.IsVisiblePending(toCardAddress.pos)) 
                    && fromCardAddress.pos != toCardAddress.pos;
            }
        }
        #endregion
    }
}
