/*
 * Shared logic for player-subset evaluators: subclasses supply only CorrespondsToPlayer1, and the
 * other members derive from it. The player number becomes 1 or 2, the player entity comes from the
 * working board, and an entity matches when its isPlayer1 flag equals the resolved side.
 * LogErrorString records why a side could not be resolved, with the parent entity and current
 * action name, each allowed to be null.
 */
namespace MatchLogic
{
    public abstract class EntityCategoryPlayerSubsetEvaluatorBase : IEntityCategoryPlayerSubsetEvaluator
    {
        public abstract bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation);

        public virtual int GetCorrespondingPlayerNumber(MatchEntity parentEntity, StateInformation stateInformation)
        {
            return CorrespondsToPlayer1(parentEntity, stateInformation) ? 1 : 2;
        }

        public virtual PlayerEntity GetCorrespondingPlayerEntity(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // The working board is read before the side check, so stateInformation and its
            // matchOperation must be set here even though subclass checks tolerate nulls.
            var occupyingBoard = stateInformation.matchOperation.workingBoard;
            return !CorrespondsToPlayer1(parentEntity, stateInformation)
                ? occupyingBoard.player2
                : occupyingBoard.player1;
        }

        public virtual bool EntityMatchesCategory(MatchEntity entityToCheck, MatchEntity parentEntity, StateInformation stateInformation)
        {
            // A null entity yields a null flag, which equals neither true nor false, so it never
            // matches.
            return entityToCheck?.isPlayer1 == CorrespondsToPlayer1(parentEntity, stateInformation);
        }

        protected void LogErrorString(string errorReason, MatchEntity parentEntity, StateInformation stateInformation)
        {
            var errorStr = $"Tried to evaluate {GetType()} but couldn't because: {errorReason}\n"+
                           $"Parent Entity: {parentEntity?.ToLogString()}\n" +
                           $"Current Action: {stateInformation?.currentAction?.matchAction?.GetName()}";
            PelnetorServiceLogger.Log(errorStr, PelnetorServiceLogger.LogLevel.ERROR);
        }
    }
}
