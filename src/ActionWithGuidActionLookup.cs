/*
 * Resolves a semicolon-separated list of action GUIDs against a match board and yields the actions
 * it finds, in list order.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActionWithGuidActionLookup : IActionLookup
    {
        public string ActionsToLookup { get; }

        private MatchBoard _matchBoard;

        public ActionWithGuidActionLookup(string actionsToLookup, MatchBoard matchBoard)
        {
            _matchBoard = matchBoard;
            ActionsToLookup = actionsToLookup;
        }

        public IEnumerable<MatchAction> GetMatchingActions()
        {
            if(!string.IsNullOrEmpty(ActionsToLookup))
            {
                // Empty segments are dropped, so "a;;b" gives two ids.
                var ids = ActionsToLookup.Split(';', System.StringSplitOptions.RemoveEmptyEntries);

                foreach (var id in ids)
                {
                    // Surrounding brackets are stripped, so "[x]" looks up x; ids not found on the
                    // board are skipped.
                    var action = _matchBoard.GetActionByGUID(id.TrimStart('[').TrimEnd(']'));
                    if (action != null)
                    {
                        yield return action;
                    }
                }
            }
        }
    }
}
