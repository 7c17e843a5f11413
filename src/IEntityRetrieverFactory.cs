/*
 * Creates an entity retriever for a self entity, a state, an entity category and a list of entity
 * positions.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IEntityRetrieverFactory
{
    public IEntityRetriever GetEntityRetriever(
        MatchEntity selfEntity,
        StateInformation stateInformation,
        EntityCategory entityCategory, List<EntityPosition> entityPositions);
}
