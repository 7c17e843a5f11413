/*
 * Records evolve and devolve steps as a list of deltas, each with the evolved card's new and
 * previous address, the evolving card's address, a devolve flag and any removed cards.
 * AddEvolvedCard appends a delta, registers both cards as updated entities and, for an evolve of a
 * card from the operating player's own hand, updates play counters and the per-turn list of cards
 * played from hand. GetEventsTriggeredByModification turns the updated cards into
 * brought-into-play, after-evolving or after-devolving events and sorts them with
 * EvolveEventComparer. GetCardsPlayedByPlayerDuringModification reports the evolved cards whose
 * last movement brought them into play.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using MatchLogic.Utils;
using Newtonsoft.Json;
using static MatchLogic.EvolveModification;

namespace MatchLogic
{
    /// <summary>
    /// Ranks events by the position of their type in _sortOrder, so after-evolving events come
    /// before after-devolving ones, which come before brought-into-play.
    /// </summary>
    public class EvolveEventComparer : IComparer<MatchEvent>
    {
        /// <summary>
        /// A type missing from this list gets IndexOf -1 and sorts ahead of every listed type; for
        /// example an unlisted type against AfterEvolvingDaldedor gives -1 - 0 = -1.
        /// </summary>
        private readonly List<MatchEventType> _sortOrder = new List<MatchEventType>
        {
            MatchEventType.AfterEvolvingDaldedor,
            MatchEventType.AfterDevolvingDaldedor,
            MatchEventType.EntityBroughtIntoPlay 
        };

        /// <summary>
        /// The result is the difference of two list indexes, so it stays within plus or minus two
        /// and cannot overflow.
        /// </summary>
        public int Compare(MatchEvent x, MatchEvent y)
        {
            // Handle null or the same object cases
            if (x == y) return 0;
            // A null event ranks before any non-null one: a null y returns 1 and a null x returns
            // -1.
            if (y == null) return 1;
            if (x == null) return -1;

            // Compare based on MatchEventType order
            return _sortOrder.IndexOf(x.matchEventType) - _sortOrder.IndexOf(y.matchEventType);
        }
    }
    
    [Serializable]
    public class EvolveModification : ActionModification, ICardsPlayedDuringModificationEvaluator
    {
        /// <summary>
        /// One evolve or devolve step, holding addresses for the two cards and whole entities for
        /// the removed cards.
        /// </summary>
        [Serializable]
        public class EvolveCardDelta
        {
            [JsonProperty]
            public CardAddress evolvedCardToAddress;

            /// <summary>
            /// Built from the card's previous position and parent, not from its current state.
            /// </summary>
            [JsonProperty]
            public CardAddress evolvedCardFromAddress;

            [JsonProperty]
            public CardAddress evolvingCardAddress;

            [JsonProperty]
            public bool devolve;

            /// <summary>
            /// Defaults to an empty read-only collection, so Print can read Count directly.
            /// </summary>
            [JsonProperty]
            public ReadOnlyCollection<CardEntity> removedCards = new ReadOnlyCollection<CardEntity>(new List<CardEntity>());

            [JsonConstructor]
            public EvolveCardDelta()
            {
            }

            public EvolveCardDelta(CardEntity evolvedCard, int oldEvolvedIndex, CardEntity evolvingCard, bool devolving, ReadOnlyCollection<CardEntity> cardsToRemove, StateInformation stateInformation)
            {
                // The "to" address reflects the card as it is now, while the "from" address is
                // assembled from previousPos, previousParentEntityID and the caller's
                // oldEvolvedIndex rather than an index read from the card.
                evolvedCardToAddress = new CardAddress(evolvedCard, stateInformation);

                evolvedCardFromAddress = new CardAddress(
                    evolvedCard.entityID,
                    evolvedCard.previousPos,
                    oldEvolvedIndex,
                    evolvedCard.previousParentEntityID
                );

                evolvingCardAddress = new CardAddress(evolvingCard, stateInformation);

                this.devolve = devolving;

                // A null cardsToRemove is replaced with an empty collection, keeping removedCards
                // non-null.
                this.removedCards = cardsToRemove ?? new ReadOnlyCollection<CardEntity>(new List<CardEntity>());
            }

            /// <summary>
            /// Construct a human-readable string value for debug purposes.
            /// </summary>
            /// <param name="board"></param>
            /// <param name="verbose"></param>
            /// <returns></returns>
            public string Print(MatchBoard board, bool verbose)
            {
                StringBuilder printBuilder = new StringBuilder();

                // The name line appears only while the board still resolves the ID to a
                // CardEntity; otherwise it is left out.
                if (board.GetEntityByID(this.evolvedCardToAddress.entityID) is CardEntity evolvedCard)
                {
                    printBuilder.AppendLine("EvolvedCardName: " + evolvedCard.cardName + " (" + evolvedCard.cardSourceID + ")");
                }

                if (verbose) printBuilder.AppendLine("EvolvedCardEntityID: " + this.evolvedCardToAddress.entityID);

                printBuilder.AppendLine($"EvolvedCardFromPos: {this.evolvedCardFromAddress.pos}");

                if (board.GetEntityByID(this.evolvingCardAddress.entityID) is CardEntity evolvingCard)
                {
                    printBuilder.AppendLine("EvolvingCardName: " + evolvingCard.cardName + " (" + evolvingCard.cardSourceID + ")");
                }

                if (verbose) printBuilder.AppendLine("EvolvingCardEntityID: " + this.evolvingCardAddress.entityID);

                // Devolve is printed whenever verbose is set, otherwise only when it is true.
                if (verbose || this.devolve) printBuilder.AppendLine($"Devolve: {this.devolve}");

                if (removedCards.Count > 0)
                {
                    printBuilder.AppendLine("RemovedCards:");

                    for (var i = 0; i < removedCards.Count; i++)
                    {
                        printBuilder.AppendLine("-RemovedCard " + i + "-");
                        printBuilder.AppendLine("\tCardName: " + removedCards[i].cardName + " (" + removedCards[i].cardSourceID + ")");
                        if (verbose) printBuilder.AppendLine("\tCardEntityID: " + removedCards[i].entityID);
                    }
                }

                return printBuilder.ToString();
            }
        }

        /// <summary>
        /// One entry per AddEvolvedCard call, in call order.
        /// </summary>
        [JsonProperty]
        public List<EvolveCardDelta> EvolveCardDeltas = new List<EvolveCardDelta>();

        [JsonConstructor]
        public EvolveModification()
        {
        }

        public EvolveModification(MatchAction modificationAction, MatchEntity modificationEntity, string actionProcessID, string subActionProcessID) :
            base(modificationAction.actionGuid, modificationEntity.entityID, actionProcessID, subActionProcessID)
        {
        }

        public void AddEvolvedCard(CardEntity evolvedCard, int oldEvolvedIndex, CardEntity evolvingCard, StateInformation stateInformation, bool devolving = false, ReadOnlyCollection<CardEntity> cardsToRemove = null)
        {
            // Metadata runs first and returns at once when stateInformation is null, so a null
            // state still records the delta and updated entities.
            UpdateMetaData(devolving, evolvedCard, stateInformation);

            // Evolving registers the evolved card before the evolving card; devolving reverses
            // that order.
            if (!devolving)
            {
                AddUpdatedEntity(evolvedCard);
                AddUpdatedEntity(evolvingCard);
            }
            else
            {
                AddUpdatedEntity(evolvingCard);
                AddUpdatedEntity(evolvedCard);
            }

            // The delta is built after the metadata update, and a null cardsToRemove is allowed
            // here.
            EvolveCardDeltas.Add(new EvolveCardDelta(evolvedCard, oldEvolvedIndex, evolvingCard, devolving, cardsToRemove, stateInformation));
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            // Each delta's text is trimmed, and its inner lines are indented with a tab under a
            // numbered header.
            StringBuilder printBuilder = new StringBuilder();

            if (EvolveCardDeltas.Count > 0)
            {
                printBuilder.AppendLine("EvolveCardDeltas:");
                for (var i = 0; i < EvolveCardDeltas.Count; i++)
                {
                    printBuilder.AppendLine("-EvolveCardDelta " + i + "-");
                    printBuilder.AppendLine("\t" + EvolveCardDeltas[i].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }

            return printBuilder.ToString();
        }

        private void UpdateMetaData(bool devolving, CardEntity cardEntity, StateInformation stateInformation)
        {
            if (stateInformation == null)
            {
                return;
            }
            
            // Only an evolve whose card last sat in a hand counts as a play from hand; devolves
            // and cards from any other zone leave the metadata untouched.
            if (!devolving && (cardEntity.previousPos == BoardPos.Player1Hand || cardEntity.previousPos == BoardPos.Player2Hand))
            {
                // Nothing is counted unless the operation player is a PlayerEntity.
                if (stateInformation.matchOperation.operationPlayer is PlayerEntity playerEntity)
                {
                    // A card from the opponent's hand is skipped; for example player 1 operating
                    // with previousPos Player2Hand returns here with no counters changed.
                    if ((playerEntity.isPlayer1 && cardEntity.previousPos == BoardPos.Player2Hand) ||
                        (!playerEntity.isPlayer1 && cardEntity.previousPos == BoardPos.Player1Hand))
                    {
                        return;
                    }
                    
                    playerEntity.IncrementMatchData(MatchBattleFlag.CardsPlayedEvolutions, 1);
                    // CardTimesPlayed reads -1 when unset, so the first counted play stores -1 + 1
                    // = 0.
                    cardEntity.SetMetaData(MetaDataKey.CardTimesPlayed, cardEntity.GetMetaData<int>(MetaDataKey.CardTimesPlayed, -1) + 1);
                    
                    // Created here but handed to the match operation only when the
                    // played-from-hand string actually changes.
                    var setMetaDataModification = new SetMetaDataModification(stateInformation.currentAction.parentAction, playerEntity, actionProcessID, subActionProcessID);
                    // Wrapping IDs in brackets makes the Contains check below match whole entries;
                    // for example "[12]" is not found inside "[112]".
                    string cardPlayedString = "[" + cardEntity.entityID + "]";
                    
                    string knownCards = playerEntity.GetMetaData<string>(MetaDataKey.CardsPlayedFromHandThisTurn);
                    // The first card of the turn makes the string just its bracketed ID, such as
                    // "[a]"; a second different card turns it into "[a];[b]".
                    if (string.IsNullOrEmpty(knownCards))
                    {
                        knownCards = cardPlayedString;
                        // The player's metadata and the recorded delta receive the same string and
                        // the same PlayerDuration.
                        playerEntity.SetMetaData(MetaDataKey.CardsPlayedFromHandThisTurn, knownCards, playerEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
                        setMetaDataModification.AddMetaDataDelta(playerEntity, MetaDataKey.CardsPlayedFromHandThisTurn, knownCards, PlayerDuration.UntilBeforeEndOfMyTurn, stateInformation);
                        stateInformation.matchOperation.AddModification(setMetaDataModification);
                    }
                    else if(!knownCards.Contains(cardPlayedString))
                    {
                        // Earlier entries are kept and the new one is joined with ";"; an ID
                        // already present falls through both branches, so no modification is
                        // added.
                        knownCards = knownCards + ";" + cardPlayedString;
                        playerEntity.SetMetaData(MetaDataKey.CardsPlayedFromHandThisTurn, knownCards, playerEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
                        setMetaDataModification.AddMetaDataDelta(playerEntity, MetaDataKey.CardsPlayedFromHandThisTurn, knownCards, PlayerDuration.UntilBeforeEndOfMyTurn, stateInformation);
                        stateInformation.matchOperation.AddModification(setMetaDataModification);
                    }
                }
            }
        }

        public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            // Events from the base class are kept, and the new events are appended to the same
            // list.
            List<MatchEvent> matchEvents = base.GetEventsTriggeredByModification(board);

            foreach (UpdatedEntity updatedEntity in updatedEntities)
            {
                MatchEntity matchEntity = board.GetEntityByID(updatedEntity.entityID);
                // Only cards with no current parent entity produce events here; a card held under
                // another entity is skipped.
                if (matchEntity is CardEntity modifiedCard && string.IsNullOrEmpty(modifiedCard.currentParentEntityID))
                {
                    // If the card stayed out of play the whole time we should ignore it.
                    if (!MatchUtils.IsOutOfPlay(modifiedCard.currentPos)
                        || !MatchUtils.IsOutOfPlay(modifiedCard.previousPos))
                    {
                        // Checks run in order: a card that was out of play gets a
                        // brought-into-play event, the evolved card of a devolve also gets one,
                        // and the evolving card of a devolve gets an after-devolving event.
                        // Because the first branch leaves addedEvent false, a card coming from out
                        // of play also receives the generic after-evolving event below.
                        var addedEvent = false;
                        // If the card WAS out of play, add in the BroughtIntoPlay event
                        if (MatchUtils.IsOutOfPlay(modifiedCard.previousPos))
                        {
                            MatchEvent newMatchEvent = new MatchEvent(MatchEventType.EntityBroughtIntoPlay, modifiedCard, null, null, BoardPos.NONE, actionGUID, this);
                            matchEvents.Add(newMatchEvent);
                        }
                        else if (this.EvolveCardDeltas.Any(evolveDelta => evolveDelta.devolve && evolveDelta.evolvedCardToAddress.entityID.Equals(modifiedCard.entityID)))
                        {
                            addedEvent = true;
                            // The evolved card of a devolve is reported as brought into play even
                            // though its previous position was in play.
                            MatchEvent newMatchEvent = new MatchEvent(MatchEventType.EntityBroughtIntoPlay, modifiedCard, null, null, BoardPos.NONE, actionGUID, this);
                            matchEvents.Add(newMatchEvent);
                        }
                        else
                        {
                            // Only the first devolve delta naming this card as the evolving card
                            // produces an event, because of the break; the event also carries the
                            // entity found at that delta's evolved-card address.
                            foreach (EvolveCardDelta evolveDelta in this.EvolveCardDeltas)
                            {
                                if (evolveDelta.devolve && evolveDelta.evolvingCardAddress.entityID.Equals(modifiedCard.entityID))
                                {
                                    addedEvent = true;
                                    MatchEvent newMatchEvent = new MatchEvent(MatchEventType.AfterDevolvingDaldedor, modifiedCard, null, board.GetEntityByID(evolveDelta.evolvedCardToAddress.entityID), BoardPos.NONE, actionGUID, this);
                                    matchEvents.Add(newMatchEvent);
                                    break;
                                }
                            }
                        }
                        
                        // If we didn't add a more-specific MatchEventType, add the generic one here.
                        if (!addedEvent)
                        {
                            // Reached by every card that got no devolve-specific event, including
                            // cards that came in from out of play.
                            MatchEvent newMatchEvent = new MatchEvent(MatchEventType.AfterEvolvingDaldedor, modifiedCard, null, null, BoardPos.NONE, actionGUID, this);
                            matchEvents.Add(newMatchEvent);
                        }
                    }
                }
            }
            
            // Utilize helper comparer for order of these events, as they have
            // a specific order for how they should be processed when evolution occurs.
            matchEvents.Sort(new EvolveEventComparer());
            
            // After sorting, events of types outside the comparer's list come first, then
            // after-evolving, after-devolving and brought-into-play in that order.
            return matchEvents;
        }

        /// <summary>
        /// An iterator: nothing is evaluated until the result is enumerated, so it reads the board
        /// as it stands at that time.
        /// </summary>
        public IEnumerable<CardEntity> GetCardsPlayedByPlayerDuringModification(bool ownerPlayerIsPlayer1, MatchBoard matchBoard)
        {
            // We have to look for any evolve deltas that evolve a card.
            foreach (var evolveDelta in EvolveCardDeltas)
            {
                // Whether not this modification evolved a card.
                if (!evolveDelta.devolve)
                {
                    // Ignore the evolving cards - not playing *this* card into play.
                    var cardGettingEvolved = matchBoard.GetEntityByID(evolveDelta.evolvedCardToAddress.entityID);
                    // Devolve deltas are skipped; the evolved card must still be on the board and
                    // be owned by the requested player.
                    if (cardGettingEvolved != null && cardGettingEvolved.OwnedBySamePlayer(ownerPlayerIsPlayer1))
                    {
                        // It also has to be a CardEntity whose last movement brought it into play
                        // before it is yielded.
                        if (cardGettingEvolved is CardEntity cardEntity && cardEntity.LastMovementMovedThisCardIntoPlay())
                        {
                            yield return cardEntity;
                        }
                    }
                }
            }
        }
    }
}
