/*
 * Restarts the match flow. Every entity's metadata is cleared, and status effects are cleared on
 * player entities only. It then queues the start-of-game events on the board entity and records a
 * matching trigger delta for each in one modification. It always returns true.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    [Serializable]
    public class ResetGame : SubAction
    {
        [JsonConstructor]
        public ResetGame()
        {
        }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Non-player entities keep their status effects; only their metadata is cleared.
            foreach (var entity in stateInformation.matchOperation.workingBoard.AllEntityList())
            {
                entity.ClearAllMetaData();
                if (entity is PlayerEntity playerEntity)
                {
                    playerEntity.ClearAllStatusEffects();
                }
            }

            var boardEntity = stateInformation.matchOperation.workingBoard.boardEntity;
            var actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            CreateTriggerModification traitsModification = new CreateTriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessID, subactionProcessID);

            // Events are queued in the order start game, starting coin flip, starting deal. Each
            // queue call is paired with a trigger delta for the same event on the board entity.
            stateInformation.matchOperation.QueueEvent(MatchEventType.StartGame, boardEntity, actionProcessID);
            traitsModification.AddCreateTriggerDelta(boardEntity, MatchEventType.StartGame, stateInformation);
            
            stateInformation.matchOperation.QueueEvent(MatchEventType.StartingCoinFlip, boardEntity, actionProcessID);
            traitsModification.AddCreateTriggerDelta(boardEntity, MatchEventType.StartingCoinFlip, stateInformation);

            stateInformation.matchOperation.QueueEvent(MatchEventType.StartingDeal, boardEntity, actionProcessID);
            traitsModification.AddCreateTriggerDelta(boardEntity, MatchEventType.StartingDeal, stateInformation);

            stateInformation.matchOperation.AddModification(traitsModification);

            return true;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.ResetGame;
        }
    }
}
