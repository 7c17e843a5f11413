/*
 * Action source that yields no actions, used when no other source applies.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class NullActionLookup : IActionLookup
    {
        public IEnumerable<MatchAction> GetMatchingActions()
        {
            yield break;
        }
    }
}
