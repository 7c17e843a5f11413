/*
 * Ends the match: it works out which player number wins from the configured player subset, marks
 * the working board as game over, and records any special end-game reasons on the winner. It also
 * adds the elapsed turn time to the operating player's match data. It then queues an
 * EndGameModification that carries the winner, both localization IDs and the optional win and loss
 * jumbotron effects. The modification computes its stats before it is added, and the current
 * action's process index is set to -1 only after it is queued.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MatchLogic.Utils;
using Newtonsoft.Json;
using TimeProvider.source;

namespace MatchLogic
{
    [Serializable]
    public class EndGame : SubAction
    {
        /// <summary>
        /// Localization ID for the winner's end reason, handed unchanged to EndGameModification
        /// together with the loss ID below.
        /// </summary>
        [JsonProperty] public string winGameEndReasonLocID;
        [JsonProperty] public string lossGameEndReasonLocID;
        /// <summary>
        /// Player subset that is turned into a winning player number in RunSubAction; that number
        /// also picks which player receives special end-game reasons.
        /// </summary>
        [JsonProperty] [DefaultValue(EntityCategoryPlayerSubset.Player1)] public EntityCategoryPlayerSubset winnerType;

        /// <summary>
        /// Evaluated on each run; a non-empty result is appended to the winner's GameEndReason
        /// metadata and adds one to PlayerWinConditions.
        /// </summary>
        [JsonProperty] public StringVariableTotal specialEndGameReasons = new StringVariableTotal();
        /// <summary>
        /// Evaluated to a string and converted to a VFXIdentifier; whatever identifier the
        /// conversion leaves in its out value goes into the modification.
        /// </summary>
        [JsonProperty] public StringVariableTotal jumbotronWinEffectOverride = new StringVariableTotal();
        [JsonProperty] public StringVariableTotal jumbotronLossEffectOverride = new StringVariableTotal();
        [JsonConstructor]
        public EndGame() {}

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // The winner is resolved before isGameOver is set and before any metadata changes.
            int winner = new EntityCategoryPlayerSubsetEvaluatorFactory().
                GetEntityCategoryPlayerSubsetEvaluator(winnerType).GetCorrespondingPlayerNumber(selfEntity, 
                    stateInformation);
            stateInformation.matchOperation.workingBoard.isGameOver = true;
            CheckForSpecialEndGameReasons(winner, selfEntity, stateInformation);
            // Match time is recorded only when the operating player is a PlayerEntity.
            if (stateInformation.matchOperation.operationPlayer is PlayerEntity operationPlayerEntity)
            {
                // currentTurnStartTime is read as DateTime ticks, and the time-travel-adjusted UTC
                // clock is measured against it; for example, 90.7 seconds since the turn started
                // truncates to 90.
                int matchtime =(int) DateTimeProvider.UtcNowTimeTraveled.Subtract(new DateTime(stateInformation.matchOperation.workingBoard.currentTurnStartTime)).TotalSeconds;

                operationPlayerEntity.IncrementMatchData(MatchBattleFlag.PlayerMatchTime, matchtime);
            }
            // Both process IDs are captured here, before SetCurrentProcessIndex(-1) below changes
            // the current action's position.
            var actionID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var currentSubActionProcessID=stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            VFXIdentifier winEffectIdentifier;
            VFXIdentifier lossEffectIdentifier;
            // A null override field passes a null string to the conversion.
            VFXIdentifier.TryConvertStringToVfxIdentifier(jumbotronWinEffectOverride?.GetValue(selfEntity, stateInformation), out winEffectIdentifier);
            VFXIdentifier.TryConvertStringToVfxIdentifier(jumbotronLossEffectOverride?.GetValue(selfEntity, stateInformation), out lossEffectIdentifier);
            var endGameModification = new EndGameModification(winner, winGameEndReasonLocID, lossGameEndReasonLocID, winEffectIdentifier, lossEffectIdentifier, parentAction, selfEntity, actionID,currentSubActionProcessID);
            // Stats are calculated before the modification enters the match operation.
            endGameModification.CalculateEndGameStats(stateInformation);
            stateInformation.matchOperation.AddModification(endGameModification);
            stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(-1);
            
            return true;

        }

        private void CheckForSpecialEndGameReasons(int winner, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // A null total or a null evaluated value both become an empty string, which skips the
            // whole block.
            string specialReasons = specialEndGameReasons?.GetValue(selfEntity, stateInformation) ?? "";

            if (string.IsNullOrEmpty(specialReasons) == false)
            {
                // A winner of 1 selects player1; any other number selects player2.
                var winningPlayer = winner == 1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                // The stored count is read and written back one higher, so each end with special
                // reasons adds one win condition.
                var existingWinConditions = winningPlayer.GetMetaData<int>(MetaDataKey.PlayerWinConditions, -1, true);
                winningPlayer.SetMetaData(MetaDataKey.PlayerWinConditions, existingWinConditions + 1,false,null, duration: PlayerDuration.UntilCanceled);

                var existingSpecialEndGameReasons =
                    winningPlayer.GetMetaData<string>(MetaDataKey.GameEndReason,-1,true);
                // Reasons are concatenated with no separator: existing "A" plus new "B" gives
                // "AB".
                existingSpecialEndGameReasons += specialReasons;
                winningPlayer.SetMetaData(MetaDataKey.GameEndReason, existingSpecialEndGameReasons, true,stateInformation, duration: PlayerDuration.UntilCanceled);
            }
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.EndGame;
        }
    }
}
