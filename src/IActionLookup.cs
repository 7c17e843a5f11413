/*
 * Yields the match actions that fit a lookup. It takes no arguments, so the criteria live in the
 * implementation.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IActionLookup
{
    public IEnumerable<MatchAction> GetMatchingActions();
}
