/*
 * Returns the held action modifications that are of type T or derive from it.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IActionModificationRetriever
{
    IEnumerable<T> GetActionModificationsOfType<T>() 
        where T : ActionModification;
}
