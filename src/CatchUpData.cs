/*
 * Builds a per-player snapshot of a running match. It holds a board copy with private entities
 * hidden, the current operation's ID and status, a result trimmed to a few modification types, any
 * pending selection, and both players' timers. The constructor reads the live board and operation.
 * Building the result advances the requesting player's message counter on the operation, so each
 * snapshot uses up one message index.
 */
using System;
using System.Collections.Generic;
using MatchLogic.source.MatchLogic.MatchOperation.DataObjects;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class CatchUpData
    {
        /// <summary>
        /// Checked against each modification's exact runtime type, so only these four types are
        /// kept and subclasses of them are dropped.
        /// </summary>
        private readonly List<Type> typesOfModificationsToKeep = new List<Type>() {
            typeof(CreateUITriggerModification),
            typeof(CoinFlipModification),
            typeof(SetMetaDataModification),
            typeof(EndGameModification)
        };

        [JsonProperty] public MatchBoard matchBoard { get; private set; }
        [JsonProperty] public int messageIndex { get; private set; }
        [JsonProperty] public string operationId { get; private set; }
        [JsonProperty] public OperationStatus operationStatus { get; private set; }
        [JsonProperty] public MatchOperationResult matchOperationResult { get; private set; }
        [JsonProperty] public PlayerSelectionInfo playerSelectionInfo { get; private set; }
        [JsonProperty] public OpponentSelectionInfo opponentSelectionInfo { get; private set; }
        [JsonProperty] public bool p1TimeIsActive { get; private set; }
        [JsonProperty] public float p1MatchTimeRemaining { get; private set; }
        [JsonProperty] public long p1MatchEndTime { get; private set; }
        [JsonProperty] public float p1OperationTimeRemaining { get; private set; }
        [JsonProperty] public long p1OperationEndTime { get; private set; }
        [JsonProperty] public bool p2TimeIsActive { get; private set; }
        [JsonProperty] public float p2MatchTimeRemaining { get; private set; }
        [JsonProperty] public long p2MatchEndTime { get; private set; }
        [JsonProperty] public float p2OperationTimeRemaining { get; private set; }
        [JsonProperty] public long p2OperationEndTime { get; private set; }

        [JsonConstructor]
        public CatchUpData()
        {
        }

        public CatchUpData(MatchBoard mb, MatchOperation matchOperation, int index, string playerId,
            bool isInputUpdate, IMatchOperationResultEntityProvider matchOperationResultEntityProvider)
        {
            // The snapshot is a copy in which the cards this player may not see are PRIVATE cards.
            // While either player is in setup, the other player's active and bench are hidden too,
            // as the result hides their moves.
            matchBoard = mb.CopyMatchBoard();
            bool isPlayer1 = mb.IsPlayer1(playerId);
            // A player is in setup only when the stored state is exactly 0; when the key is absent
            // the default is -1.
            bool inSetup = mb.player1.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1, true) == 0 ||
                           mb.player2.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1, true) == 0;
            // Each zone is paired with its board position, so the privatizing call can set
            // positions on the hidden entities. The two active slots are single entries and are
            // handled after the loop.
            foreach (var (cards, pos) in new[]
                     {
                         (matchBoard.p1Hand, BoardPos.Player1Hand), (matchBoard.p2Hand, BoardPos.Player2Hand),
                         (matchBoard.p1Deck, BoardPos.Player1Deck), (matchBoard.p2Deck, BoardPos.Player2Deck),
                         (matchBoard.p1Prize, BoardPos.Player1Prize), (matchBoard.p2Prize, BoardPos.Player2Prize),
                         (matchBoard.p1HiddenPending, BoardPos.Player1HiddenPending), (matchBoard.p2HiddenPending, BoardPos.Player2HiddenPending),
                         (matchBoard.p1Bench, BoardPos.Player1Bench), (matchBoard.p2Bench, BoardPos.Player2Bench)
                     })
            {
                // For player 1 outside setup, only zones that MatchUtils reports as private to
                // player 1 are hidden. During setup, every player-2 zone in this list is hidden as
                // well.
                if (MatchUtils.IsPosPrivateToPlayer(pos, isPlayer1) || (inSetup && MatchUtils.IsPlayer1Pos(pos) != isPlayer1))
                {
                    matchBoard.PrivatizeNonRevealedEntitiesAndSetBoardPositions(cards, pos);
                }
            }
            // The opponent's active slot is a single field, so it is passed by ref to let the call
            // replace it.
            if (inSetup && isPlayer1)
            {
                matchBoard.PrivatizeNonRevealedEntityAndSetBoardPositions(ref matchBoard.p2Active, BoardPos.Player2Active);
            }
            else if (inSetup)
            {
                matchBoard.PrivatizeNonRevealedEntityAndSetBoardPositions(ref matchBoard.p1Active, BoardPos.Player1Active);
            }
            // Runs once, after all zones and both actives have been changed on the copy.
            matchBoard.RebuildEntityList();
            messageIndex = index;
            operationId = matchOperation.operationID;
            operationStatus = matchOperation.status;

            // A delta index of 0 includes every modification the operation holds, before the
            // filter below trims them.
            matchOperationResult =
                new MatchOperationResult(matchOperation, 0, mb.IsPlayer1(playerId), isInputUpdate, matchOperationResultEntityProvider);
            matchOperationResult.actionModifications.RemoveAll(x => !typesOfModificationsToKeep.Contains(x.GetType()));

            PlayerSelection playerSelection = matchOperation.GetPreviousSelection();

            // A selection is included only while the operation waits for input and that selection
            // is unfinished. Its owner gets a copy to act on, and the other player gets opponent
            // info built from the original.
            if (matchOperation.status == OperationStatus.WaitingForInput && playerSelection != null &&
                !playerSelection.isComplete)
            {
                if ((playerSelection.ForPlayer1() && mb.IsPlayer1(playerId)) ||
                    (playerSelection.ForPlayer2() && mb.IsPlayer2(playerId)))
                {
                    playerSelectionInfo = new PlayerSelectionInfo(playerSelection.CopySelection(), matchOperation);
                }
                else
                {
                    opponentSelectionInfo =
                        new OpponentSelectionInfo(playerSelection, matchOperation);
                }
            }

            // Time counts as active only when the match timer is used. Without a match timer, the
            // remaining time reports DEBUG_MAX_MATCH_TIME and the end time reports 0; without an
            // operation timer, both operation values report 0.
            p1TimeIsActive = matchOperation.p1TimeActive && matchOperation.p1UseMatchTimer;
            p1MatchTimeRemaining =
                matchOperation.p1UseMatchTimer ? matchOperation.p1MatchTimeRemaining : MatchUtils.DEBUG_MAX_MATCH_TIME;
            p1MatchEndTime = matchOperation.p1UseMatchTimer ? matchOperation.p1MatchEndTime : 0;
            p1OperationTimeRemaining = matchOperation.p1UseOperationTimer
                ? matchOperation.p1OperationTimeRemaining
                : 0f;
            p1OperationEndTime = matchOperation.p1UseOperationTimer ? matchOperation.p1OperationEndTime : 0;

            p2TimeIsActive = matchOperation.p2TimeActive && matchOperation.p2UseMatchTimer;
            p2MatchTimeRemaining =
                matchOperation.p2UseMatchTimer ? matchOperation.p2MatchTimeRemaining : MatchUtils.DEBUG_MAX_MATCH_TIME;
            p2MatchEndTime = matchOperation.p2UseMatchTimer ? matchOperation.p2MatchEndTime : 0;
            p2OperationTimeRemaining = matchOperation.p2UseOperationTimer
                ? matchOperation.p2OperationTimeRemaining
                : 0f;
            p2OperationEndTime = matchOperation.p2UseOperationTimer ? matchOperation.p2OperationEndTime : 0;
        }
    }
}
