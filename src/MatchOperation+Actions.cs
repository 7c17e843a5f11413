/*
 * Turns the current player operation into queued actions, and runs dry-run checks on whether an
 * operation can be performed. QueuePlayerOperation reads the operation fields (playerOperation,
 * operationOrigin, operationTarget, operationSelectedAction, operationPlayer) together with
 * workingBoard. It ends in one of three ways: it appends actions to operationActionQueue, it
 * raises shouldQueueEndTurnEvents, or it sets status to Error. CanPerformOperation and
 * CanPerformOperationWithoutLosing must call UpdatePlayerOperationValues before
 * QueuePlayerOperation, and they check status after each step. The latter also calls Handle and
 * fills pending selections automatically. The remaining helpers build events, delegate rule checks
 * and decide whether an action may be used or replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public partial class MatchOperation
    {
        /// <summary>
        /// Every queue-building call goes through this queuer, which is given either a local list
        /// or operationActionQueue to fill.
        /// </summary>
        internal IActionQueuer ActionQueuer { get; }

        public void QueuePlayerOperation()
        {
            // Actions are built in a local list first, so operationActionQueue is only extended
            // once queuing has produced something (quit operations excepted).
            List<QueuedAction> queue = new List<QueuedAction>();

            // Quit-type operations bypass the IsTurn rule check, so a player can quit outside
            // their own turn.
            if (IsQuitOperation(playerOperation.operationType))
            {
                if (!workingBoard.isGameOver)
                {
                    if (operationPlayer is PlayerEntity playerEntity)
                    {
                        // currentTurnStartTime is read as DateTime ticks, and the elapsed seconds
                        // are truncated by the int cast. For example, a turn that started 90.7
                        // seconds ago adds 90 to the quitting player's PlayerMatchTime.
                        int matchTime = (int)TimeProvider.source.DateTimeProvider.UtcNowTimeTraveled.Subtract(new DateTime(workingBoard.currentTurnStartTime)).TotalSeconds;
                        playerEntity.IncrementMatchData(MatchBattleFlag.PlayerMatchTime, matchTime);
                        
                        if (playerOperation.operationType == OperationType.TimeoutForceQuit)
                        {
                            // The game-end reason goes to the opponent of the quitting player,
                            // stored in brackets.
                            PlayerEntity otherPlayer = playerEntity.isPlayer1 ? workingBoard.player2 : workingBoard.player1;
                            string gameEndReason = "[" + GameEndReason.OpponentTimeout + "]";
                            otherPlayer.SetMetaData(MetaDataKey.GameEndReason, gameEndReason);
                        }

                        if (playerOperation.operationType == OperationType.MatchTimeout)
                        {
                            PlayerEntity otherPlayer = playerEntity.isPlayer1 ? workingBoard.player2 : workingBoard.player1;
                            string gameEndReason = "[" + GameEndReason.OpponentMatchTimeout + "]";
                            otherPlayer.SetMetaData(MetaDataKey.GameEndReason, gameEndReason);
                        }
                    }

                    // Unlike other operations, the quit queue is appended even when it is empty,
                    // and status is never set to Error here.
                    ActionQueuer.QueueQuitOperation(queue);
                    operationActionQueue.AddRange(queue);
                }
                else
                {
                    // Quitting after game over only logs; status is left unchanged.
                    PelnetorServiceLogger.Log("Concede Failed! Game is already over");
                }
            }
            else
            {
                // First query the origin to check if it's from the player's hand
                var operationEvent = CreateEvent(MatchEventType.Any, operationOrigin, operationPlayer);
                
                // Check that a player is able to play from their turn
                if (!_operationRulesValidator.CheckOperationRules(RuleType.IsTurn, operationEvent))
                {
                    // Failing the turn check means Error, except on a debug board when the
                    // selected action is the force-win debug action. In that case status becomes
                    // InProgress and queuing continues. The ?. guards a null selected action.
                    if (!workingBoard.boardEntity.debug || (workingBoard.boardEntity.debug && operationSelectedAction?.actionName != FORCE_WIN_DEBUG_ACTION_NAME))
                    {
                        status = OperationStatus.Error;
                        return;
                    }
                    else
                    {
                        status = OperationStatus.InProgress;
                    }
                }
                
                // AddOperationProcessQueue origin of the operation
                switch (playerOperation.operationType)
                {
                    case OperationType.Start:
                        ActionQueuer.QueueStartGameOperation(queue);
                        break;
                    case OperationType.Use:
                        // The Ability branch has no break, but actionType has only one value, so
                        // none of the later checks match and control reaches the break after the
                        // Game check.
                        if (operationSelectedAction.actionType == ActionType.Ability)
                        {
                            ActionQueuer.QueueAbility(false, operationSelectedAction, operationOrigin, operationOrigin, queue);
                        }

                        if (operationSelectedAction.actionType == ActionType.Debug)
                        {
                            ActionQueuer.QueueDebug(operationSelectedAction, queue);
                            break;
                        }

                        if (operationSelectedAction.actionType == ActionType.Attack)
                        {
                            ActionQueuer.QueueAttack(isTriggered: false, operationSelectedAction, operationOrigin, operationOrigin, queue);
                            break;
                        }

                        if (operationSelectedAction.actionType == ActionType.Trainer || operationSelectedAction.actionType == ActionType.Stadium)
                        {
                            ActionQueuer.QueueUseTrainer(false, operationSelectedAction, operationOrigin, operationOrigin, null, queue);
                            break;
                        }

                        if (operationSelectedAction.actionType == ActionType.Game)
                        {
                            ActionQueuer.QueueUseGameAction(operationSelectedAction, operationOrigin, queue);
                        }

                        break;
                    case OperationType.Place:
                        // Only the four active and bench positions, or the stadium slot, queue
                        // anything. Any other target position leaves the queue empty, which ends
                        // in Error.
                        if (playerOperation.targetPos == BoardPos.Player1Active || playerOperation.targetPos == BoardPos.Player2Active
                            || playerOperation.targetPos == BoardPos.Player1Bench || playerOperation.targetPos == BoardPos.Player2Bench)
                        {
                            ActionQueuer.QueuePlaceDaldedorOperation(operationOrigin as CardEntity, playerOperation.targetPos, queue);
                        }
                        else if (playerOperation.targetPos == BoardPos.BoardStadium)
                        {
                            ActionQueuer.QueuePlaceStadiumOperation(operationOrigin as CardEntity, queue);
                        }

                        break;
                    case OperationType.Evolve:
                        ActionQueuer.QueueEvolveOperation(operationOrigin as CardEntity, operationTarget as CardEntity, queue);
                        break;
                    case OperationType.Attach:
                        CardEntity cardEntity = operationOrigin as CardEntity;
                        CardFormat cardFormat = cardEntity.GetCardFormat(workingBoard);

                        // Card formats other than energy or trainer tool queue nothing and so end
                        // in Error.
                        if (cardFormat == CardFormat.BasicEnergy || cardFormat == CardFormat.SpecialEnergy)
                        {
                            ActionQueuer.QueueAttachEnergyOperation(operationSelectedAction, cardEntity, operationTarget as CardEntity, queue);
                        }
                        else if (cardFormat == CardFormat.TrainerTool)
                        {
                            ActionQueuer.QueueAttachToolOperation(cardEntity, operationTarget as CardEntity, queue);
                        }

                        break;
                    case OperationType.Retreat:
                        ActionQueuer.QueueRetreatOperation(queue);
                        break;
                    case OperationType.EndTurnTimeout:
                        // If the EndTurn rule fails, the break leads to an empty queue and
                        // therefore to Error.
                        if (!CanQueueEndTurnEvent())
                        {
                            break;
                        }

                        // Both end-turn cases return before the queue-count check, so an empty
                        // queue here is not an error; the end-turn work is signalled only through
                        // the flag.
                        MarkEndTurnEventsForQueueing();
                        // The timeout reason is recorded only on the timeout path. A plain End
                        // leaves endTurnReason as it was.
                        endTurnReason = EndTurnReason.TimedOut;
                        return;
                    case OperationType.End:
                        if (!CanQueueEndTurnEvent())
                        {
                            break;
                        }

                        MarkEndTurnEventsForQueueing();
                        return;
                    default:
                        // An operation type missing from this switch is a hard failure rather than
                        // a silent no-op.
                        throw new ArgumentOutOfRangeException(nameof(playerOperation.operationType), "Unhandled OperationType: " + playerOperation.operationType);
                }
                
                // Every non-quit, non-end-turn operation must produce at least one queued action,
                // or it counts as invalid.
                if (queue.Count == 0)
                {
                    status = OperationStatus.Error;
                }
                else
                {
                    operationActionQueue.AddRange(queue);
                }
            }
        }

        private void MarkEndTurnEventsForQueueing()
        {
            // The flag is checked in CanPerformOperationWithoutLosing to decide whether Handle
            // must run even when the action queue is empty.
            shouldQueueEndTurnEvents = true;
        }

        private bool CanQueueEndTurnEvent()
        {
            // The player is both the trigger entity and the trigger player of the DuringEndTurn
            // event used for the rule check.
            var matchEvent = CreateEvent(MatchEventType.DuringEndTurn, operationPlayer, operationPlayer);
            if (!_operationRulesValidator.CheckOperationRules(RuleType.EndTurn, matchEvent))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Optional arguments default to no target, BoardPos.NONE and an empty action ID.
        /// </summary>
        internal MatchEvent CreateEvent(MatchEventType matchEventType,
            MatchEntity triggerEntity,
            MatchEntity triggerPlayer,
            MatchEntity targetEntity = null,
            BoardPos targetPos = BoardPos.NONE,
            string triggerActionID = "")
        {
            return new MatchEvent(matchEventType, triggerEntity, triggerPlayer, targetEntity, targetPos, triggerActionID);
        }

        internal void QueueEvent(MatchEventType eventType, MatchEntity matchEntity, string actionID, bool toFront = false)
        {
            // Queued events always name operationPlayer as the trigger player. toFront is passed
            // through to the queuer to choose where the actions go in operationActionQueue.
            var queuedMatchEvent = CreateEvent(eventType, matchEntity, operationPlayer, triggerActionID: actionID);
            ActionQueuer.QueueActions(queuedMatchEvent, operationActionQueue, toFront);
        }
        
        internal bool ValidateRules(RuleType ruleType, StateInformation stateInformation)
        {
            return _operationRulesValidator.ValidateRules(ruleType, stateInformation);
        }

        /// <summary>
        /// For a card action on a card, the action must be among the card's current actions, unless
        /// overrides are allowed. An out-of-play Daldedor card may only use actions marked
        /// worksOutOfPlay. Every case that passes is then decided by MatchUtils.CanUseAction.
        /// </summary>
        internal bool IsActionAvailable(MatchAction action, MatchEntity parentEntity, MatchEvent matchEvent, bool allowActionOverrides = false)
        {
            var stateInformation = new StateInformation(this, matchEvent);
            
            if (action is CardAction cardAction && parentEntity is CardEntity parentCardEntity)
            {
                if (!allowActionOverrides && !parentCardEntity.GetAllActions(stateInformation).Any(x => x.actionGuid == cardAction.actionGuid))
                {
                    return false;
                }
                
                if (parentCardEntity.GetCardFormat(workingBoard) == CardFormat.Daldedor && parentCardEntity.IsOutOfPlay() && !cardAction.worksOutOfPlay)
                {
                    return false;
                }
            }

            return MatchUtils.CanUseAction(action, parentEntity, stateInformation);
        }

        internal void SetTriggeredActionMetaData(MatchAction selectedAction, MatchEntity triggerEntity, MatchEvent triggerEvent)
        {
            var stateInformation = new StateInformation(this, triggerEvent);
            // The action name is recorded against the trigger entity's side under
            // EntityTriggeredActionsThisTurn, lasting until before the end of that player's turn.
            triggerEntity.UpdateLatestMetaDataEntry(MetaDataKey.EntityTriggeredActionsThisTurn, selectedAction.actionName, triggerEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
        }
        /// <summary>
        /// Only the first active OverrideAction effect on fromEntity applies; later ones are
        /// ignored. On false, selectedAction is left untouched.
        /// </summary>
        internal bool CheckForActionReplacement(ref MatchAction selectedAction, MatchEntity fromEntity)
        {
            var stateInformation = new StateInformation(this);
            foreach (var matchActionEffect in workingBoard.GetActiveStatusEffectsByType(typeof(MatchActionEffects), fromEntity, stateInformation))
            {
                if (matchActionEffect.statusEffect is MatchActionEffects effect)
                {
                    if (effect.effectTag == MatchActionEffects.EffectTag.OverrideAction)
                    {
                        selectedAction = effect.overrideAction;
                        return true;
                    }
                }
            }

            return false;
        }
        
        #region External Checks
        
        /// <summary>
        /// Sets up the match operation for processing. If there are no errors, the operation is valid to be processed.
        /// </summary>
        /// <returns>If there are any errors during the operation setup</returns>
        public bool CanPerformOperation()
        {
            bool canPerformOperation = true;
            // UpdatePlayerOperationValues must run first, since it can already set Error and
            // QueuePlayerOperation reads the operation fields.
            UpdatePlayerOperationValues();
            if (status == OperationStatus.Error)
            {
                return false;
            }
            QueuePlayerOperation();
            if (status == OperationStatus.Error)
            {
                canPerformOperation = false;
            }
            // Clearing the queue makes this a check only: actions queued during validation are
            // discarded.
            operationActionQueue.Clear();

            return canPerformOperation;
        }
        
        /// <summary>
        /// Sets up the match operation for processing and automatically chooses the first valid selection for the operation.
        /// If there are no errors, the operation is valid to be processed.
        /// </summary>
        /// <returns>If there may be mutually exclusive choices for operations, the player may not perform to cause their own
        /// loss otherwise there was an error or loss during the operation processing setup</returns>
        public bool CanPerformOperationWithoutLosing(bool isPlayer1, bool failOnEndTurn)
        {
            UpdatePlayerOperationValues();
            if (status == OperationStatus.Error)
            {
                return false;
            }
            QueuePlayerOperation();
            if (status == OperationStatus.Error)
            {
                return false;
            }
            // Handle runs only if queuing left work to do, either queued actions or the end-turn
            // flag.
            if (operationActionQueue.Count > 0 || shouldQueueEndTurnEvents)
            {
                Handle();
                if (ErrorOrLoss(isPlayer1, failOnEndTurn))
                {
                    return false;
                }
            }

            // Each pending selection not already made is filled by AISelection and copied. It is
            // then validated, applied with UpdateSelection and processed by Handle, with an
            // error-or-loss check after each one. Null entries are skipped, and one invalid
            // selection fails the whole check.
            if (status == OperationStatus.WaitingForInput)
            {
                for (int index = 0; index < playerSelections.Count; ++index)
                {
                    var selection = playerSelections[index];
                    if (selection == null) continue;
                    if (SelectionIsAlreadyMade(selection.variableSelection.variableSelectionSettings.selectionID, selection.selectionID))
                    {
                        continue;
                    }

                    selection.variableSelection.AISelection(workingBoard);
                    // The copy is taken after AISelection so that it carries the automatic choice
                    // into validation and UpdateSelection.
                    selection = selection.CopySelection();
                    if (!selection.ValidateSelection())
                    {
                        return false;
                    }

                    UpdateSelection(selection);
                    Handle();
                    if (ErrorOrLoss(isPlayer1, failOnEndTurn))
                    {
                        return false;
                    }
                }
            }

            // A final check catches an error or a loss even when Handle never ran.
            return !ErrorOrLoss(isPlayer1, failOnEndTurn);
        }


        /// <returns>
        /// Returns true if there was an error or if the player has lost (not won) the game, otherwise false.
        /// </returns>
        private bool ErrorOrLoss(bool isPlayer1, bool failOnEndTurn)
        {
            // This is the opponent's player number: isPlayer1 true gives 2. When failOnEndTurn is
            // set, the turn having passed to the opponent counts as failure. The -1 default for
            // missing metadata never matches either number.
            var playerNumberToCheck = isPlayer1 ? 2 : 1;
            // The check looks at whether the opponent has won, not whether this player has lost.
            return status == OperationStatus.Error ||
                   workingBoard.IsPlayerWinner(!isPlayer1) ||
                   // Usually only interested in failing when we attempt an End Turn
                   (failOnEndTurn && workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true) == playerNumberToCheck);
        }

        private bool IsQuitOperation(OperationType operationType)
        {
            // Exactly three operation types count as quitting; they skip the turn check and take
            // the quit path above.
            return operationType is OperationType.Quit or OperationType.TimeoutForceQuit or OperationType.MatchTimeout;
        }

        #endregion
    }
}
