/*
 * Runs a queued match action one sub-action at a time against the operation's working board,
 * pausing for player selection and resuming afterwards. QueuedAction copies the action's
 * sub-actions into a list of QueuedSubAction entries. ProcessAction walks that list by
 * subActionProcessIndex and calls TryRunSubAction on each entry. Sub-actions can move that index
 * or insert more entries through the internal setters. After every sub-action, the modifications
 * it produced become triggered actions, which are split between immediate interruption and the
 * operation's pending queue, while inserted (copied) actions are tracked as index ranges so the
 * trigger event can report which copied action is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// One entry in a QueuedAction's sub-action queue: the sub-action, the result of its last run
    /// and its position offset. After a run, TryRunSubAction refreshes board caches, status effects
    /// and block lists, unless the operation paused for input.
    /// </summary>
    [Serializable]
    public class QueuedSubAction
    {
        [JsonProperty] public readonly SubAction subAction;
        /// <summary>
        /// The two-argument constructor gives this a fresh GUID, while the JSON constructor leaves
        /// it empty unless serialized data supplies one. GetCurrentSubActionProcessID returns this
        /// value for the current entry.
        /// </summary>
        [JsonProperty] public readonly string subActionProcessID = "";
        [JsonProperty] public bool successful;
        /// <summary>
        /// AddSubAction sets this to the insertion index of the latest insertion made at or before
        /// this entry's position. GetSubActionSuccess, GetSubActionType and SetCurrentProcessIndex
        /// add the current entry's value to relative indexes, so with offset 3, relative index 1
        /// means queue position 4.
        /// </summary>
        [JsonProperty] public int actionOffset;

        /// <summary>
        /// The entity this sub-action targets. It is empty for entries built from an action's own
        /// list and is set to the given target ID by InsertSubActionsByIndex.
        /// </summary>
        [JsonProperty] public string subActionTargetEntityID = "";

        [JsonConstructor]
        public QueuedSubAction()
        {
        }

        public QueuedSubAction(SubAction subAction, string subActionTargetEntityID = "")
        {
            subActionProcessID = Guid.NewGuid().ToString();
            this.subAction = subAction;
            this.subActionTargetEntityID = subActionTargetEntityID;
        }

        /// <summary>
        /// Runs the sub-action against its target, stores the result in successful and returns it.
        /// When validateConditions is false the conditions are skipped. When they are checked and
        /// fail, RunSubAction is not called and the result is false.
        /// </summary>
        public bool TryRunSubAction(MatchAction parentAction, MatchEntity parentEntity,
            StateInformation stateInformation, bool validateConditions)
        {
            var matchOperation = stateInformation.matchOperation;
            var targetEntity = matchOperation.workingBoard.GetEntityByID(subActionTargetEntityID);
            // The TargetedEntity category is reset and then rebuilt from this entry's target, so a
            // previous sub-action's target does not carry over. When the lookup yields null, the
            // update gets isBoard false, isPlayer false and a null ID.
            stateInformation.ResetParentEntityCategory(EntityCategory.TargetedEntity);
            var isBoard = targetEntity is BoardEntity;
            var isPlayer = targetEntity?.isPlayer1 ?? false;
            stateInformation.UpdateParentEntityCategory(EntityCategory.TargetedEntity, isBoard, isPlayer, targetEntity?.entityID);

            // Zeroed before every sub-action, so a count left by an earlier sub-action on this
            // shared state object does not reach this one.
            stateInformation.statusEffectPasses = 0;
            var proceedsToProcessing = !validateConditions || subAction.ValidateConditions(parentEntity, stateInformation);

            // update the state of the subAction now that it has been processed
            successful = false;
            if (proceedsToProcessing)
                successful = subAction.RunSubAction(parentAction, parentEntity, stateInformation);

            // The operation takes this flag from the sub-action that ran last, whether or not it
            // succeeded.
            matchOperation.doesNotInterruptSelection = subAction.doesNotInterruptSelection;
            matchOperation.workingBoard.ClearCachedEffects();

            // When the sub-action asked for player input, the status effect update and block list
            // regeneration below are skipped. The caller then sees the same status and pauses the
            // whole action.
            if (matchOperation.status == OperationStatus.WaitingForInput)
            {
                PelnetorServiceLogger.Log("sub action WaitingForInput", PelnetorServiceLogger.LogLevel.LOG);
                return successful;
            }

            // These run only after a sub-action finished without pausing: status effects first,
            // then the ability and effect block lists.
            UpdateStatusEffectState(stateInformation);
            matchOperation.workingBoard.GenerateBlockAbilityList(stateInformation);
            matchOperation.workingBoard.GenerateEffectBlockerList(stateInformation);
            PelnetorServiceLogger.Log("sub action " + (successful ? "successful" : "failed"),
                PelnetorServiceLogger.LogLevel.LOG);
            return successful;
        }

        /// <summary>
        /// Collects the events triggered by every modification currently recorded on the operation,
        /// not only those from this sub-action. It then runs a new StatusEffectUpdater over all
        /// entities once per event, using a StateInformation built for that event with no queued
        /// action.
        /// </summary>
        private void UpdateStatusEffectState(StateInformation currentState)
        {
            var events = new List<MatchEvent>();

            foreach (var mod in currentState.matchOperation.actionModifications)
                events.AddRange(mod.GetEventsTriggeredByModification(currentState.matchOperation.workingBoard));

            foreach (var modificationTriggeredEvent in events)
            {
                var triggeredEventState =
                    new StateInformation(currentState.matchOperation, modificationTriggeredEvent, null);
                var updater = new StatusEffectUpdater();
                updater.UpdateStatusEffectsEnabledStateForAllEntities(triggeredEventState);
            }
        }
    }

    /// <summary>
    /// Holds one action's progress: the sub-action queue, the position in it, added-action ranges
    /// and any selection it is paused on. This lets processing stop at a selection and continue in
    /// a later ProcessAction call.
    /// </summary>
    public class QueuedAction
    {
        #region Data
        [JsonProperty] public readonly string actionProcessID;
        /// <summary>
        /// Null when matchAction is null; ActionAbleToBeProcessed uses it in its error messages.
        /// </summary>
        [JsonIgnore] public string actionReferenceId => matchAction?.actionGuid;

        /// <summary>
        /// Taken from the parent entity, but SetParentEntityData replaces it with the side of a
        /// card's temporary action owner when one exists.
        /// </summary>
        [JsonProperty] public bool isFromPlayer1 { get; private set; }

        [JsonProperty] public MatchAction matchAction { get; private set; }
        
        [JsonProperty] public MatchEvent triggerEvent { get; internal set; }
        
        /// <summary>
        /// Resolved from actionOriginParentEntityID by SetupState.
        /// </summary>
        [NonSerialized] public MatchEntity actionOriginParentEntity;


        [JsonProperty] public string parentEntityID { get; private set; } = "";
        [JsonProperty] public string actionOriginParentEntityID { get; private set; } = "";

        /// <summary>
        /// parentEntity and parentAction are the live references used during processing. SetupState
        /// sets them from parentEntityID and matchAction at the start of every ProcessAction call.
        /// </summary>
        [NonSerialized] public MatchEntity parentEntity;
        [NonSerialized] public MatchAction parentAction;

        /// <summary>
        /// The queue of sub-actions. Entries can be inserted before the end during processing,
        /// which shifts later positions along with any AddedActions ranges that are updated for it.
        /// </summary>
        [JsonProperty] private List<QueuedSubAction> subActionQueue = new List<QueuedSubAction>();
        
        /// <summary>
        /// Index of the sub-action to run next. ProcessAction loops only while this lies between 0
        /// and Count - 1, so a sub-action that sets it negative or past the end stops the action.
        /// </summary>
        [JsonProperty] public int subActionProcessIndex { get; private set; }

        [JsonIgnore] public IReadOnlyCollection<QueuedSubAction> SubActionQueue => subActionQueue.AsReadOnly();

        /// <summary>
        /// Sub-actions from the current index to the end: with five entries and index 2 it returns
        /// entries 2, 3 and 4. GetRange throws if the index is negative or greater than Count.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyCollection<QueuedSubAction> RemainingSubActions =>
            subActionQueue.GetRange(subActionProcessIndex, subActionQueue.Count - subActionProcessIndex).AsReadOnly();

        /// <summary>
        /// The selection ID recorded when processing paused for input. ProcessAction resumes
        /// instead of restarting only when the operation's previous selection is complete and
        /// carries this same non-empty ID.
        /// </summary>
        [JsonProperty] public string WaitingOnSelectionWithId { get; private set; }
        /// <summary>
        /// Counts sub-actions that finished without pausing. It is serialized and never reset in
        /// this class, so the 1000 limit in ProcessAction applies across pauses and resumes of this
        /// action.
        /// </summary>
        [JsonProperty] private int ranSubActions = 0;

        /// <summary>
        /// Maps an inserted action's GUID to the inclusive queue range its sub-actions occupy
        /// (first index, last index) and to its ActionDataStrings. An action with three sub-actions
        /// inserted at 4 is stored as (4, 6).
        /// </summary>
        [JsonProperty] private Dictionary<string, (int, int, ActionDataStrings)> AddedActions =
            new Dictionary<string, (int, int, ActionDataStrings)>();
        /// <summary>
        /// The constructors supply default interrupter and decider instances, which non-null
        /// constructor arguments replace.
        /// </summary>
        [JsonProperty] private IActionInterrupter _actionInterrupter;
        [JsonProperty] private ISimultaneousActionInterruptionDecider _interruptionDecider;
        #endregion

        #region Initialization
        
        // For use with deserialization
        [JsonConstructor]
        public QueuedAction()
        {
            // Every construction path, including the JSON one, starts with the factory's decider,
            // a new ActionInterrupter and a new GUID.
            _interruptionDecider = new SimultaneousActionInterruptionDeciderFactory().GetSimultaneousActionInterruptionDecider();
            _actionInterrupter = new ActionInterrupter();
            actionProcessID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// parentEntity must not be null, because SetParentEntityData reads it straight away. A
        /// null action leaves the queue empty.
        /// </summary>
        public QueuedAction(MatchEntity parentEntity, MatchAction action, MatchEvent triggerEvent,
            MatchBoard workingBoard,
            IActionInterrupter actionInterrupter = null, ISimultaneousActionInterruptionDecider interruptionDecider = null) : this()
        {
            matchAction = action;
            this.triggerEvent = triggerEvent;
            // Null arguments keep the defaults set by the chained parameterless constructor.
            _interruptionDecider = interruptionDecider ?? _interruptionDecider;
            _actionInterrupter = actionInterrupter ?? _actionInterrupter;

            SetParentEntityData(parentEntity, action, workingBoard);


            // Each sub-action gets its own QueuedSubAction, with a new process ID and no target.
            if (action != null)
            {
                foreach (var subAction in action.subActions)
                {
                    subActionQueue.Add(new QueuedSubAction(subAction));
                }
            }
        }
        #endregion

        #region Setters

        /// <summary>
        /// Returns the current entry's process ID, clamped to the last entry once the index has run
        /// past the end. With three entries and index 5 it returns entry 2's ID. With an empty
        /// queue the clamp gives -1 and the result is an empty string.
        /// </summary>
        internal string GetCurrentSubActionProcessID()
        {
            var subIndex = subActionProcessIndex < subActionQueue.Count ? subActionProcessIndex : subActionQueue.Count - 1;
            if (subIndex < 0)
                return "";
            return subActionQueue[subIndex].subActionProcessID;
        }

        /// <summary>
        /// No clamping here: the index must lie inside the queue.
        /// </summary>
        internal QueuedSubAction GetCurrentSubAction()
        {
            return subActionQueue[subActionProcessIndex];
        }

        public int GetCurrentProcessIndex()
        {
            return subActionProcessIndex;
        }

        public int GetRanSubActions()
        {
            return ranSubActions;
        }

        public int GetSubActionCount()
        {
            return subActionQueue.Count;
        }

        /// <summary>
        /// Returns 0 for a negative index; otherwise returns the current entry's offset, which
        /// requires the index to be below Count.
        /// </summary>
        public int GetQueuedActionOffset()
        {
            if (subActionProcessIndex < 0)
                return 0;
            return subActionQueue[subActionProcessIndex].actionOffset;
        }

        /// <summary>
        /// Treats index as relative to the current entry's actionOffset, so with offset 3, index 1
        /// reads queue position 4. When the current index or the argument is negative, the index is
        /// used as given.
        /// </summary>
        public bool GetSubActionSuccess(int index)
        {
            if (subActionProcessIndex >= 0 && index >= 0)
                index += subActionQueue[subActionProcessIndex].actionOffset;
            return subActionQueue[index].successful;
        }

        /// <summary>
        /// The default of -1 means the current sub-action. Any other index is shifted by the
        /// current entry's offset, as in GetSubActionSuccess.
        /// </summary>
        public SubAction.SubActionType GetSubActionType(int index = -1)
        {
            if (index == -1)
                return subActionQueue[subActionProcessIndex].subAction.GetSubActionType();
            if (subActionProcessIndex >= 0 && index >= 0)
                index += subActionQueue[subActionProcessIndex].actionOffset;
            return subActionQueue[index].subAction.GetSubActionType();
        }

        public SubAction GetActiveSubAction()
        {
            return subActionQueue[subActionProcessIndex].subAction;
        }

        /// <summary>
        /// True once InsertAction or AppendAction has added an action with this GUID.
        /// </summary>
        public bool IsActionAdded(MatchAction action)
        {
            return AddedActions.ContainsKey(action.actionGuid);
        }

        #endregion

        #region Processing the action

        /// <summary>
        /// Runs or resumes the action until its queue is exhausted, a sub-action pauses for input,
        /// or the action is blocked. ActionBoundaryModification entries are recorded at start,
        /// pause and end. effectIdMappings reaches every sub-action through the shared state.
        /// </summary>
        internal void ProcessAction(MatchOperation matchOperation, Dictionary<string, string> effectIdMappings = null)
        {
            // References are resolved from their IDs first, because ActionAbleToBeProcessed and
            // everything below read them.
            SetupState(matchOperation.workingBoard);
            if (!ActionAbleToBeProcessed())
                return;

            var stateInformation = new StateInformation(matchOperation, triggerEvent, this);
            var prevSelection = matchOperation.GetPreviousSelection();
            // True only when this action paused earlier on the selection that has just been
            // completed.
            var resumeFromSelection = ActionCanBeResumedFollowingSelection(prevSelection);

            // Check if the triggered action should run its conditions again - Needs to be done before blocking is evaluated
            if (subActionProcessIndex == 0 && !resumeFromSelection && parentAction is TriggeredAction triggeredAction)
            {
                // Conditions are rechecked, and the triggered-actions metadata updated, only on a
                // fresh start at the first sub-action. A resumed action, or one entered past index
                // 0, skips both.
                if (triggeredAction.rerunConditionsOnActionStart &&
                    !triggeredAction.AreValidConditions(parentEntity, stateInformation))
                    return;

                // can be triggered now- update list of triggered actions this turn for this entity
                parentEntity.UpdateLatestMetaDataEntry(MetaDataKey.EntityTriggeredActionsProcessedThisTurn,
                    parentAction.actionName, parentEntity.isPlayer1, stateInformation);
            }
            
            // Blocking is evaluated on every call, including a resume. A blocked action still gets
            // its start boundary, hidden from the UI, followed by the block modifications and an
            // end boundary.
            var blockEvaluationResult = ActionIsBlocked(matchOperation, stateInformation);
            var actionIsBlocked = blockEvaluationResult.ActionIsBlocked;
            var showActionStart = !actionIsBlocked && !parentAction.suppressUITriggerWhenActionStarts;
            var actionBoundaryDisplaySettings = new ActionBoundaryModification.ActionBoundaryDisplaySettings(showActionStart, showActionStart);

            // A resumed action records a PausedWaitingForInput boundary instead of a second Start.
            var actionBoundary = resumeFromSelection ? ActionBoundaryModification.ActionBoundaryType.PausedWaitingForInput : ActionBoundaryModification.ActionBoundaryType.Start;
            matchOperation.AddModification(new ActionBoundaryModification(this, actionBoundary,
                actionBoundaryDisplaySettings));

            if (actionIsBlocked)
            {
                // if we have reached this point, then only add the protect action effect to the operation
                matchOperation.AddModification(blockEvaluationResult.ActionBlockModifications);
                matchOperation.AddModification(new ActionBoundaryModification(this, ActionBoundaryModification.ActionBoundaryType.End));
                return;
            }
            
            // preventChecking is passed as validateConditions. It is false only for the first
            // sub-action run after a resume, and it is set to true after the first run, so every
            // later sub-action has its conditions checked.
            var preventChecking = !resumeFromSelection;
            
            PelnetorServiceLogger.Log("Processing Action: " + parentAction.actionName + "\n",
                PelnetorServiceLogger.LogLevel.LOG);
            while (subActionQueue.Count > subActionProcessIndex && subActionProcessIndex >= 0)
            {
                // Refreshes the trigger event's copied-action fields before each sub-action,
                // because the current index, or inserted ranges, may have changed since the last
                // one.
                CheckIfUsingAddedAction(stateInformation);

                var indexBeforeSubAction = subActionProcessIndex;
                PelnetorServiceLogger.Log($"Run sub action #{subActionProcessIndex} \n",
                    PelnetorServiceLogger.LogLevel.LOG);

                var currentSubAction = subActionQueue[subActionProcessIndex];

                // A missing entry or sub-action is logged and skipped; the action does not end.
                if (currentSubAction?.subAction == null)
                {
                    CriticalErrorLogger.LogCriticalError(
                        $"Current Sub Action for {parentAction.actionName} is null, skipping.");
                    subActionProcessIndex++;
                    continue;
                }

                // Snapshot of the modification list, compared after the run to find what this
                // sub-action and its follow-ups added.
                var actionModificationsBeforeSubAction = new List<ActionModification>(matchOperation.actionModifications);
                stateInformation.modcRestoreEffectIDMappings = effectIdMappings;
                currentSubAction.TryRunSubAction(parentAction, parentEntity, stateInformation,
                    preventChecking);
                preventChecking = true;

                // We only want to process until we hit a player selection
                if (matchOperation.status == OperationStatus.WaitingForInput)
                {
                    // The index was not advanced, so a later ProcessAction call that recognises
                    // this selection ID continues with the same sub-action.
                    WaitingOnSelectionWithId = matchOperation.GetPreviousSelection()?.selectionID;
                    
                    // Add ActionModification so we can detect later that event was updated
                    matchOperation.AddModification(new ActionBoundaryModification(this, ActionBoundaryModification.ActionBoundaryType.PausedWaitingForInput));
                    return;
                }
                
                ranSubActions++;
                
                // Stops sub-actions that keep moving the index backwards: the exception ends
                // processing after more than 1000 completed sub-actions.
                if (ranSubActions > 1000)
                {
                    throw new Exception("Infinite loop may exist");
                }

                // if SubAction has moved the process index, we don't want to override that with our increment
                if (indexBeforeSubAction == subActionProcessIndex)
                    subActionProcessIndex++;

                // Except yields the modifications that are not in the snapshot. It is deferred, so
                // the comparison happens when the queuer enumerates it.
                var newActionModifications = matchOperation.actionModifications.Except(actionModificationsBeforeSubAction);
                var actionsTriggeredByModifications = new List<QueuedAction>();
                matchOperation.ActionQueuer.QueueActionsTriggeredByModifications(newActionModifications, actionsTriggeredByModifications);

                // The decider picks the triggered actions that interrupt now. All the others go to
                // the operation's pending queue, and the interrupting ones are processed before
                // the next sub-action.
                var interruptingActions =
                    new List<QueuedAction>(_interruptionDecider.GetInterruptingActions(this, actionsTriggeredByModifications));

                matchOperation.pendingActionQueue.AddRange(actionsTriggeredByModifications.Except(interruptingActions));

                // A BetweenSubActionImmediate event is raised after every completed sub-action,
                // and the actions it triggers are processed together with the interrupting ones.
                var queuedEvent = new MatchEvent(MatchEventType.BetweenSubActionImmediate, parentEntity,
                    matchOperation.operationPlayer,
                    null, BoardPos.NONE, "");

                interruptingActions.AddRange(_actionInterrupter.GetTriggeredActionsTriggeredByEvent(matchOperation, queuedEvent));
                _actionInterrupter.ProcessInterruptingActions(interruptingActions, matchOperation);
                
                // We only want to process until we hit a player selection
                if (matchOperation.status == OperationStatus.WaitingForInput)
                {
                    // An interrupting action can itself pause for input. The pause is then
                    // recorded against this action, whose index already points at the next
                    // sub-action.
                    WaitingOnSelectionWithId = matchOperation.GetPreviousSelection()?.selectionID;
                    
                    // Add ActionModification so we can detect later that event was updated
                    matchOperation.AddModification(new ActionBoundaryModification(this, ActionBoundaryModification.ActionBoundaryType.PausedWaitingForInput));
                    return;
                }
            }

            // If the action fizzled we need to send these events before ending
            if (DidActionFizzle(parentAction.actionGuid, matchOperation.actionModifications))
            {
                // When the action fizzles, immediate fizzle reactions run at once as
                // interruptions, while AfterActionFizzled reactions are only added to the pending
                // queue.
                var afterActionFizzledImmediateEvents = new List<QueuedAction>();
                matchOperation.ActionQueuer.QueueActions(new MatchEvent(MatchEventType.AfterActionFizzledImmediate, parentEntity, parentEntity, triggerEvent?.targetEntity, BoardPos.NONE, parentAction.actionGuid),
                    afterActionFizzledImmediateEvents);
                _actionInterrupter.ProcessInterruptingActions(afterActionFizzledImmediateEvents, matchOperation);

                matchOperation.ActionQueuer.QueueActions(new MatchEvent(MatchEventType.AfterActionFizzled, parentEntity, parentEntity, triggerEvent?.targetEntity, BoardPos.NONE, parentAction.actionGuid), matchOperation.pendingActionQueue);
            }

            // The end boundary is added after the fizzle check, which needs the start boundary to
            // still be the last modification.
            matchOperation.AddModification(new ActionBoundaryModification(this, ActionBoundaryModification.ActionBoundaryType.End));

            // Battle counters and block lists are updated only when the action runs to the end,
            // not when it is blocked or paused.
            UpdateMatchBattleFlags(parentAction, parentEntity, stateInformation);
            FinishAction(matchOperation, stateInformation);
        }

        /// <summary>
        /// The action counts as fizzled when its Start boundary is the last recorded modification,
        /// so nothing was added after it. With modifications [X, Start], index 1 plus 1 equals the
        /// count 2, so the result is true. If no matching Start exists, FindIndex gives -1, which
        /// gives true only for an empty list.
        /// </summary>
        private bool DidActionFizzle(string actionGuid, List<ActionModification> actionModifications)
        {
            var startActionBoundaryIndex = actionModifications.FindIndex(mod =>
            {
                var boundaryMod = mod as ActionBoundaryModification;
                return boundaryMod is {ActionBoundary: ActionBoundaryModification.ActionBoundaryType.Start} &&
                       boundaryMod.actionGUID == actionGuid;
            });
            
            return (startActionBoundaryIndex + 1) == actionModifications.Count;
        }

        /// <summary>
        /// Requires a completed previous selection whose non-empty ID equals the non-empty ID
        /// stored when this action paused.
        /// </summary>
        private bool ActionCanBeResumedFollowingSelection(PlayerSelection prevSelection)
        {
            return prevSelection is {isComplete: true} && !string.IsNullOrEmpty(WaitingOnSelectionWithId) &&
                   !string.IsNullOrEmpty(prevSelection.selectionID) &&
                   WaitingOnSelectionWithId == prevSelection.selectionID;
        }

        /// <summary>
        /// Returns the first blocking result found. Entities owning the action's source are checked
        /// in order, then the parent entity. The ability exemption and the source lookup use the
        /// operation's current action, which can differ from this one, while the checker is given
        /// this action's parentAction.
        /// </summary>
        private ActionBlockEvaluationResult ActionIsBlocked(MatchOperation matchOperation, StateInformation stateInformation)
        {
            var action = matchOperation.GetCurrentAction()?.parentAction;

            // Abilities can't be blocked while processing interruptions, but other actions can
            var isAbility = action is {actionType: ActionType.Ability} &&
                            matchOperation.HasPlayerSelections();
            // An ability is never blocked while the operation has player selections.
            if (isAbility)
            {
                return new ActionBlockEvaluationResult(false);
            }

            var actionEntities = parentEntity.GetEntitiesThatOwnAction(action?.actionSourceID);

            var actionBlockChecker = new ActionBlockChecker(matchOperation, stateInformation, parentEntity, parentAction,
                actionProcessID, parentEntityID, GetCurrentSubActionProcessID());
            foreach (var entity in actionEntities)
            {
                var entityIsBlocked = actionBlockChecker.IsActionBlocked(entity);
                if (entityIsBlocked.ActionIsBlocked)
                {
                    return entityIsBlocked;
                }
            }

            var parentIsBlocked = actionBlockChecker.IsParentBlockedFromUsingAction();
            if (parentIsBlocked.ActionIsBlocked)
            {
                return parentIsBlocked;
            }

            return new ActionBlockEvaluationResult(false);
        }

        /// <summary>
        /// Regenerates the board's effect blocker and ability block lists after the action, then
        /// clears the coin flip results recorded for blocked actions.
        /// </summary>
        private void FinishAction(MatchOperation matchOperation, StateInformation stateInformation)
        {
            matchOperation.workingBoard.GenerateEffectBlockerList(stateInformation);
            matchOperation.workingBoard.GenerateBlockAbilityList(stateInformation);

            matchOperation.ClearRecordedBlockedActionCoinFlipResults();
        }

        #endregion

        #region Setup
        /// <summary>
        /// Records the parent entity and sets the origin entity and player side. For a card, the
        /// origin is its temporary action owner if it has one, otherwise the card itself. For any
        /// other parent, the origin ID is set only when allowPlayerActionOrigin is true and the
        /// parent is a PlayerEntity; otherwise it keeps its previous value.
        /// </summary>
        internal void SetParentEntityData(MatchEntity newParentEntity, MatchAction action,
            MatchBoard workingBoard, bool allowPlayerActionOrigin = false)
        {
            isFromPlayer1 = newParentEntity.isPlayer1;
            parentEntityID = newParentEntity.entityID;
            parentEntity = newParentEntity;
            
            // Ensure temporary actionOriginParentEntity is set based on the same card as intially called the action
            if (newParentEntity is CardEntity card)
            {
                actionOriginParentEntityID = card.GetTemporaryActionOwner(action);
                if (!string.IsNullOrEmpty(actionOriginParentEntityID))
                {
                    // isFromPlayer1 follows the temporary owner rather than the card, so the
                    // lookup must find that entity on the board.
                    var entityBase = workingBoard.GetEntityByID(actionOriginParentEntityID);
                    isFromPlayer1 = entityBase.isPlayer1;
                    return;
                }

                // Defaulting to simple logic
                actionOriginParentEntityID = parentEntityID;
                return;
            }

            if (allowPlayerActionOrigin && newParentEntity is PlayerEntity)
                actionOriginParentEntityID = parentEntityID;
        }
        #endregion

        #region Update processing data
        /// <summary>
        /// Moves the queue position. By default index is relative to the current entry's offset, so
        /// with offset 2 a value of 1 sets position 3. A negative value is stored as given and ends
        /// the loop in ProcessAction.
        /// </summary>
        internal void SetCurrentProcessIndex(int index, bool adjustUsingSubActionOffset = true)
        {
            if (adjustUsingSubActionOffset && subActionProcessIndex >= 0 && index >= 0)
                index += subActionQueue[subActionProcessIndex].actionOffset;
            subActionProcessIndex = index;
        }

        /// <summary>
        /// Overrides the recorded success of the current entry; the index must lie inside the
        /// queue.
        /// </summary>
        internal void SetCurrentProcessIndexSuccess(bool state)
        {
            subActionQueue[subActionProcessIndex].successful = state;
        }

        // only used to add subactions
        internal void InsertSubActionsByIndex(List<int> copyIndexes, MatchAction action,
            string processTargetID, MatchBoard workingBoard)
        {
            // Builds QueuedSubActions copying the chosen sub-action indexes, all targeting
            // processTargetID, and inserts them right after the current index. With no added
            // actions they come from the given action. Otherwise they come from the added action
            // whose range holds the current index, looked up on the board by GUID, and that range
            // is widened by the number copied.
            var newActions = new List<QueuedSubAction>();
            if (AddedActions.Count == 0)
            {
                foreach (var index in copyIndexes)
                    newActions.Add(new QueuedSubAction(action.subActions[index], processTargetID));
            }
            else
            {
                // Indexes past the source action's sub-action count are logged and skipped, and
                // only the copied ones add to offsetCount. If no range holds the current index, or
                // the GUID is not found on the board, nothing is inserted.
                var offsetCount = 0;
                string key = "";
                // updates key and offsetCount
                foreach (var actions in AddedActions)
                {
                    if (subActionProcessIndex >= actions.Value.Item1 &&
                        subActionProcessIndex <= actions.Value.Item2)
                    {
                        var currentAction = workingBoard?.GetActionByGUID(actions.Key);
                        if (currentAction == null)
                            break;
                        foreach (var index in copyIndexes)
                        {
                            if (index < currentAction.subActions.Count)
                            {
                                newActions.Add(new QueuedSubAction(currentAction.subActions[index],
                                    processTargetID));
                                offsetCount += 1;
                            }
                            else
                            {
                                CriticalErrorLogger.LogCriticalError(
                                    $"Unable to add sub-action at index {index} from Origin Action {currentAction.actionName}");
                            }
                        }

                        key = actions.Key;
                        break;
                    }
                }

                if (offsetCount > 0)
                    UpdateAddedActionsForNewSubActionInsertion(offsetCount, key);
            }

            // Called even with an empty list, which still resets the offsets of every entry after
            // the current index.
            AddSubAction(newActions);
        }

        /// <summary>
        /// Widens the given added action's range by the number of inserted entries and shifts every
        /// range that starts after its end. With A at (2, 4), B at (5, 7) and 2 new entries, A
        /// becomes (2, 6) and B becomes (7, 9). An empty or unknown key changes nothing.
        /// </summary>
        private void UpdateAddedActionsForNewSubActionInsertion(int addedActionOffsetAmount, string addedActionKey)
        {
            if (string.IsNullOrEmpty(addedActionKey)) return;

            if (AddedActions.ContainsKey(addedActionKey))
            {
                // update starting and ending index ranges for all overlapping are modified
                var actionData = AddedActions[addedActionKey];
                // Keys are collected first because a Dictionary cannot be changed while it is
                // being enumerated. Each tuple is a copy, so every changed value is written back
                // by removing and re-adding its key.
                var keysToRemove = new List<string>();
                foreach (var actions in AddedActions)
                {
                    if (actions.Value.Item1 > actionData.Item2)
                        keysToRemove.Add(actions.Key);
                }

                foreach (var key in keysToRemove)
                {
                    var actionVal = AddedActions[key];
                    actionVal.Item1 += addedActionOffsetAmount;
                    actionVal.Item2 += addedActionOffsetAmount;
                    AddedActions.Remove(key);
                    AddedActions.Add(key, actionVal);
                }

                actionData.Item2 += addedActionOffsetAmount;

                AddedActions.Remove(addedActionKey);
                AddedActions.Add(addedActionKey, actionData);
            }
        }

        /// <summary>
        /// Points the trigger event at the first added action, in dictionary order, whose range
        /// contains the current index, along with its energy requirement flag. When no range
        /// matches, the copied ID is cleared. With no added actions the event is left untouched.
        /// </summary>
        private void CheckIfUsingAddedAction(StateInformation stateInformation)
        {
            if (AddedActions.Count > 0)
            {
                var actionFound = false;
                foreach (var actions in AddedActions)
                {
                    if (actions.Value.Item1 <= subActionProcessIndex &&
                        actions.Value.Item2 >= subActionProcessIndex)
                    {
                        actionFound = true;
                        stateInformation.triggerEvent.copiedActionID = actions.Key;
                        stateInformation.triggerEvent.copiedActionMustMeetEnergyReqs = actions.Value.Item3?.selfMeetsEnergyReqs ?? false;
                        break;
                    }
                }

                if (!actionFound)
                    stateInformation.triggerEvent.copiedActionID = "";
            }
        }

        // Adds an action to end of action queue i.e. after ongoing copied action, if any
        internal void AppendAction(MatchAction action, ActionDataStrings actionDataStrings)
        {
            // Appending places the new range after every existing entry, including any copied
            // action still queued.
            InsertAction(action, actionDataStrings, subActionQueue.Count);
        }

        // Inserts an action just after the current process index
        internal void InsertAction(MatchAction action, ActionDataStrings actionDataStrings)
        {
            // Inserting at the next index makes the added action run before the rest of the
            // current queue.
            InsertAction(action, actionDataStrings, subActionProcessIndex + 1);
        }

        // Inserts an action at the specified index
        private void InsertAction(MatchAction action, ActionDataStrings actionDataStrings, int insertionIndex)
        {
            // A GUID that was already added is ignored, so each action is inserted at most once
            // into this queued action.
            if (AddedActions.ContainsKey(action.actionGuid))
                return;
            AddedActions.Add(action.actionGuid,
                (insertionIndex, insertionIndex + action.subActions.Count - 1, actionDataStrings));

            var queuedSubActions = new List<QueuedSubAction>();
            foreach (var subAction in action.subActions)
            {
                queuedSubActions.Add(new QueuedSubAction(subAction));
            }

            AddSubAction(queuedSubActions, insertionIndex);
        }

        // Adds a subAction to end of current copied action if any, otherwise to end of actions
        private void AddSubAction(List<QueuedSubAction> queuedSubActions)
        {
            // Inserts directly after the current index.
            AddSubAction(queuedSubActions, subActionProcessIndex + 1);
        }

        // Adds a subAction at the specified insertion index
        private void AddSubAction(List<QueuedSubAction> queuedSubActions, int insertionIndex)
        {
            // An insertion index beyond Count inserts nothing. Entries from the insertion index to
            // the end then take that index as their offset, so relative indexes used by the
            // following sub-actions count from the start of the latest insertion.
            if (insertionIndex <= subActionQueue.Count)
                subActionQueue.InsertRange(insertionIndex, queuedSubActions);
            for (var i = insertionIndex; i < subActionQueue.Count; ++i)
            {
                // update the index offset
                subActionQueue[i].actionOffset = insertionIndex;
            }
        }

        /// <summary>
        /// Adds usage counters for the finished action. Abilities and attacks count for the parent
        /// entity's player and card; stadiums count only for a CardAction, for the operation
        /// player's side. Other action types change nothing.
        /// </summary>
        private void UpdateMatchBattleFlags(MatchAction parentAction, MatchEntity parentEntity,
            StateInformation stateInformation)
        {
            switch (parentAction.actionType)
            {
                case ActionType.Ability:
                    var abilityPlayer = parentEntity.isPlayer1
                        ? stateInformation.matchOperation.workingBoard.player1
                        : stateInformation.matchOperation.workingBoard.player2;
                    abilityPlayer.IncrementMatchData(MatchBattleFlag.AbilitiesUsed, 1);
                    if (parentEntity is CardEntity cardEntity)
                    {
                        cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesUseAbility, 1);
                        if (parentAction.actionProperties.Contains(ActionProperties.VStarAbility))
                            cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityUsedVStarPower, 1);
                    }

                    break;
                case ActionType.Attack:
                    var attackPlayer = parentEntity.isPlayer1
                        ? stateInformation.matchOperation.workingBoard.player1
                        : stateInformation.matchOperation.workingBoard.player2;
                    attackPlayer.IncrementMatchData(MatchBattleFlag.AttacksUsed, 1);
                    if (parentEntity is CardEntity card)
                    {
                        card.IncrementMatchData(MatchBattleFlag.CardEntityTimesUseAttack, 1);
                        // A VStar attack is not also counted as a GX attack.
                        if (parentAction.actionProperties.Contains(ActionProperties.VStarAttack))
                            card.IncrementMatchData(MatchBattleFlag.CardEntityUsedVStarPower, 1);
                        else if (parentAction.actionProperties.Contains(ActionProperties.GxAttack))
                            card.IncrementMatchData(MatchBattleFlag.CardEntityUsedGxAttack, 1);
                    }

                    break;
                case ActionType.Stadium:
                    if (parentAction is CardAction)
                    {
                        var stadiumPlayer = stateInformation.matchOperation.operationPlayer.isPlayer1
                            ? stateInformation.matchOperation.workingBoard.player1
                            : stateInformation.matchOperation.workingBoard.player2;
                        stadiumPlayer.IncrementMatchData(MatchBattleFlag.StadiumsUsed, 1);
                        if (parentEntity is CardEntity playerCardEntity)
                            playerCardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTimesUseAbility, 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the live entity and action references from the stored IDs on the given board
        /// and rebinds the trigger event's entities to it; triggerEvent must not be null.
        /// </summary>
        public void SetupState(MatchBoard currentOperationWorkingBoard)
        {
            parentEntity = currentOperationWorkingBoard.GetEntityByID(parentEntityID);
            parentAction = matchAction;
            actionOriginParentEntity = currentOperationWorkingBoard.GetEntityByID(actionOriginParentEntityID);
            triggerEvent.ResetEntities(currentOperationWorkingBoard);
        }

        public bool ActionAbleToBeProcessed()
        {
            // Logs a critical error and stops when the parent entity is not on the board, naming
            // the action or falling back to its reference ID.
            if (parentEntity == null)
            {
                // Failed to find parent entity of the action, throw error with action name or reference ID if that fails
                var actionName = parentAction?.actionName ?? "Unknown Action with ID: " + actionReferenceId;
                CriticalErrorLogger.LogCriticalError("Unable to find Parent Entity for Action " + actionName);
                return false;
            }

            // When the action is missing, logs a readable parent name: Player1 or Player2, the
            // card name, or Board.
            if (parentAction == null)
            {
                var entityName = string.Empty;

                if (parentEntity is PlayerEntity)
                {
                    var id = parentEntity.isPlayer1 ? "1" : "2";
                    entityName = "Player" + id;
                }
                else if (parentEntity is CardEntity card)
                {
                    entityName = card.cardName;
                }
                else
                {
                    entityName = "Board";
                }

                CriticalErrorLogger.LogCriticalError("Unable to find Action " + actionReferenceId +
                                                     " with Parent Entity " + entityName);
                return false;
            }

            return true;
        }
        #endregion
    }
}
