/*
 * Collects the board entities owned by the player taking the current turn, limited to the
 * positions given at construction. The turn is read again on each RetrieveEntities call, and the
 * result comes back as a new list every time.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class CurrentPlayerEntityRetriever : PlayerOwnedEntityRetriever
    {
        private readonly MatchBoard _matchBoard;
        private readonly List<EntityPosition> _entityPositions;

        public CurrentPlayerEntityRetriever(MatchBoard matchBoard, List<EntityPosition> entityPositions)
        {
            _matchBoard = matchBoard;
            _entityPositions = entityPositions;
        }

        public override IEnumerable<MatchEntity> RetrieveEntities()
        {
            var boardEntities = new List<MatchEntity>();

            var isEntityBelongingToPlayer1 = _matchBoard.GetCurrentPlayerNumberEnum() == PlayerNumber.Player1;
            boardEntities.AddRange(GrabBoardEntities(isEntityBelongingToPlayer1, _matchBoard, _entityPositions));

            return boardEntities;
        }
    }
}
