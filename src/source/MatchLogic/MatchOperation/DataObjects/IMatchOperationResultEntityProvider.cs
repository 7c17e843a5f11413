/*
 * The one method returns void, so any output has to go through its arguments, such as the caller's
 * List of MatchEntity.
 */
using System.Collections.Generic;
using MatchLogic.source.MatchLogic.MatchData;

namespace MatchLogic.source.MatchLogic.MatchOperation.DataObjects;

public interface IMatchOperationResultEntityProvider
{
    public void PopulateUpdatedEntities(MatchBoard matchBoard, ActionModification.UpdatedEntity entityWithPotentialDelta, List<MatchEntity> updatedEntitiesListToSendOff);
}
