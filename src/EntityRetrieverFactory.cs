/*
 * Maps an EntityCategory to the retriever that collects entities from the operation's working
 * board. stateInformation and its matchOperation must be non-null, because both are dereferenced
 * before the switch. Unknown categories get a NullEntityRetriever.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class EntityRetrieverFactory : IEntityRetrieverFactory
    {
        public IEntityRetriever GetEntityRetriever(MatchEntity selfEntity, StateInformation stateInformation,
            EntityCategory entityCategory,
            List<EntityPosition> entityPositions)
        {
            // A null self entity counts as player 2's side, so the player variant below picks
            // player2 and the opponent variant picks player1.
            var isPlayer1 = selfEntity?.isPlayer1 ?? false;
            var matchOperation = stateInformation.matchOperation;
            var matchBoard = matchOperation.workingBoard;

            switch (entityCategory)
            {
                case EntityCategory.CurrentPlayer:
                    // Only the current-player, current-opponent and next-turn retrievers receive
                    // the position list.
                    return new CurrentPlayerEntityRetriever(matchBoard, entityPositions);
                case EntityCategory.CurrentOpponent:
                    return new CurrentOpponentEntityRetriever(matchBoard, entityPositions);
                case EntityCategory.LastTurnKOPlayerDaldedor:
                    return new LastTurnKOPlayerDaldedorEntityRetriever(isPlayer1 ? matchBoard.player1 : matchBoard.player2);
                case EntityCategory.LastTurnKOOpponentDaldedor:
                    return new LastTurnKOPlayerDaldedorEntityRetriever(isPlayer1 ? matchBoard.player2 : matchBoard.player1);
                case EntityCategory.OperationPlayerCardsPlayedFromHandThisTurn:
                    return new OperationPlayerCardsPlayedFromHandThisTurnRetriever(matchOperation);
                case EntityCategory.NextTurnPlayer:
                    return new NextPlayerEntityRetriever(matchBoard, entityPositions);
                case EntityCategory.NextTurnOpponent:
                    return new NextOpponentEntityRetriever(matchBoard, entityPositions);
                default:
                    return new NullEntityRetriever();
            }
        }
    }
}
