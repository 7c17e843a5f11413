/*
 * Returns the entities at the listed board positions that belong to the player who moves next,
 * handing the work for each position to GrabBoardEntities.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class NextPlayerEntityRetriever : PlayerOwnedEntityRetriever
    {
        private readonly MatchBoard _matchBoard;
        private readonly List<EntityPosition> _entityPositions;

        public NextPlayerEntityRetriever(MatchBoard matchBoard, List<EntityPosition> entityPositions)
        {
            _matchBoard = matchBoard;
            _entityPositions = entityPositions;
        }

        public override IEnumerable<MatchEntity> RetrieveEntities()
        {
            var entities = new List<MatchEntity>();
            // Only a next-player number of exactly 1 selects player 1; any other value falls to
            // player 2.
            bool grabP1 = _matchBoard.GetNextPlayerNumber() == 1; //grab same as next player
            entities.AddRange(GrabBoardEntities(grabP1, _matchBoard, _entityPositions));
            return entities;
        }
    }
}
