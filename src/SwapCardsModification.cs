/*
 * Records cards moved by a swap as a modification. Each swapped card becomes a SwapCardDelta with
 * a from-address taken from its previous position and parent, a to-address taken from its current
 * position and parent, and whether it was revealed. These addresses describe the swap only if the
 * card's position fields are already updated when AddSwappedCard is called. Privatize hides
 * unrevealed moves from the viewing player. GetEventsTriggeredByModification turns each updated
 * card into a brought-into-play, moved-in-play or transformed event, and PrintInheritor formats
 * everything as debug text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace MatchLogic
{
    [System.Serializable]
    public class SwapCardsModification : ActionModification
    {
        [JsonConstructor]
        public SwapCardsModification() { }
        /// <summary>
        /// The base receives the action's GUID, the origin entity's ID, both process IDs and no
        /// board position.
        /// </summary>
        public SwapCardsModification(bool swapAttachmentsDamageEffectsMetadataAndMovementHistory, bool keepCardsHidden, MatchAction modificationAction, MatchEntity modificationOrigin, string actionProcessID, string subActionProcessID)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
        {
            this.swapAttachmentsDamageEffectsMetadataAndMovementHistory = swapAttachmentsDamageEffectsMetadataAndMovementHistory;
            this.keepCardsHidden = keepCardsHidden;
        }
        [JsonProperty]
        public bool swapAttachmentsDamageEffectsMetadataAndMovementHistory;
        [JsonProperty]
        public bool keepCardsHidden;
        [JsonProperty]
        public List<SwapCardDelta> swapCardDeltas = new List<SwapCardDelta>();
        [System.Serializable]
        public class SwapCardDelta
        {
            [JsonConstructor]
            public SwapCardDelta() {}

            /// <summary>
            /// The indices come from the caller. The revealed state is captured here, so a later
            /// reveal or hide does not change how this delta is privatized.
            /// </summary>
            public SwapCardDelta(CardEntity cardEntity, int oldIndex, int newIndex)
            {
                this.toCardAddress = new CardAddress(cardEntity.entityID, cardEntity.currentPos, newIndex, cardEntity.currentParentEntityID);
                this.fromCardAddress = new CardAddress(cardEntity.entityID, cardEntity.previousPos, oldIndex, cardEntity.previousParentEntityID);
                isRevealed = cardEntity.HasMetaData(MetaDataKey.CardIsRevealed);
            }
            /// <summary>
            /// Lines for cards that can't be found are left out, and verbose adds the raw entity
            /// and parent IDs.
            /// </summary>
            public string Print(MatchBoard board, bool verbose)
            {

                string printString = "";
                CardEntity entityCard = board.GetEntityByID(toCardAddress.entityID) as CardEntity;
                if (entityCard != null)
                {
                    printString = ("CardName: " + entityCard.cardName + " (" + entityCard.cardSourceID + ")\n");
                }

                string parentNameString = "";
                CardEntity parentEntity = board.GetEntityByID(fromCardAddress.parentEntityID) as CardEntity;
                if (parentEntity != null)
                {
                    parentNameString = "PrevParentName: " + parentEntity.cardName + " (" + parentEntity.cardSourceID + ")\n";
                }

                string curParentString = "";
                CardEntity newParentEntity = board.GetEntityByID(toCardAddress.parentEntityID) as CardEntity;
                if (newParentEntity != null)
                {
                    curParentString = "\nCurParentName: " + newParentEntity.cardName + " (" + newParentEntity.cardSourceID + ")";
                }

                return printString + (verbose ? "EntityID: " + toCardAddress.entityID + "\n" : string.Empty)
                + String.Format("PrevPos: {0}\n", fromCardAddress.pos) + parentNameString
                + (verbose ? "PrevParent: " + fromCardAddress.parentEntityID + "\n" : string.Empty)
                + String.Format("CurPos: {0}", toCardAddress.pos) + curParentString
                + (verbose ? "\nCurParent: " + toCardAddress.parentEntityID : string.Empty);
            }
            [JsonProperty]
            public CardAddress toCardAddress;
            [JsonProperty]
            public CardAddress fromCardAddress;
            [JsonProperty]
            public bool isRevealed;
        }

        /// <summary>
        /// Registers the card as updated as well as adding a delta. Both indices default to 0 when
        /// not supplied.
        /// </summary>
        public void AddSwappedCard(CardEntity entity, int oldIndex = 0, int newIndex = 0)
        {
            this.AddUpdatedEntity(entity);
            swapCardDeltas.Add(new SwapCardDelta(entity, oldIndex, newIndex));
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {

            StringBuilder printString = new StringBuilder();
            printString.AppendLine(String.Format("swapAttachmentsDamageEffectsMetadataAndMovementHistory: {0}", this.swapAttachmentsDamageEffectsMetadataAndMovementHistory));
            if (this.swapCardDeltas.Count > 0)
            {
                printString.AppendLine("SwapCardDeltas:");
                for (int j = 0; j < this.swapCardDeltas.Count; j++)
                {
                    printString.AppendLine("-SwapCardDelta " + j + "-");
                    // Each delta's text is trimmed and every line after the first is tab-indented
                    // under its header.
                    printString.AppendLine("\t" + this.swapCardDeltas[j].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }

            }


            return printString.ToString();
        }

        /// <summary>
        /// For each unrevealed delta whose move is private to the viewing player, it removes the
        /// card from the updated entities, replaces both IDs with private ones, and adds a
        /// placeholder entity that carries only the positions. The real ID goes into hiddenEffects
        /// first, because the IDs are privatized afterwards, unless the move stays within deck or
        /// prize.
        /// </summary>
        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            if (keepCardsHidden)
            {
                foreach (SwapCardDelta swapCardDelta in swapCardDeltas)
                {
                    if (!swapCardDelta.isRevealed && MatchUtils.IsMovePrivateToPlayer(swapCardDelta.fromCardAddress.pos, swapCardDelta.toCardAddress.pos, isPlayer1))
                    {
                        if (!MatchUtils.IsMoveRestrictedToDeckOrPrize(swapCardDelta.fromCardAddress.pos, swapCardDelta.toCardAddress.pos))
                        {
                            hiddenEffects.Add(swapCardDelta.toCardAddress.entityID);
                        }

                        this.RemoveUpdatedEntity(swapCardDelta.toCardAddress.entityID);
                        swapCardDelta.toCardAddress.PrivatizeID();
                        swapCardDelta.fromCardAddress.PrivatizeID();
                        entitiesToUpdate.Add(new CardEntity("PRIVATE", swapCardDelta.fromCardAddress.pos, swapCardDelta.toCardAddress.pos, swapCardDelta.toCardAddress.pos));
                    }
                }
            }
        }

        /// <summary>
        /// Reads each updated card's state from the given board and skips IDs that aren't found.
        /// Without the swap flag, a card leaving out-of-play gives brought-into-play, and a card
        /// moving between in-play positions gives moved-in-play. With the flag, every card that is
        /// found gives transformed, unless it went from in play to out of play. The base class's
        /// events come first in the list.
        /// </summary>
        public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            List<MatchEvent> triggeredEvents = base.GetEventsTriggeredByModification(board);
            foreach (UpdatedEntity updatedEntity in this.updatedEntities)
            {
                CardEntity card = board.GetEntityByID(updatedEntity.entityID) as CardEntity;
                if (card != null)
                {
                    if (MatchUtils.IsOutOfPlay(card.previousPos) && !MatchUtils.IsOutOfPlay(card.currentPos) && !this.swapAttachmentsDamageEffectsMetadataAndMovementHistory)
                    {
                        MatchEvent newEvent = new MatchEvent(MatchEventType.EntityBroughtIntoPlay, card, null, null, BoardPos.NONE, this.actionGUID, this);
                        triggeredEvents.Add(newEvent);
                    }
                    else if (!MatchUtils.IsOutOfPlay(card.previousPos) && !MatchUtils.IsOutOfPlay(card.currentPos) && !this.swapAttachmentsDamageEffectsMetadataAndMovementHistory)
                    {
                        MatchEvent newEvent = new MatchEvent(MatchEventType.EntityMovedInPlay, card, null, null, BoardPos.NONE, this.actionGUID, this);
                        triggeredEvents.Add(newEvent);
                    }
                    else if (this.swapAttachmentsDamageEffectsMetadataAndMovementHistory)
                    {
                        MatchEvent newEvent = new MatchEvent(MatchEventType.EntityTransformed, card, null, null, BoardPos.NONE, this.actionGUID, this);
                        triggeredEvents.Add(newEvent);
                    }
                }
            }

            return triggeredEvents;
        }
    }
}
