/*
 * Takes a text value that names one action, finds that action on the working board, and either
 * inserts it into the action now running or queues it as a separate action. A card action is first
 * recorded as an add-action modification. The usability check comes after that, so the
 * modification is logged even when the check fails. On failure a UI trigger modification is added
 * and the sub-action returns false. Card actions flagged as GX or VSTAR also set a flag on the
 * acting player and record the same change as a metadata modification.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class AddAction : SubAction
    {
        /// <summary>
        /// Resolved on each run to a string that must hold at most one entry, which may be wrapped
        /// in square brackets.
        /// </summary>
        [JsonProperty]
        public StringVariableTotal addedAction;
        [JsonProperty]
        public bool runIfAddedFromOpponent;
        /// <summary>
        /// When false, the found action is spliced into the current action; when true,
        /// newActionType decides how it is queued.
        /// </summary>
        [JsonProperty]
        public bool addAsNewAction;
        /// <summary>
        /// Read only when addAsNewAction is true: NONE queues nothing, Attack goes through the
        /// attack queuer, and every other value becomes a plain queued action.
        /// </summary>
        [JsonProperty]
        public ActionType newActionType;

        /// <summary>
        /// Returns false when the value is empty, names no known action, or the action can't be
        /// used. Otherwise it returns true, and that includes the NONE case, where nothing is
        /// queued.
        /// </summary>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // A null addedAction and a null resolved value both become the empty string, so both
            // count as nothing to add.
            string resolvedAction = addedAction?.GetValue(selfEntity, stateInformation) ?? "";
            if(string.IsNullOrEmpty(resolvedAction))
            {
                return false;
            }

            // Empty entries are dropped, so ";;" gives zero entries and "[abc];" gives the single
            // entry "[abc]".
            var resolvedActions = resolvedAction.Split(';',StringSplitOptions.RemoveEmptyEntries);
            if(resolvedActions.Length == 0)
            {
                return false;
            }

            if(resolvedActions.Length > 1)
            {
                // More than one entry is an error rather than a choice, so the caller can't add
                // several actions at once.
                throw new Exception("multiple actions to add");
            }

            // Strips every leading '[' and trailing ']', so "[abc]" becomes the lookup ID "abc".
            var parsedAction = resolvedActions[0].TrimStart('[').TrimEnd(']');

            MatchAction action = stateInformation.matchOperation.workingBoard.GetActionByGUID(parsedAction);

            if(action == null)
            {
                return false;
            }

            // Only card actions get the add-action modification and the GX/VSTAR flag handling;
            // other action kinds skip both.
            var addedCardAction = action as CardAction;
            if (addedCardAction != null)
            {
                string processId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
                string subProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
                var actionModification = new AddActionModification(parentAction, selfEntity, processId, subProcessId, addedCardAction);
                stateInformation.matchOperation.AddModification(actionModification);
            }

            // Usability is judged against the operation's selected action.
            if(!MatchUtils.CanUseAction(action, selfEntity, stateInformation, stateInformation.matchOperation.operationSelectedAction))
            {
                string actionProcessId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
                string currentSubActionProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
                var createUITrigger = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionProcessId, currentSubActionProcessId, true, true, ClientTrigger.ActionEffect, 2, selfEntity.entityID);
                stateInformation.matchOperation.AddModification(createUITrigger);
                return false;
            }


            if (addedCardAction != null)
            {
                if (addedCardAction.actionProperties.Contains(ActionProperties.GxAttack))
                {
                    // The flag goes on the player on the same side as selfEntity.
                    PlayerEntity player = selfEntity.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                    // The flag is set on the board entity now, and the modification below records
                    // the same value 1, lasting until canceled.
                    player.SetMetaData(MetaDataKey.PlayerUsedGx, 1, false, null, PlayerDuration.UntilCanceled);
                    string processId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
                    string subProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
                    var actionModification = new SetMetaDataModification(parentAction, selfEntity, processId, subProcessId);
                    actionModification.AddMetaDataDelta(player, MetaDataKey.PlayerUsedGx, 1, PlayerDuration.UntilCanceled, stateInformation);
                    stateInformation.matchOperation.AddModification(actionModification);
                }
                // Either VSTAR property sets the same player flag, and an action that carries both
                // GX and VSTAR properties sets both flags.
                if (addedCardAction.actionProperties.Contains(ActionProperties.VStarAttack) || addedCardAction.actionProperties.Contains(ActionProperties.VStarAbility))
                {
                    PlayerEntity player = selfEntity.isPlayer1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                    player.SetMetaData(MetaDataKey.PlayerUsedVStarPower, 1, false, null, PlayerDuration.UntilCanceled);
                    string processId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
                    string subProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
                    var actionModification = new SetMetaDataModification(parentAction, selfEntity, processId, subProcessId);
                    actionModification.AddMetaDataDelta(player, MetaDataKey.PlayerUsedVStarPower, 1, PlayerDuration.UntilCanceled, stateInformation);
                    stateInformation.matchOperation.AddModification(actionModification);
                }
            }

            if (!addAsNewAction)
            {
                // Extra action data is passed only when addedAction is a SingleStringTotal whose
                // variable is ActionDataStrings; in every other case null is passed.
                ActionDataStrings raidActionData = null;
                if(addedAction is SingleStringTotal singleStringTotal)
                {
                    if(singleStringTotal.stringVariable is ActionDataStrings actionDataStrings)
                    {
                        raidActionData = actionDataStrings;
                    }
                }
                stateInformation.matchOperation.GetCurrentAction().InsertAction(action, raidActionData);
            }
            else
            {
                switch(newActionType)
                {
                    case ActionType.NONE:
                        break;
                    case ActionType.Attack:
                        // The attack is queued with selfEntity in both entity slots, onto the
                        // operation's action queue.
                        stateInformation.matchOperation.ActionQueuer.QueueAttack(true, action, selfEntity, selfEntity, stateInformation.matchOperation.operationActionQueue);
                        break;
                    default:
                        // The queued action carries the current trigger event and the working
                        // board.
                        stateInformation.matchOperation.operationActionQueue.Add(new QueuedAction(selfEntity, action, stateInformation.triggerEvent, stateInformation.matchOperation.workingBoard));
                        break;

                }
            }
            return true;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.AddAction;
        }
    }
}
