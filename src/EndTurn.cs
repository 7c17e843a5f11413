/*
 * Ends the current turn as the result of an effect, unless the EndTurn sub-action is blocked for
 * selfEntity. It flags the match operation to queue end-turn events with the effect-ended reason,
 * and it adds one turn-in-active-spot to each player's active card.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    [Serializable]
    public class EndTurn : SubAction
    {
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // When blocked, it returns false before any operation flag or match data is touched.
            if  (MatchUtils.IsSubActionBlocked(selfEntity, new SubActionDataObject(){SubActionType = GetSubActionType()}, parentAction , false, stateInformation))
            {
                return false;
            }

            stateInformation.matchOperation.shouldQueueEndTurnEvents = true;
            stateInformation.matchOperation.endTurnReason = EndTurnReason.EndedTurnDueToEffect;

            // The null-conditional skips a player whose active spot is empty.
            stateInformation.matchOperation.workingBoard.p1Active?.IncrementMatchData(
                MatchBattleFlag.CardEntityTurnsInActiveSpot, 1);
            stateInformation.matchOperation.workingBoard.p2Active?.IncrementMatchData(
                MatchBattleFlag.CardEntityTurnsInActiveSpot, 1);
            
            return true;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.EndTurn;
        }
    }
}
