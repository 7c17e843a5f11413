/*
 * Returns the entities at the listed board positions that belong to the player who does not move
 * next, using the shared GrabBoardEntities helper.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class NextOpponentEntityRetriever : PlayerOwnedEntityRetriever
    {
        private readonly MatchBoard _matchBoard;
        private readonly List<EntityPosition> _entityPositions;

        public NextOpponentEntityRetriever(MatchBoard matchBoard, List<EntityPosition> entityPositions)
        {
            _matchBoard = matchBoard;
            _entityPositions = entityPositions;
        }

        public override IEnumerable<MatchEntity> RetrieveEntities()
        {
            var entities = new List<MatchEntity>();
            // A next player of 1 gives player 2's entities; any other number, such as 2, gives
            // player 1's.
            bool grabP1 = _matchBoard.GetNextPlayerNumber() != 1; //grab opposite of next player
            entities.AddRange(GrabBoardEntities(grabP1, _matchBoard, _entityPositions));
            return entities;
        }
    }
}
