/*
 * Records a card being attached to a parent card or moved from one parent to another, as a single
 * modification. Each AddAttachedCard call registers the moved card and its parents as updated
 * entities and appends an AttachCardDelta with the card's address before and after the move. When
 * state information is supplied, it also updates the match battle counters; the overload without
 * an explicit old position additionally updates the cards-played-from-hand metadata.
 * GetEventsTriggeredByModification turns every updated entity that now has a parent into an
 * EntityAttached event. GetCardsPlayedByPlayerDuringModification reads the deltas back to find
 * cards that entered play, and PrintInheritor renders the deltas as indented text.
 */
using System.Collections.Generic;
using System.Text;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Holds the updated match entities for the attach card action.
    /// </summary>
    [System.Serializable]
    public class AttachCardsModification : ActionModification, ICardsPlayedDuringModificationEvaluator
    {
        [JsonProperty] public bool dragUpdate;
        [JsonProperty] public bool combineCards;
        /// <summary>
        /// One entry per AddAttachedCard call, in call order; PrintInheritor numbers the entries by
        /// this order.
        /// </summary>
        [JsonProperty] public List<AttachCardDelta> attachCardDeltas;

        /// <summary>
        /// Serialization Constructor! Do NOT use this to create new Modifications!
        /// </summary>
        [JsonConstructor]
        public AttachCardsModification() : base()
        {
            // Created here as well, so a deserialized instance whose JSON omits the deltas still
            // has an empty list.
            attachCardDeltas = new List<AttachCardDelta>();
        }

        /// <summary>
        /// The guid comes from the action and the id from the origin entity; no origin position is
        /// carried (BoardPos.NONE).
        /// </summary>
        public AttachCardsModification(MatchAction modificationAction, MatchEntity modificationOrigin, bool combineCards, string actionProcessID, string subActionProcessID) : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID, BoardPos.NONE, null)
        {
            this.combineCards = combineCards;
            attachCardDeltas = new List<AttachCardDelta>();
        }

        /// <summary>
        /// Pairs the card's address after the attach (toCardAddress) with an address built from its
        /// id, previous position, old index and previous parent id (fromCardAddress).
        /// </summary>
        [System.Serializable]
        public class AttachCardDelta
        {
            [JsonProperty] public CardAddress toCardAddress;
            [JsonProperty] public CardAddress fromCardAddress;

            /// <summary>
            /// Looks each card up on the given board, so a name line appears only for an id that
            /// still resolves to a CardEntity. The raw ids that verbose adds come straight from the
            /// addresses, so they print even when a lookup fails.
            /// </summary>
            public string Print(MatchBoard board, bool verbose)
            {
                var attachCardName = "";
                var attachCard = board.GetEntityByID(toCardAddress.entityID) as CardEntity;
                if (attachCard != null)
                {
                    attachCardName = $"AttachCardName: {attachCard.cardName} ({attachCard.cardSourceID})\n";
                }

                var prevParentCardName = "";
                var prevParentCard = board.GetEntityByID(fromCardAddress.parentEntityID) as CardEntity;
                if (prevParentCard != null)
                {
                    prevParentCardName = $"\nPreviousParentName: {prevParentCard.cardName} ({prevParentCard.cardSourceID})";
                }

                var newParentCardName = "";
                var newParentCard = board.GetEntityByID(toCardAddress.parentEntityID) as CardEntity;
                if (newParentCard != null)
                {
                    newParentCardName = $"\nNewParentName: {newParentCard.cardName} ({newParentCard.cardSourceID})";
                }

                // Non-verbose example with all three cards found: four lines, namely the attach
                // name, the previous position, the previous parent name and the new parent name.
                return attachCardName +
                       (verbose
                           ? $"AttachEntityID: {toCardAddress.entityID}\n" : string.Empty) +
                       $"AttachEntityPreviousPos: {fromCardAddress.pos}" +
                       prevParentCardName +
                       (verbose
                           ? $"\nPreviousParentID: {fromCardAddress.parentEntityID}" : string.Empty) +
                       newParentCardName +
                       (verbose
                           ? $"\nNewParentID: {toCardAddress.parentEntityID}" : string.Empty);
            }
        }

        /// <summary>
        /// Must run after the card has moved, because it reads currentParentEntityID,
        /// previousParentEntityID and previousPos from the card itself. The new address reflects
        /// the card's current state; the old one combines previousPos with the caller's
        /// attachedCardOldIndex.
        /// </summary>
        public void AddAttachedCard(CardEntity attachedCard, int attachedCardOldIndex, CardEntity prevParentCard,
        CardEntity curParentCard, StateInformation stateInformation)
        {
            AddUpdatedEntity(attachedCard);

            // The new parent is registered only when the card now has a parent id.
            if (!string.IsNullOrEmpty(attachedCard.currentParentEntityID))
            {
                AddUpdatedEntity(curParentCard);
            }

            // The previous parent is registered only when both a previous parent id is recorded
            // and a card object was passed in.
            if (!string.IsNullOrEmpty(attachedCard.previousParentEntityID) && prevParentCard != null)
            {
                AddUpdatedEntity(prevParentCard);
            }

            // Both updates return at once when stateInformation is null, so without state info
            // only the entities and the delta are recorded.
            UpdateMetaData(attachedCard, stateInformation);
            UpdateMatchBattleFlags(attachedCard, stateInformation);

            attachCardDeltas.Add(new AttachCardDelta()
            {
                toCardAddress = new CardAddress(attachedCard, stateInformation),
                fromCardAddress = new CardAddress(attachedCard.entityID, attachedCard.previousPos,
                    attachedCardOldIndex, attachedCard.previousParentEntityID)
            });
        }

        /// <summary>
        /// Same steps as the overload above, except that the old position comes from oldPos rather
        /// than the card's previousPos, and cards-played-from-hand metadata is not touched; battle
        /// counters still are.
        /// </summary>
        public void AddAttachedCard(CardEntity attachedCard, int attachedCardOldIndex, CardEntity prevParentCard, CardEntity curParentCard, BoardPos oldPos, StateInformation stateInformation)
        {
            AddUpdatedEntity(attachedCard);

            if (!string.IsNullOrEmpty(attachedCard.currentParentEntityID))
            {
                AddUpdatedEntity(curParentCard);
            }

            if (!string.IsNullOrEmpty(attachedCard.previousParentEntityID) && prevParentCard != null)
            {
                AddUpdatedEntity(prevParentCard);
            }

            UpdateMatchBattleFlags(attachedCard, stateInformation);

            attachCardDeltas.Add(new AttachCardDelta()
            {
                toCardAddress = new CardAddress(attachedCard, stateInformation),
                fromCardAddress = new CardAddress(attachedCard.entityID, oldPos,
                    attachedCardOldIndex, attachedCard.previousParentEntityID)
            });
        }

        /// <summary>
        /// Each delta's text is trimmed and every inner newline gets a tab after it, so all of its
        /// lines sit indented under its numbered header. With no deltas the result is an empty
        /// string.
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            StringBuilder builder = new StringBuilder();

            if (attachCardDeltas.Count > 0)
            {
                builder.AppendLine("AttachCardDeltas:");
                for (int i = 0; i < attachCardDeltas.Count; i++)
                {
                    builder.AppendLine("-AttachCardDelta " + i + "-");
                    builder.AppendLine(
                        "\t" + attachCardDeltas[i].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Adds the card's id to the operation player's CardsPlayedFromHandThisTurn metadata,
        /// stored as a ';'-separated string of bracketed ids. It sets the value on the player and
        /// also queues a SetMetaDataModification on the match operation.
        /// </summary>
        private void UpdateMetaData(CardEntity cardEntity, StateInformation stateInformation)
        {
            if (stateInformation == null) return; // atm, this is only relevant if we have the state info.

            // Only cards whose previous position was a hand count; every other source is ignored.
            if (cardEntity.previousPos != BoardPos.Player1Hand && cardEntity.previousPos != BoardPos.Player2Hand) return;

            // if the card being played is from the opponent's hand, don't track it
            var opponentPlayer = stateInformation.matchOperation.operationPlayer;
            // Continues only when the hand is on the operation player's own side, that is, when
            // the card came from that player's hand.
            if (opponentPlayer.isPlayer1 && cardEntity.previousPos == BoardPos.Player2Hand ||
                !opponentPlayer.isPlayer1 && cardEntity.previousPos == BoardPos.Player1Hand)
                return;

            // Built up front, but added to the operation only in the branches that actually change
            // the stored value.
            var updateMetaData = new SetMetaDataModification(stateInformation.currentAction.parentAction,
                opponentPlayer, actionProcessID, subActionProcessID);

            // The brackets make the Contains check below match whole entries: "[A]" is not found
            // inside "[AB]".
            var updatedMetaDataEntry = $"[{cardEntity.entityID}]";
            var previousCardsDataAsString =
                opponentPlayer.GetMetaData<string>(MetaDataKey.CardsPlayedFromHandThisTurn, -1);

            // Example: with no earlier value, playing A stores "[A]"; playing B next gives
            // "[A];[B]"; playing A again changes nothing and queues no modification.
            if (string.IsNullOrEmpty(previousCardsDataAsString))
            {
                var newCardsDataAsString = updatedMetaDataEntry;
                opponentPlayer.SetMetaData(MetaDataKey.CardsPlayedFromHandThisTurn, newCardsDataAsString,
                    opponentPlayer.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
                updateMetaData.AddMetaDataDelta(opponentPlayer, MetaDataKey.CardsPlayedFromHandThisTurn,
                    newCardsDataAsString, PlayerDuration.UntilBeforeEndOfMyTurn, stateInformation);

                stateInformation.matchOperation.AddModification(updateMetaData);
            }
            else
            {
                if (!previousCardsDataAsString.Contains(updatedMetaDataEntry))
                {
                    var newCardsDataAsString = $"{previousCardsDataAsString};{updatedMetaDataEntry}";
                    opponentPlayer.SetMetaData(MetaDataKey.CardsPlayedFromHandThisTurn, newCardsDataAsString,
                        opponentPlayer.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
                    updateMetaData.AddMetaDataDelta(opponentPlayer, MetaDataKey.CardsPlayedFromHandThisTurn,
                        newCardsDataAsString, PlayerDuration.UntilBeforeEndOfMyTurn, stateInformation);

                    stateInformation.matchOperation.AddModification(updateMetaData);
                }
            }
        }

        /// <summary>
        /// Counts a card entering play when its previous game position is out of play. It
        /// increments the owning player's counter for the card's format and raises the card's
        /// CardTimesPlayed metadata by one. Formats other than basic energy, special energy and
        /// tool bump no player counter, but still raise CardTimesPlayed.
        /// </summary>
        private void UpdateMatchBattleFlags(CardEntity attachedCard, StateInformation stateInformation)
        {
            if (stateInformation == null) return;

            //Only add if card is coming from a position where it is moving into play.
            if (MatchUtils.IsOutOfPlay(attachedCard.previousGamePos))
            {
                var cardFormat = attachedCard.GetCardFormat(stateInformation.matchOperation.workingBoard);
                // The counter goes to the card's own side on the working board, chosen by
                // isPlayer1, not to the operation player.
                var player = attachedCard.isPlayer1
                    ? stateInformation.matchOperation.workingBoard.player1
                    : stateInformation.matchOperation.workingBoard.player2;

                switch (cardFormat)
                {
                    case CardFormat.BasicEnergy:
                        {
                            player.IncrementMatchData(MatchBattleFlag.CardsPlayedBasicEnergy, 1);
                            break;
                        }
                    case CardFormat.SpecialEnergy:
                        {
                            player.IncrementMatchData(MatchBattleFlag.CardsPlayedSpecialEnergy, 1);
                            break;
                        }
                    case CardFormat.TrainerTool:
                        {
                            player.IncrementMatchData(MatchBattleFlag.CardsPlayedTool, 1);
                            break;
                        }
                }

                attachedCard.SetMetaData(MetaDataKey.CardTimesPlayed, attachedCard.GetMetaData<int>(MetaDataKey.CardTimesPlayed, -1) + 1);
            }
        }

        /// <summary>
        /// Adds one EntityAttached event to the base triggers for each updated entity that has a
        /// current parent on the given board; that parent, resolved from the same board, is the
        /// event's target. Parents are registered as updated entities too, so a parent that is
        /// itself attached also yields an event.
        /// </summary>
        public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            var triggers = base.GetEventsTriggeredByModification(board);
            foreach (var updatedEntity in this.updatedEntities)
            {
                var cardEntity = board.GetEntityByID(updatedEntity.entityID) as CardEntity;
                if (cardEntity != null && !string.IsNullOrEmpty(cardEntity.currentParentEntityID))
                {
                    var newTrigger = new MatchEvent(MatchEventType.EntityAttached, cardEntity, null, board.GetEntityByID(cardEntity.currentParentEntityID), BoardPos.NONE, this.actionGUID, this);
                    triggers.Add(newTrigger);
                }
            }
            return triggers;
        }

        /// <summary>
        /// Evaluated lazily, so each card is looked up on the board at enumeration time. A card is
        /// yielded only if it exists, belongs to the requested player, is a CardEntity and its last
        /// movement brought it into play. A card appearing in two deltas is yielded twice.
        /// </summary>
        public IEnumerable<CardEntity> GetCardsPlayedByPlayerDuringModification(bool ownerPlayerIsPlayer1, MatchBoard matchBoard)
        {
            foreach (AttachCardDelta delta in attachCardDeltas)
            {
                MatchEntity entity = matchBoard.GetEntityByID(delta.fromCardAddress.entityID);
                if (entity != null && entity.OwnedBySamePlayer(ownerPlayerIsPlayer1) && entity is CardEntity cardEntity && cardEntity.LastMovementMovedThisCardIntoPlay())
                {
                    yield return cardEntity;
                }
            }
        }
    }
}
