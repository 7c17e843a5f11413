/*
 * Adds to an outgoing list the entity state to send for one updated-entity record, along the same
 * path as the filtered provider. Attached cards are reported through their parent. A card whose
 * live positions differ from the recorded ones is sent as a copy carrying the recorded positions.
 * Unlike the filtered provider, copies keep whatever ID CopyCard gives them, and live entities are
 * appended only when the list does not already contain an equal entry, so an older state with the
 * same ID stays in the list beside the newer one.
 */
using System.Collections.Generic;

namespace MatchLogic.source.MatchLogic.MatchOperation.DataObjects
{
    public class SerializedMatchOperationResultEntityProvider : IMatchOperationResultEntityProvider
    {
        public void PopulateUpdatedEntities(MatchBoard matchBoard,
            ActionModification.UpdatedEntity entityWithPotentialDelta,
            List<MatchEntity> updatedEntitiesListToSendOff)
        {
            MatchEntity possibleUnchangedEntity = matchBoard.GetEntityByID(entityWithPotentialDelta.entityID);
            CardEntity card = possibleUnchangedEntity as CardEntity;
            if (card != null)
            {
                // A card attached to a parent is sent through the parent card, not as itself.
                if (!string.IsNullOrEmpty(card.currentParentEntityID))
                {
                    CardEntity parentEntity = (CardEntity)matchBoard.GetEntityByID(card.currentParentEntityID);
                    // The parent's live positions are checked against the child's recorded
                    // positions; a mismatch sends a copy with the recorded positions instead of
                    // the live parent.
                    if (parentEntity.previousPos != entityWithPotentialDelta.prevPos ||
                        parentEntity.currentPos != entityWithPotentialDelta.curPos)
                    {
                        // The copy is skipped if the parent's ID is already listed, or if a card
                        // entry with the record's entity ID already shows the same previous and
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
                            // No entity ID is assigned to this copy, so later ID checks see
                            // whatever ID CopyCard produced.
                            CardEntity newCardWithPotentialDelta =
                                parentEntity.CopyCard(entityWithPotentialDelta.prevPos, entityWithPotentialDelta.curPos);
                            updatedEntitiesListToSendOff.Add(newCardWithPotentialDelta);
                        }
                    }
                    else
                    {
                        // Only an equal entry blocks the add; an unequal older state of the same
                        // parent remains next to the new one.
                        if (!updatedEntitiesListToSendOff.Contains(parentEntity))
                        {
                            updatedEntitiesListToSendOff.Add(parentEntity);
                        }
                    }
                }
                else
                {
                    // An unparented card uses the same comparison against its own live positions.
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
                            // The copy carries the recorded parent IDs, so the attachment shown
                            // matches the recorded move rather than the live board.
                            CardEntity newCardWithPotentialDelta = card.CopyCard(entityWithPotentialDelta.prevPos, entityWithPotentialDelta.curPos);
                            newCardWithPotentialDelta.currentParentEntityID = entityWithPotentialDelta.curParentEntityID;
                            newCardWithPotentialDelta.previousParentEntityID = entityWithPotentialDelta.prevParentEntityID;
                            updatedEntitiesListToSendOff.Add(newCardWithPotentialDelta);
                        }
                    }
                    else
                    {
                        // The positions match, so the live card is sent once; duplicates are
                        // judged by Contains.
                        if (!updatedEntitiesListToSendOff.Contains(possibleUnchangedEntity))
                        {
                            updatedEntitiesListToSendOff.Add(possibleUnchangedEntity);
                        }
                    }
                }
            }
            else
            {
                // Non-card entities are always sent live, unless an equal entry is already listed.
                if (!updatedEntitiesListToSendOff.Contains(possibleUnchangedEntity))
                {
                    updatedEntitiesListToSendOff.Add(possibleUnchangedEntity);
                }
            }
        }
    }
}
