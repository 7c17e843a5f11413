/*
 * Holds the outcome of a coin flip for the client: the heads count, the raw and final results as
 * strings of '1' (heads) and '0' (tails), and display flags. The object-based constructor also
 * credits the flips to the CoinsFlipped and CoinFlipHeads match battle flags, while the id-based
 * constructor records nothing. A modification starts non-final and becomes final through
 * FinalizeCoinFlip.
 */
using System.Collections.Generic;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Holds the updated match entities for the coin flip action.
    /// </summary>
    [System.Serializable]
    public class CoinFlipModification : ActionModification
    {
        [JsonProperty] public bool flipUntil { get; private set; }
        [JsonProperty] public bool stayOpen { get; private set; }
        [JsonProperty] public int headsCount { get; private set; }
        [JsonProperty] public string flipResults { get; private set; }
        [JsonProperty] public string finalFlipResults { get; private set; }
        [JsonProperty] public bool useP1Coin { get; private set; }
        [JsonProperty] public string uiMessageOverride { get; private set; }

        /// <summary>
        /// Defaults to true and is the only property with a public setter, so other code can clear
        /// it after construction.
        /// </summary>
        [JsonProperty]
        public bool headsCountWasUsed { get; set; } = true;

        [JsonProperty]
        public bool isFinal { get; private set; }

        public IEnumerable<CoinFlipOutcome> GetFinalFlipOutcomes()
        {
            return GetOutcomesFromResultsString(this.finalFlipResults);
        }

        public IEnumerable<CoinFlipOutcome> GetFlipOutcomes()
        {
            return GetOutcomesFromResultsString(this.flipResults);
        }

        /// <summary>
        /// Reads the string lazily: '1' yields Heads, '0' yields Tails, and any other character is
        /// skipped. Example: "1x01" gives Heads, Tails, Heads. A null string throws only once the
        /// sequence is enumerated.
        /// </summary>
        private IEnumerable<CoinFlipOutcome> GetOutcomesFromResultsString(string results)
        {
            foreach (char c in results)
            {
                if (c == '1')
                {
                    yield return CoinFlipOutcome.Heads;
                }
                else if (c == '0')
                {
                    yield return CoinFlipOutcome.Tails;
                }
            }
        }

        /// <summary>
        /// Serialization Constructor! Do NOT use this to create new Modifications!
        /// </summary>
        [JsonConstructor]
        public CoinFlipModification() : base()
        {
        }

        /// <summary>
        /// Chains to the id-based constructor, then records battle flags. The number of flips is
        /// flipResults.Length, while heads come from headsCount; so "110" with headsCount 2 adds 3
        /// flips and 2 heads.
        /// </summary>
        public CoinFlipModification(int headsCount, string flipResults, string finalFlipResults, bool stayOpen, bool flipUntil, bool useP1Coin, string uiMessageOverride, MatchAction modificationAction, MatchEntity modificationEntity, StateInformation stateInformation, string actionProcessID, string subActionProcessID)
            : this(
                headsCount
                , flipResults
                , finalFlipResults
                , stayOpen
                , flipUntil
                , useP1Coin
                , uiMessageOverride
                , modificationAction.actionGuid
                , modificationEntity.entityID
                , actionProcessID
                , subActionProcessID)
        {
            UpdateMatchBattleFlags(modificationAction, modificationEntity, stateInformation, flipResults.Length);
        }
        /// <summary>
        /// Takes ids instead of objects and updates no battle flags, so flips created through it
        /// are not counted.
        /// </summary>
        public CoinFlipModification(int headsCount, string flipResults, string finalFlipResults, bool stayOpen, bool flipUntil, bool useP1Coin, string uiMessageOverride, string modificationActionGuid, string modificationEntityId, string actionProcessId, string subActionProcessId) : base(
            modificationActionGuid
            , modificationEntityId
            , actionProcessId
            , subActionProcessId
            , BoardPos.NONE
            , null)
        {
            this.headsCount = headsCount;
            this.flipResults = flipResults;
            this.finalFlipResults = finalFlipResults;
            this.stayOpen = stayOpen;
            this.useP1Coin = useP1Coin;
            this.flipUntil = flipUntil;
            this.uiMessageOverride = uiMessageOverride;
            this.isFinal = false;
        }

        public void FinalizeCoinFlip()
        {
            this.isFinal = true;
        }

        /// <summary>
        /// The output is the same whether or not verbose is set: four lines with the flip mode, the
        /// stay-open flag, the heads count and the raw results.
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            return $"FlipUntil: {flipUntil}\n"
                   + $"StayOpen: {stayOpen}\n"
                   + $"HeadsCount: {headsCount}\n"
                   + $"FlipResults: {flipResults}";
        }
        /// <summary>
        /// Returns without counting when there is no state information, or when the action is named
        /// "StartingCoinFlip".
        /// </summary>
        private void UpdateMatchBattleFlags(MatchAction modificationAction, MatchEntity modificationEntity, StateInformation stateInformation, int flipsTotal)
        {
            if (stateInformation == null) return;

            //Do not add matchBattleFlags to the CoinFlipModification that occurs in response to calculating first player
            if (modificationAction.actionName.Equals("StartingCoinFlip")) return;

            // When the board is the flipper, the flips are credited to the entity that triggered
            // the current event; if there is no trigger entity, nothing is counted. Any other
            // entity is credited directly.
            if (modificationEntity is BoardEntity)
            {
                //We are dealing with a two sided coinflip, 4 way coinflip, random bounces or other coinflip form against self or opposing player.
                //The "Board" is tossing a coin for an individual player, use the tiggerEntity of the board to record the match battle flags.
                var recordingEntity = stateInformation.triggerEvent?.triggerEntity;
                if (recordingEntity != null)
                {
                    MatchUtils.UpdateMatchBattleFlag(recordingEntity, stateInformation, MatchBattleFlag.CoinsFlipped, flipsTotal);
                    MatchUtils.UpdateMatchBattleFlag(recordingEntity, stateInformation, MatchBattleFlag.CoinFlipHeads, headsCount);
                }
            }
            else
            {
                MatchUtils.UpdateMatchBattleFlag(modificationEntity, stateInformation, MatchBattleFlag.CoinsFlipped, flipsTotal);
                MatchUtils.UpdateMatchBattleFlag(modificationEntity, stateInformation, MatchBattleFlag.CoinFlipHeads, headsCount);
            }
        }
    }
}
