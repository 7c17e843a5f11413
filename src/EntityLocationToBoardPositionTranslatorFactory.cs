/*
 * Chooses the translator that turns an entity location into a board position, based only on the
 * location's category. The fixed-side, self-relative, trigger, operation, current-turn and
 * next-turn player categories receive entityPositions[0], so those locations need at least one
 * entry or indexing throws. Categories that point at a single entity receive only the context they
 * read from. Any other category gets a NullLocationTranslator, which reports BoardPos.NONE.
 */
namespace MatchLogic
{
    public class EntityLocationToBoardPositionTranslatorFactory : IEntityLocationToBoardPositionTranslatorFactory
    {
        public IEntityLocationToBoardPositionTranslator GetEntityLocationToBoardPositionTranslator(
            MatchEntity parentEntity, StateInformation stateInformation, EntityLocation entityLocation)
        {
            switch (entityLocation.category)
            {
                case EntityCategory.Self:
                    return new SelfLocationTranslator(parentEntity);
                case EntityCategory.Board:
                    return new BoardLocationTranslator();
                case EntityCategory.Stadium:
                    return new StadiumLocationTranslator();
                case EntityCategory.SelfPlayer:
                    // Only the first position is passed on; further entries are ignored when
                    // finding a board position.
                    return new SelfPlayerLocationTranslator(parentEntity, entityLocation.entityPositions[0]);
                case EntityCategory.SelfOpponent:
                    return new SelfOpponentLocationTranslator(parentEntity, entityLocation.entityPositions[0]);
                case EntityCategory.Player1:
                    return new Player1LocationTranslator(entityLocation.entityPositions[0]);
                case EntityCategory.Player2:
                    return new Player2LocationTranslator(entityLocation.entityPositions[0]);
                case EntityCategory.EventTrigger:
                    return new EventTriggerLocationTranslator(stateInformation);
                case EntityCategory.EventTriggerPlayer:
                    return new EventTriggerPlayerLocationTranslator(stateInformation, entityLocation.entityPositions[0]);
                case EntityCategory.EventTriggerOpponent:
                    return new EventTriggerOpponentLocationTranslator(stateInformation, entityLocation.entityPositions[0]);
                case EntityCategory.OperationOpponent:
                    // The operation translators get the match operation itself, and the last-turn
                    // attacker translators below get the parent entity and working board.
                    return new OperationOpponentLocationTranslator(stateInformation.matchOperation, entityLocation.entityPositions[0]);
                case EntityCategory.OperationPlayer:
                    return new OperationPlayerLocationTranslator(stateInformation.matchOperation, entityLocation.entityPositions[0]);
                case EntityCategory.OperationOrigin:
                    return new OperationOriginLocationTranslator(stateInformation.matchOperation);
                case EntityCategory.OperationTarget:
                    return new OperationTargetLocationTranslator(stateInformation.matchOperation);
                case EntityCategory.PlayerLastTurnAttacker:
                    return new PlayerLastTurnAttackerLocationTranslator(parentEntity, stateInformation.matchOperation.workingBoard);
                case EntityCategory.OpponentLastTurnAttacker:
                    return new OpponentLastTurnAttackerLocationTranslator(parentEntity, stateInformation.matchOperation.workingBoard);
                case EntityCategory.CurrentPlayer:
                    // The turn-based translators keep the working board so the side follows its
                    // turn state at the moment it is read.
                    return new CurrentPlayerLocationTranslator(stateInformation.matchOperation.workingBoard, entityLocation.entityPositions[0]);
                case EntityCategory.CurrentOpponent:
                    return new CurrentOpponentLocationTranslator(stateInformation.matchOperation.workingBoard, entityLocation.entityPositions[0]);
                case EntityCategory.NextTurnPlayer:
                    return new NextTurnPlayerLocationTranslator(stateInformation.matchOperation.workingBoard, entityLocation.entityPositions[0]);
                case EntityCategory.NextTurnOpponent:
                    return new NextTurnOpponentLocationTranslator(stateInformation.matchOperation.workingBoard, entityLocation.entityPositions[0]);
                default:
                    return new NullLocationTranslator();
            }
        }
    }
}
