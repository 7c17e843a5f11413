/*
 * Packages the outcome of a match operation: identity and status, the board's ability and effect
 * blockers, both players' timers, completed selections, the modifications from a start index, and
 * the entities they touched. The three-argument constructor adds modifications as they are. The
 * per-player constructor privatizes each modification for the receiver, lets a provider collect
 * entities, and skips ability states in zones private to that player. Both fill the common fields
 * through PopulateMainVariables after the parameterless constructor has created the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MatchLogic.source.MatchLogic.MatchOperation.DataObjects;
using Newtonsoft.Json;


namespace MatchLogic
{
    [Serializable]
    public class MatchOperationResult
    {
        #region JsonProperty

        [JsonProperty] public string operationID { get; private set; }
        [JsonProperty] public int operationNumber { get; private set; }
        [JsonProperty] public bool matchStarted { get; private set; }
        [JsonProperty] public int messageIndex { get; private set; }
        [JsonProperty] [DefaultValue(OperationStatus.Finished)] public OperationStatus operationStatus;
        [JsonProperty] public PlayerOperation playerOperation { get; private set; }

        [JsonProperty] public List<ActionModification> actionModifications { get; private set; }

        [JsonProperty] public List<MatchEntity> updatedEntities { get; private set; }

        [JsonProperty] public List<MatchBoard.AbilityBlocker> abilityBlockList { get; private set; } = new List<MatchBoard.AbilityBlocker>();

        [JsonProperty] public EffectBlockerCollection effectBlockers { get; private set; } = new EffectBlockerCollection();
        [JsonProperty] public bool isInputUpdate;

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

        [JsonProperty] public List<string> completedSelections { get; private set; } = new List<string>();

        [JsonProperty] public bool doesNotInterruptSelection = false;

        #endregion

        #region Standard Methods

        [JsonConstructor]
        public MatchOperationResult()
        {
            // Both lists exist even when JSON leaves them out, and the other constructors chain
            // here so that they can add to them.
            actionModifications = new List<ActionModification>();
            updatedEntities = new List<MatchEntity>();
        }

        public MatchOperationResult(MatchOperation matchOperation, int deltaIndex, bool isInputUpdate) : this()
        {
            // This constructor leaves messageIndex at 0 and does not touch the operation's
            // per-player counters.
            messageIndex = 0;
            PopulateMainVariables(matchOperation, isInputUpdate);

            // Only modifications from deltaIndex on are included. For example, a deltaIndex of 3
            // on five modifications adds entries 3 and 4.
            for (int i = deltaIndex; i < matchOperation.actionModifications.Count; i++)
            {
                ActionModification action = matchOperation.actionModifications[i];
                actionModifications.Add(action);

                foreach (ActionModification.UpdatedEntity updatedEntity in action.updatedEntities)
                {
                    AddToUpdatedEntities(matchOperation.workingBoard, updatedEntity.entityID);
                }
            }

            // Entities whose ability state changed are added even if no modification in range
            // touched them.
            foreach (string updatedAbilityState in matchOperation.workingBoard.updatedAbilityStates)
            {
                AddToUpdatedEntities(matchOperation.workingBoard, updatedAbilityState);
            }
        }

        /// <summary>
        /// Adds an entity at most once and logs an error for an ID that is not on the board.
        /// </summary>
        private void AddToUpdatedEntities(MatchBoard workingBoard, string entityID)
        {
            MatchEntity matchEntity = workingBoard.GetEntityByID(entityID);

            if (matchEntity == null)
            {
                PelnetorServiceLogger.Log("Entity should never return null. Match board must be in a bad state.",
                    PelnetorServiceLogger.LogLevel.ERROR);
                return;
            }

            // An attached card is reported through its parent, so the card itself is not added.
            if (matchEntity is CardEntity card && !String.IsNullOrEmpty(card.currentParentEntityID))
            {
                MatchEntity parentCard = workingBoard.GetEntityByID(card.currentParentEntityID);
                if (!updatedEntities.Contains(parentCard))
                {
                    updatedEntities.Add(parentCard);
                }
            }
            else if (!updatedEntities.Contains(matchEntity))
            {
                updatedEntities.Add(matchEntity);
            }
        }

        /// <summary>
        /// Shared by both public constructors; it copies the operation's fields and derives the
        /// timer values.
        /// </summary>
        private void PopulateMainVariables(MatchOperation matchOperation, bool isInputUpdate)
        {
            matchStarted = matchOperation.matchStarted;
            operationID = matchOperation.operationID;
            operationNumber = matchOperation.operationIndex;
            operationStatus = matchOperation.status;
            playerOperation = matchOperation.playerOperation;
            // These assign the board's own blocker collections, so the result shares them with the
            // board rather than holding separate lists.
            abilityBlockList = matchOperation.workingBoard.abilityBlockers;
            effectBlockers = matchOperation.workingBoard.effectBlockers;
            this.isInputUpdate = isInputUpdate;
            // A player without a match timer reports DEBUG_MAX_MATCH_TIME remaining and an end
            // time of 0. Without an operation timer, both operation values are 0.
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

            completedSelections = matchOperation.GetCompletedSelectionIDs();
            doesNotInterruptSelection = matchOperation.doesNotInterruptSelection;
        }

        public MatchOperationResult(MatchOperation matchOperation, int deltaIndex, bool isPlayer1, bool isInputUpdate,
            IMatchOperationResultEntityProvider matchOperationResultEntityProvider) : this()
        {
            // Takes the receiver's counter and then increments it. For example, a counter at 4
            // gives this result index 4 and leaves the counter at 5. Each player counts
            // separately.
            if (!isPlayer1)
            {
                messageIndex = matchOperation.p2MessageIndex++;
            }
            else
            {
                messageIndex = matchOperation.p1MessageIndex++;
            }

            PopulateMainVariables(matchOperation, isInputUpdate);

            // Handed to Privatize for each action, then replaced by a copy of the board's list
            // once the loop ends.
            List<string> updatedAbilityStates = new List<string>();
            // Missing setup metadata reads as -1. So only an explicit 0 counts as in setup.
            bool player1InSetup = matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1, true) == 0;
            bool player2InSetup = matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerSetupState, -1, true) == 0;

            List<ActionModification> actionMods = matchOperation.CopyActionMods();
            for (int i = deltaIndex; i < actionMods.Count; i++)
            {
                ActionModification action = actionMods[i];
                // For an origin card that is out of play, the origin index is set to the card's
                // place in its zone under the operation's current state. IndexOf gives -1 if the
                // card is not in that list.
                if (matchOperation.workingBoard.GetEntityByID(action.actionOriginEntityID) is CardEntity actionCard && MatchUtils.IsOutOfPlay(actionCard.currentGamePos))
                {
                    action.SetOriginIndex(MatchUtils.GetEntities(actionCard.currentGamePos, new StateInformation(matchOperation)).IndexOf(actionCard));
                }
                
                // Privatize runs before entity collection and gets both setup flags and the
                // receiver's side. It may add to the lists it is passed.
                action.Privatize(player1InSetup, player2InSetup, isPlayer1, updatedEntities, updatedAbilityStates);
                
                foreach (ActionModification.UpdatedEntity updatedEntity in action.updatedEntities)
                {
                    // The provider decides what each update contributes to updatedEntities.
                    matchOperationResultEntityProvider.PopulateUpdatedEntities(matchOperation.workingBoard,
                        updatedEntity, updatedEntities);
                }

                actionModifications.Add(action);
            }

            // A copy of the board's list, so that removing the entries private to this player
            // below leaves them for the other player's result.
            updatedAbilityStates = new List<string>(matchOperation.workingBoard.updatedAbilityStates);

            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = updatedAbilityStates.Count - 1; i >= 0; i--)
            {
                if (!AddToUpdatedEntitiesIfPublic(matchOperation.workingBoard, updatedAbilityStates[i], isPlayer1))
                {
                    updatedAbilityStates.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns false and adds nothing when the entity sits in a zone private to this player.
        /// Otherwise it adds the entity, or the parent of an attached card, without duplicates, and
        /// returns true.
        /// </summary>
        private bool AddToUpdatedEntitiesIfPublic(MatchBoard workingBoard, string entityID, bool isPlayer1)
        {
            MatchEntity matchEntity = workingBoard.GetEntityByID(entityID);
            if (MatchUtils.IsPosPrivateToPlayer(matchEntity.currentPos, isPlayer1))
            {
                return false;
            }

            if (matchEntity is CardEntity card)
            {
                if (!String.IsNullOrEmpty(card.currentParentEntityID))
                {
                    MatchEntity parentCard = workingBoard.GetEntityByID(card.currentParentEntityID);
                    if (!updatedEntities.Contains(parentCard))
                    {
                        updatedEntities.Add(parentCard);
                    }
                }
                else if (!updatedEntities.Contains(matchEntity))
                {
                    updatedEntities.Add(matchEntity);
                }
            }
            else if (!updatedEntities.Contains(matchEntity))
            {
                updatedEntities.Add(matchEntity);
            }

            return true;
        }

        public string PrintJson()
        {
            // Serializes with the replayAuto settings from SerializeResolver.
            return JsonConvert.SerializeObject(this, SerializeResolver.replayAuto);
        }

        public string Print()
        {
            // The null-conditional accesses let this print with no player operation; those fields
            // then come out empty.
            return "MatchOperationResult:\n" +
                   "OperationID:" + operationID + "\n" +
                   $"OperationNumber:{operationNumber}\n" +
                   $"MessageIndex:{messageIndex}\n" +
                   "PlayerID:" + playerOperation?.accountID + "\n" +
                   "MatchID:" + playerOperation?.matchID + "\n" +
                   $"OperationType:{playerOperation?.operationType}\n" +
                   "OperationStatus:" + operationStatus.ToString() + "\n";
        }

        #endregion
    }
}
