/*
 * Yields match entities. It takes no arguments, so the selection rules live in the implementation.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IEntityRetriever
{
    public IEnumerable<MatchEntity> RetrieveEntities();
}
