/*
 * Adds to an outgoing list the entity state a client should receive for one updated-entity record
 * from a match operation. The entity is looked up live on the board, and a card attached to a
 * parent is reported through that parent. If the board positions differ from the positions
 * recorded in the record, a copy carrying the recorded positions is added instead of the live
 * card, unless an entry already covers it. Otherwise the live entity is added after removing any
 * earlier entry with the same ID that no longer equals it, so each ID keeps its latest state.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic.source.MatchLogic.MatchOperation.DataObjects
{
    public class FilteredSerializedMatchOperationResultEntityProvider : IMatchOperationResultEntityProvider
    {
        public void PopulateUpdatedEntities(MatchBoard matchBoard,
            ActionModification.UpdatedEntity entityWithPotentialDelta,
            List<MatchEntity> updatedEntitiesListToSendOff)
        {
            MatchEntity possibleUnchangedEntity = matchBoard.GetEntityByID(entityWithPotentialDelta.entityID);
            CardEntity card = possibleUnchangedEntity as CardEntity;
            if (card != null)
            {
                // A card with a parent ID set is sent through its parent card, so the client
                // receives the parent rather than the attached child.
                if (!string.IsNullOrEmpty(card.currentParentEntityID))
                {
                    CardEntity parentEntity = (CardEntity)matchBoard.GetEntityByID(card.currentParentEntityID);
                    // The parent's live positions are compared against the positions recorded for
                    // the child; any difference means the record describes a move that the live
                    // parent no longer shows, so a copy is sent.
                    if (parentEntity.previousPos != entityWithPotentialDelta.prevPos ||
                        parentEntity.currentPos != entityWithPotentialDelta.curPos)
                    {
                        // A copy is added only when both checks hold. The first requires that the
                        // parent's ID is absent from the list. The second requires that no card
                        // entry already has the record's own entity ID with the same previous and
                        // current positions.
                        bool notPresentInUpdatedEntitiesListToSendOff =
                            updatedEntitiesListToSendOff.FindIndex(x => x.entityID == parentEntity.entityID) < 0;
                        bool parentCardMovedMultipleTimesToTheSamePosition =
                            updatedEntitiesListToSendOff.FindIndex(x =>
                            {
                                if (x.entityID == entityWithPotentialDelta.entityID &&
                                    x.currentPos == entityWithPotentialDelta.curPos)
                                {
                                    CardEntity cardEntity = x as CardEntity;
                                    if (cardEntity != null)
                                    {
                                        return cardEntity.previousPos == entityWithPotentialDelta.prevPos;
                                    }
                                }
                                return false;
                            }) < 0;
                        if (notPresentInUpdatedEntitiesListToSendOff && parentCardMovedMultipleTimesToTheSamePosition)
                        {
                            CardEntity newCardWithPotentialDelta =
                                parentEntity.CopyCard(entityWithPotentialDelta.prevPos, entityWithPotentialDelta.curPos);
                            // The copy is given the parent's entity ID, so the ID checks above and
                            // FilterOutOlderStateEntities match it on later calls for the same
                            // parent.
                            newCardWithPotentialDelta.entityID = parentEntity.entityID;
                            updatedEntitiesListToSendOff.Add(newCardWithPotentialDelta);
                        }
                    }
                    else
                    {
                        // The positions match, so the live parent is sent. UpdateEntityInPayload
                        // returns true on any add, so this line is logged both after a replacement
                        // and on a first add.
                        if (UpdateEntityInPayload(updatedEntitiesListToSendOff, parentEntity))
                        {
                            PelnetorServiceLogger.Log($"An older state of ParentCard: {parentEntity.cardName} ({parentEntity.cardSourceID}) was found. Child Card: {card.cardName} ({card.cardSourceID})",
                                PelnetorServiceLogger.LogLevel.LOG);
                        }
                    }
                }
                else
                {
                    // An unparented card follows the same rule, comparing its own live positions
                    // with the recorded ones.
                    if (card.previousPos != entityWithPotentialDelta.prevPos ||
                        card.currentPos != entityWithPotentialDelta.curPos)
                    {
                        bool notPresentInUpdatedEntitiesListToSendOff = updatedEntitiesListToSendOff.FindIndex(x => x.entityID == card.entityID) < 0;
                        bool cardMovedMultipleTimesToTheSamePosition =
                            updatedEntitiesListToSendOff.FindIndex(x =>
                            {
                                if (x.entityID == entityWithPotentialDelta.entityID &&
                                    x.currentPos == entityWithPotentialDelta.curPos)
                                {
                                    CardEntity cardEntity = x as CardEntity;
                                    if (cardEntity != null)
                                    {
                                        return cardEntity.previousPos == entityWithPotentialDelta.prevPos;
                                    }
                                }
                                return false;
                            }) < 0;
                        if (notPresentInUpdatedEntitiesListToSendOff && cardMovedMultipleTimesToTheSamePosition)
                        {
                            CardEntity newCardWithPotentialDelta = card.CopyCard(entityWithPotentialDelta.prevPos, entityWithPotentialDelta.curPos);
                            // The copy takes the parent IDs and entity ID from the record, so the
                            // client sees the attachment as it stood at the recorded move, not the
                            // live one.
                            newCardWithPotentialDelta.currentParentEntityID = entityWithPotentialDelta.curParentEntityID;
                            newCardWithPotentialDelta.previousParentEntityID = entityWithPotentialDelta.prevParentEntityID;
                            newCardWithPotentialDelta.entityID = entityWithPotentialDelta.entityID;
                            updatedEntitiesListToSendOff.Add(newCardWithPotentialDelta);
                        }
                    }
                    else
                    {
                        if (UpdateEntityInPayload(updatedEntitiesListToSendOff, card))
                        {
                            PelnetorServiceLogger.Log($"An older state of Card: {card.cardName} ({card.cardSourceID}) was found.",
                                PelnetorServiceLogger.LogLevel.LOG);
                        }
                    }
                }
            }
            else
            {
                // Entities that are not cards have no positions to compare, so the live entity is
                // sent with the same older-state replacement.
                if (UpdateEntityInPayload(updatedEntitiesListToSendOff, possibleUnchangedEntity))
                {
                    PelnetorServiceLogger.Log($"An older state of {possibleUnchangedEntity} was found.", PelnetorServiceLogger.LogLevel.LOG);
                }
            }
        }

        /// <summary>
        /// Adds the entity and returns true when an older, unequal entry with its ID was just
        /// removed, or when the list does not contain it. Example: the list holds A(v1) and the
        /// entity is an unequal A(v2), so v1 is removed, v2 is added and the method returns true.
        /// If the list already holds an equal A(v2), nothing changes and it returns false.
        /// </summary>
        private bool UpdateEntityInPayload(List<MatchEntity> updatedEntitiesListToSendOff, MatchEntity entity)
        {
            if (FilterOutOlderStateEntities(updatedEntitiesListToSendOff, entity))
            {
                updatedEntitiesListToSendOff.Add(entity);
                return true;
            }

            if (!updatedEntitiesListToSendOff.Contains(entity))
            {
                updatedEntitiesListToSendOff.Add(entity);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes only the first entry sharing the entity's ID, and only when it is not equal to
        /// the new one, then reports whether it did. Entries whose ID is "PRIVATE" are never
        /// removed here, so UpdateEntityInPayload can add several entries with that ID.
        /// </summary>
        private static bool FilterOutOlderStateEntities(List<MatchEntity> updatedEntitiesListToSendOff, MatchEntity entityToAddIn)
        {
            MatchEntity existingSameEntityInList = updatedEntitiesListToSendOff.FirstOrDefault(olderStateEntity => olderStateEntity.entityID == entityToAddIn.entityID);
            if (existingSameEntityInList != null && existingSameEntityInList.entityID != "PRIVATE" && !existingSameEntityInList.Equals(entityToAddIn))
            {
                updatedEntitiesListToSendOff.Remove(existingSameEntityInList);
                return true;
            }
            return false;
        }
    }
}
