/*
 * Records the outcome of a match: which player won, win and loss variants of the reason loc ID and
 * jumbotron effect override, and end-of-match stats for each player. CalculateEndGameStats reads
 * battle flags for both players on the working board and asks the MVP calculator for each side's
 * MVP card, replacing both stats objects. The two Get methods pick the win or loss variant for
 * whichever side is asking, based on winner.
 */
using System;
using System.Collections.Generic;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class EndGameModification : ActionModification
    {
        [JsonProperty]
        public int winner;

        [JsonProperty]
        protected string winGameEndReasonLocID = "";

        [JsonProperty]
        protected string lossGameEndReasonLocID = "";

        [JsonProperty]
        public PlayerEndGameStats player1Stats = new PlayerEndGameStats();

        [JsonProperty]
        public PlayerEndGameStats player2Stats = new PlayerEndGameStats();

        [JsonProperty]
        private VFXIdentifier jumbotronWinOverrideEffectId;

        [JsonProperty]
        private VFXIdentifier jumbotronLossOverrideEffectId;

        /// <summary>
        /// Not serialised; the JSON constructor supplies the default calculator, so a deserialised
        /// instance uses that default and never an injected one.
        /// </summary>
        private readonly IMvpCardCalculator mvpCardCalculator;

        [JsonConstructor]
        public EndGameModification()
        {
            mvpCardCalculator = new MvpCardCalculator(new SystemRandomNumberGeneratorFactory());
        }

        /// <summary>
        /// The base call dereferences modificationAction and modificationOrigin, so neither may be
        /// null.
        /// </summary>
        public EndGameModification
        (
            int winner,
            string winGameEndReasonLocID, string lossGameEndReasonLocID, 
            VFXIdentifier winGameJumbotronOverrideEffectId, 
            VFXIdentifier lossGameJumbotronOverrideEffectId,
            MatchAction modificationAction,
            MatchEntity modificationOrigin,
            string actionProcessID,
            string subActionProcessID,
            IMvpCardCalculator mvpCardCalculator = null
        ) : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
            this.winner = winner;
            this.winGameEndReasonLocID = winGameEndReasonLocID;
            this.lossGameEndReasonLocID = lossGameEndReasonLocID;
            this.jumbotronWinOverrideEffectId = winGameJumbotronOverrideEffectId;
            this.jumbotronLossOverrideEffectId = lossGameJumbotronOverrideEffectId;
            // A null calculator falls back to the same default the JSON constructor builds.
            this.mvpCardCalculator = mvpCardCalculator ?? new MvpCardCalculator(new SystemRandomNumberGeneratorFactory());
        }

        public void CalculateEndGameStats(StateInformation stateInformation)
        {
            // Calculate Player 1 Stats
            var player1Stats = new PlayerEndGameStats();
            
            PlayerEntity player1 = stateInformation.matchOperation.workingBoard.player1;
            player1Stats.damageDealt = (int)player1.GetMatchBattleFlagData(MatchBattleFlag.TotalDamage);
            player1Stats.coinFlipsWon = (int)player1.GetMatchBattleFlagData(MatchBattleFlag.CoinFlipHeads);
            // Player 1's cards from the working board go to the calculator, and its string result
            // is stored as mvpCardSourceID.
            player1Stats.mvpCardSourceID = CalculateCardMVP(stateInformation.matchOperation.workingBoard.GetAllPlayer1Cards(), stateInformation);

            // The stats object is replaced whole rather than updated, so a second call leaves only
            // the newest figures.
            this.player1Stats = player1Stats;

            // Calculate Player 2 Stats
            var player2Stats = new PlayerEndGameStats();

            PlayerEntity player2 = stateInformation.matchOperation.workingBoard.player2;
            player2Stats.damageDealt = (int)player2.GetMatchBattleFlagData(MatchBattleFlag.TotalDamage);
            player2Stats.coinFlipsWon = (int)player2.GetMatchBattleFlagData(MatchBattleFlag.CoinFlipHeads);
            // Player 2 takes exactly the same steps as player 1, using player 2's entity and
            // cards.
            player2Stats.mvpCardSourceID = CalculateCardMVP(stateInformation.matchOperation.workingBoard.GetAllPlayer2Cards(), stateInformation);

            this.player2Stats = player2Stats;
        }

        private string CalculateCardMVP(List<CardEntity> allPlayerCards, StateInformation stateInformation)
        {
            // Forwards the card list and the match operation to whichever calculator the
            // constructor stored.
            return mvpCardCalculator.CalculateMvpCard(allPlayerCards, stateInformation.matchOperation);
        }
        
        [Serializable]
        public class PlayerEndGameStats
        {
            [JsonProperty]
            public int damageDealt = 0;

            [JsonProperty]
            public int coinFlipsWon = 0;
            [JsonProperty]
            public string mvpCardSourceID;
        }
        
        public string GetGameEndReasonLocID(bool isPlayer1)
        {
            // Example: with winner 2, isPlayer1 false selects the win ID and isPlayer1 true
            // selects the loss ID.
            return (winner == 1 && isPlayer1) || (winner == 2 && !isPlayer1) ? winGameEndReasonLocID : lossGameEndReasonLocID;
        }

        public VFXIdentifier GetJumbotronOverrideEffectId(bool isPlayer1)
        {
            // Uses the same side selection as GetGameEndReasonLocID, applied to the jumbotron
            // effect overrides.
            return (winner == 1 && isPlayer1) || (winner == 2 && !isPlayer1) ? jumbotronWinOverrideEffectId : jumbotronLossOverrideEffectId;
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            return "Winner: " + (winner == 1 ? "PlayerA" : "PlayerB");
        }
    }
}
