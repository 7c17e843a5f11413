/*
 * Resolves the entity IDs that the operation's player has recorded under
 * CardsPlayedFromHandThisTurn metadata, looking each one up on the operation's working board.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class OperationPlayerCardsPlayedFromHandThisTurnRetriever : PlayerOwnedEntityRetriever
    {
        private readonly MatchOperation _matchOperation;

        public OperationPlayerCardsPlayedFromHandThisTurnRetriever(MatchOperation matchOperation)
        {
            _matchOperation = matchOperation;
        }

        public override IEnumerable<MatchEntity> RetrieveEntities()
        {
            var entities = new List<MatchEntity>();
            // With no operation, an empty list is returned without touching any board.
            if (_matchOperation == null)
            {
                return entities;
            }
            
            // A missing operationPlayer falls back to player 2's metadata.
            bool useP1 = _matchOperation.operationPlayer?.isPlayer1 ?? false;
            entities.AddRange(
                GetEntitiesFromMetaData(useP1, MetaDataKey.CardsPlayedFromHandThisTurn, _matchOperation.workingBoard));

            return entities;
        }
    }
}
