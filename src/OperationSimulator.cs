/*
 * Runs match actions on copies of an operation or board to see their outcome without handling them
 * on the live one. Simulate and SimulateMatchActionToProducePotentialBoardStates both turn on
 * auto-select for both players before handling. The second also forks one copy per option when
 * handling stops on a pending text selection, and collects every resulting board. The remaining
 * members answer questions about those outcomes: whether a player lost on any board, whether
 * subactions touch hidden zones, and what a given selection would modify.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class OperationSimulator
    {
        public MatchOperation Simulate(MatchOperation sourceOperation, MatchEntity operationOriginEntity, MatchEntity operationTargetEntity, MatchEvent triggerEvent, MatchAction parentAction, List<SubAction> subActions)
        {
            // Work happens on a modifiable copy with refreshed player values and auto-select on
            // for both players.
            MatchOperation simluationOperation = sourceOperation.CopyOperation();
            simluationOperation.SetModifiable(true);
            simluationOperation.UpdatePlayerOperationValues();
            simluationOperation.TogglePlayerAutoSelect(PlayerNumber.Player1, true);
            simluationOperation.TogglePlayerAutoSelect(PlayerNumber.Player2, true);

            // Origin and target are looked up by entity ID on the copy's board, so the simulation
            // acts on the copy's entities. An explicit argument overrides the source operation's
            // value, and if neither is set the result is null.
            MatchEntity originEntity = sourceOperation.operationOrigin == null ? null : simluationOperation.workingBoard.GetEntityByID(sourceOperation.operationOrigin.entityID);
            if (operationOriginEntity != null)
            {
                originEntity = simluationOperation.workingBoard.GetEntityByID(operationOriginEntity.entityID);
            }
            simluationOperation.operationOrigin = originEntity;

            MatchEntity targetEntity = sourceOperation.operationTarget == null ? null : simluationOperation.workingBoard.GetEntityByID(sourceOperation.operationTarget.entityID);
            if (operationTargetEntity != null)
            {
                targetEntity = simluationOperation.workingBoard.GetEntityByID(operationTargetEntity.entityID);
            }
            simluationOperation.operationTarget = targetEntity;

            // The subactions are wrapped in a fresh GameAction, queued from the origin with the
            // given trigger event and parent action.
            MatchAction matchAction = new GameAction();
            matchAction.subActions.AddRange(subActions);

            QueuedAction queuedAction = new QueuedAction(originEntity, matchAction, triggerEvent, simluationOperation.workingBoard);
            queuedAction.parentAction = parentAction;

            // Clearing the queue means only this action is handled, and the copy's state after
            // Handle is the result.
            simluationOperation.operationActionQueue.Clear();
            simluationOperation.operationActionQueue.Add(queuedAction);
            simluationOperation.Handle();

            return simluationOperation;
        }

        public List<MatchBoard> SimulateMatchActionToProducePotentialBoardStates(MatchBoard initialBoard, CardEntity ownerEntity, MatchAction matchAction, int coinState)
        {
            // Every early exit returns an empty list, so callers cannot tell a bad input from an
            // action that produced no board.
            if (initialBoard == null || ownerEntity == null || matchAction == null)
            {
                PelnetorServiceLogger.Log("Null parameters detected for simulating match actions", PelnetorServiceLogger.LogLevel.LOG);
                return new List<MatchBoard>();
            }

            // Only coin states 0 and 1 are accepted; for example, 2 or -1 is logged and returns an
            // empty list.
            if (coinState < 0 || coinState > 1)
            {
                PelnetorServiceLogger.Log($"Coin state {coinState} does not exist and cannot be used for the simulation.", PelnetorServiceLogger.LogLevel.LOG);
                return new List<MatchBoard>();
            }

            MatchOperation simulationOperation = new MatchOperation(initialBoard.CopyMatchBoard(), true);

            // An operation that is already waiting for input right after construction cannot run
            // the action, so the simulation is abandoned.
            if (simulationOperation.status == OperationStatus.WaitingForInput)
            {
                PelnetorServiceLogger.Log($"Match action {matchAction.actionName} could not be simulated due to {simulationOperation.status}.", PelnetorServiceLogger.LogLevel.LOG);
                return new List<MatchBoard>();
            }

            simulationOperation.workingBoard.SetCoinState(coinState);

            List<MatchBoard> potentialBoardStates = new List<MatchBoard>();
            simulationOperation.TogglePlayerAutoSelect(PlayerNumber.Player1, true);
            simulationOperation.TogglePlayerAutoSelect(PlayerNumber.Player2, true);

            simulationOperation.operationSelectedAction = matchAction;

            // The player ID comes from the owner's side of the board. For an attack, the target is
            // the opposing active entity's ID, or null if there is none. Other action types pass
            // an empty string.
            string playerId = ownerEntity.isPlayer1 ? simulationOperation.workingBoard.player1.ownerPlayerId : simulationOperation.workingBoard.player2.ownerPlayerId;
            string targetEntityID = "";
            if (matchAction.actionType == ActionType.Attack)
            {
                targetEntityID = ownerEntity.isPlayer1 ? simulationOperation.workingBoard?.p2Active?.entityID : simulationOperation.workingBoard?.p1Active?.entityID;
            }

            // Generate an operation with the player making the specified move
            simulationOperation = new MatchOperation(new PlayerOperation(OperationType.Use, simulationOperation.matchID, ownerEntity.entityID, matchAction.actionGuid, targetEntityID, BoardPos.Board, playerId),
                                                     simulationOperation, true);
            // The Use player operation replaces the setup operation. It is handled only if
            // queueing did not set Error, and an Error after handling also yields an empty list.
            simulationOperation.QueuePlayerOperation();
            if (simulationOperation.status != OperationStatus.Error)
            {
                simulationOperation.Handle();
            }

            if (simulationOperation.status == OperationStatus.Error)
            {
                PelnetorServiceLogger.Log($"Match action {matchAction} could not be simulated due to {simulationOperation.status}.", PelnetorServiceLogger.LogLevel.LOG);
                return new List<MatchBoard>();
            }

            // If handling stopped for a player's choice, only a text selection is expanded, giving
            // one board per valid option; any other pending selection gives an empty list.
            // Otherwise the single finished board is returned.
            if (simulationOperation.HasPlayerSelections() && simulationOperation.status == OperationStatus.WaitingForInput)
            {
                var selection = simulationOperation.GetPreviousSelection().CopySelection();
                if (selection.variableSelection is TextSelection)
                {
                    potentialBoardStates.AddRange(GetPotentialBoardsAfterTextSelection(selection, simulationOperation));
                }
                else
                {
                    return new List<MatchBoard>();
                }
            }
            else
            {
                potentialBoardStates.Add(simulationOperation.workingBoard);
            }

            return potentialBoardStates;
        }

        internal bool DidThePlayerLoseInAnyOfTheseBoardStates(List<MatchBoard> boardStates, bool isPlayer1)
        {
            // True when any board shows the opponent as winner; a null or empty list counts as no
            // loss.
            if (boardStates == null || boardStates.Count == 0)
            {
                return false;
            }

            return boardStates.Any(board => board.IsPlayerWinner(!isPlayer1));
        }

        private List<MatchBoard> GetPotentialBoardsAfterTextSelection(PlayerSelection selection, MatchOperation currentOperation)
        {
            List<MatchBoard> potentialBoardStates = new List<MatchBoard>();

            // Iterate through each possible text option for this selection
            // to generate every possible path
            TextSelection textSelect = (TextSelection)selection.variableSelection;
            // Each option runs on its own copy of the paused operation, so options do not see each
            // other's results. Options that fail validation are skipped: with three options where
            // the second is invalid, two boards come back.
            for (int curSelectionIndex = 0; curSelectionIndex < textSelect.options.Count; curSelectionIndex++)
            {
                MatchOperation optionOperation = currentOperation.CopyOperation();
                optionOperation.SetModifiable(true);

                // The index is written on the passed selection before validating, so after the
                // loop it is left at the last option.
                textSelect.selectedIndex = curSelectionIndex;
                if (selection.ValidateSelection())
                {
                    optionOperation.UpdateSelectionAndMarkComplete(selection);
                    optionOperation.Handle();
                    potentialBoardStates.Add(optionOperation.workingBoard);
                }
            }

            return potentialBoardStates;
        }

        public bool HasSubActionThatInvolvesAPrivateZone(List<SubAction> subActionList)
        {
            // The first match ends the search, and an empty list returns false. Each subaction is
            // tested against all four types independently: MoveCards and AttachCards sources, both
            // sides of SwapCards, and both RevealCards targets.
            foreach (var subAction in subActionList)
            {
                var moveCards = subAction as MoveCards;
                if (moveCards != null && moveCards.from.entityLocations.Any(DoesEntityLocationReferenceAPrivateZone))
                {
                    return true;
                }

                var swapCards = subAction as SwapCards;
                if (swapCards != null)
                {
                    if (swapCards.from.entityLocations.Any(DoesEntityLocationReferenceAPrivateZone))
                    {
                        return true;
                    }
                    if (swapCards.to.entityLocations.Any(DoesEntityLocationReferenceAPrivateZone))
                    {
                        return true;
                    }
                }

                var revealCards = subAction as RevealCards;
                if (revealCards != null)
                {
                    if (revealCards.target.entityLocations.Any(DoesEntityLocationReferenceAPrivateZone))
                    {
                        return true;
                    }
                    if (revealCards.matchTarget.entityLocations.Any(DoesEntityLocationReferenceAPrivateZone))
                    {
                        return true;
                    }
                }

                var attachCards = subAction as AttachCards;
                if (attachCards != null &&
                    attachCards.from.entityLocations.Any(DoesEntityLocationReferenceAPrivateZone))
                {
                    return true;
                }
            }

            return false;
        }

        private bool DoesEntityLocationReferenceAPrivateZone(EntityLocation location)
        {
            // Deck, prize, hidden-pending and hand positions count as private, and a location
            // listing any one of them matches.
            return location.entityPositions.Contains(EntityPosition.Deck) ||
                   location.entityPositions.Contains(EntityPosition.Prize) ||
                   location.entityPositions.Contains(EntityPosition.HiddenPending) ||
                   location.entityPositions.Contains(EntityPosition.Hand);
        }

        public static MatchOperation ConductSimulationWithInput(MatchOperation matchOperation, PlayerSelection playerSelection, out StateInformation stateInformation, out List<ActionModification> actionModifications)
        {
            // The selection is applied to a copy first. State information is then built from the
            // copy's current action and its trigger event, and that action's state is set up on
            // the copy's board. Only after that does the selection add its modifications into the
            // new list, which is returned through the out parameter.
            MatchOperation simulationOperation = matchOperation.CopyOperation();

            simulationOperation.UpdateSelection(playerSelection);
            stateInformation = new StateInformation(simulationOperation, simulationOperation.GetCurrentAction().triggerEvent, simulationOperation.GetCurrentAction());

            simulationOperation.GetCurrentAction().SetupState(simulationOperation.workingBoard);
            actionModifications = new List<ActionModification>();
            playerSelection.MatchInputUpdateSimulation(simulationOperation, stateInformation, ref actionModifications);

            return simulationOperation;
        }
    }
}
