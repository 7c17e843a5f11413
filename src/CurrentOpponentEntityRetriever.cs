/*
 * Collects the board entities owned by the player who is not taking the current turn, limited to
 * the positions given at construction. Each RetrieveEntities call reads the turn again, so a
 * player 2 turn yields player 1's entities, and it returns a new list every time.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class CurrentOpponentEntityRetriever : PlayerOwnedEntityRetriever
    {
        private readonly MatchBoard _matchBoard;
        private readonly List<EntityPosition> _entityPositions;

        public CurrentOpponentEntityRetriever(MatchBoard matchBoard, List<EntityPosition> entityPositions)
        {
            _matchBoard = matchBoard;
            _entityPositions = entityPositions;
        }

        public override IEnumerable<MatchEntity> RetrieveEntities()
        {
            var boardEntities = new List<MatchEntity>();
            var isEntityBelongingToPlayer1 = _matchBoard.GetCurrentPlayerNumberEnum().OtherPlayer() == PlayerNumber.Player1;
            boardEntities.AddRange(GrabBoardEntities(isEntityBelongingToPlayer1, _matchBoard, _entityPositions));
            return boardEntities;
        }
    }
}
