/*
 * Simulates a card action before it happens by walking its queued sub-actions and splitting into
 * copied ActionOutcome branches wherever a coin flip, rock-paper-scissors or player choice could
 * go more than one way. GetActionOutcome seeds the result list and starts EvalSubAction, which
 * recurses depth-first through the sub-action queue. EvalSubAction hands each step to an evaluator
 * from the factory or to one of the Eval* helpers, and each helper either advances the index or
 * copies the outcome and continues every branch. Copies are a JSON round trip of the serialized
 * fields, after which CopyOutcome rebinds the live references to the copied board. Each branch
 * adds damage into its own finalDamage on its own copied matchOperation until it is marked
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// One branch of a simulated action. It holds the ids and operation needed to rebuild it, plus
    /// what evaluation gathers: finalDamage, flipUntil and finished. Only the [JsonProperty]
    /// members survive CopyOutcome's round trip; the [JsonIgnore] members are recomputed from the
    /// copied operation afterwards.
    /// </summary>
    [Serializable]
    public class ActionOutcome
    {
        /// <summary>
        /// Kept as a string id so CopyOutcome can look the card up again on the copied board,
        /// because the selfCard reference is not serialized.
        /// </summary>
        [JsonProperty]
        private string selfId;

        /// <summary>
        /// Used the same way as selfId: after a copy, targetCard is looked up again by this id.
        /// EvalApplyDamage compares targets against the card resolved from it.
        /// </summary>
        [JsonProperty]
        private string targetId;

        /// <summary>
        /// GUID that CopyOutcome passes to GetActionByGUID to restore matchAction. The second
        /// constructor takes it from originAction and leaves it null when originAction is null.
        /// </summary>
        [JsonProperty]
        private string actionID;
        
        /// <summary>
        /// Serialized, so every copy carries its own working board, action queue and selections.
        /// When evaluation runs past the end of the queue, EvalSubAction sets it to null.
        /// </summary>
        [JsonProperty]
        public MatchOperation matchOperation;
        /// <summary>
        /// Not serialized. The parameterless constructor still runs this initializer, so each
        /// deserialized copy builds its own factory.
        /// </summary>
        [JsonIgnore]
        private SubActionOutcomeEvaluatorFactory _subActionOutcomeEvaluatorFactory = 
            new();
        /// <summary>
        /// Set on both branches when a JustFlip coin flip uses untilTails; nothing in this class
        /// clears it.
        /// </summary>
        [JsonProperty]
        public bool flipUntil;
        /// <summary>
        /// Once true, any further EvalSubAction call on this outcome returns at once. It is set at
        /// the end of the queue and at an EndAction.
        /// </summary>
        [JsonProperty]
        public bool finished;
        /// <summary>
        /// Running damage for this branch. EvalApplyDamage adds to value and ORs in the apply flags
        /// each time an ApplyDamage sub-action is reached.
        /// </summary>
        [JsonProperty]
        public Damage finalDamage = new();
        /// <summary>
        /// Queue position where evaluation starts. It stays 0 for the first constructor; the second
        /// sets it to the queue length before the copied action is appended.
        /// </summary>
        [JsonProperty]
        public int subActionStartIndex { get; private set; }

        /// <summary>
        /// These references point into one particular board and queue, so they are left out of
        /// JSON. The constructors assign them directly, and CopyOutcome reassigns them from the
        /// copied operation.
        /// </summary>
        [JsonIgnore]
        public CardEntity selfCard { get; private set; }
        [JsonIgnore]
        public CardEntity targetCard { get; private set; }
        [JsonIgnore]
        public MatchAction matchAction { get; private set; }
        [JsonIgnore]
        public QueuedAction queuedAction { get; private set; }
        [JsonIgnore]
        public StateInformation stateInformation { get; private set; }

        /// <summary>
        /// Used by Json.NET in CopyOutcome. It sets nothing itself, and the serializer then fills
        /// the [JsonProperty] members.
        /// </summary>
        [JsonConstructor]
        public ActionOutcome()
        {
            
        }

        /// <summary>
        /// Builds an outcome for the operation's currently selected action. It wraps that action in
        /// a new QueuedAction triggered by an Attacking event and registers it on the operation's
        /// queue.
        /// </summary>
        public ActionOutcome(string selfCardID, string targetCardID, MatchOperation matchOperation)
        {
            this.selfId = selfCardID;
            this.targetId = targetCardID;
            this.actionID = matchOperation.operationSelectedAction.actionGuid;
            // Precondition: selfCardID must resolve to a CardEntity on the working board, because
            // selfCard.isPlayer1 is read when the event is built below.
            selfCard = matchOperation.workingBoard.GetEntityByID(selfCardID) as CardEntity;
            targetCard = matchOperation.workingBoard.GetEntityByID(targetCardID) as CardEntity;
            matchAction = matchOperation.operationSelectedAction;
            this.matchOperation = matchOperation;


            MatchEvent attackEvent = new MatchEvent()
            {
                matchEventType = MatchEventType.Attacking,
                triggerEntity = selfCard,
                triggerEntityID = selfId,
                targetEntity = targetCard,
                triggerPlayerIsP1 = selfCard.isPlayer1,
                triggerActionID = this.actionID
            };

            // The queued action is built against the same working board the cards came from, so
            // its sub-actions see this outcome's board.
            queuedAction = new QueuedAction(
                selfCard,
                matchAction,
                attackEvent,
                matchOperation.workingBoard
            );

            // Adding it to operationActionQueue is what lets CopyOutcome find the matching queued
            // action again by actionProcessID inside a serialized copy.
            matchOperation.operationActionQueue.Add(queuedAction);
            stateInformation = new StateInformation(matchOperation, attackEvent, queuedAction);

            // SetupState runs only after StateInformation exists and the action is queued.
            // isActionOutcome is then set so the state is flagged as a simulation before player
            // values are recalculated.
            queuedAction.SetupState(stateInformation.matchOperation.workingBoard);
            stateInformation.isActionOutcome = true;
            matchOperation.UpdatePlayerOperationValues();
        }

        /// <summary>
        /// Variant for an action that runs another action's sub-actions. The queued action is built
        /// from originAction, and copiedAction's sub-actions are appended after it so that
        /// evaluation begins at the appended part.
        /// </summary>
        public ActionOutcome(string selfCardID, string targetCardID, MatchOperation matchOperation, MatchAction originAction, MatchAction copiedAction, bool mustMeetEnergyReqs)
        {
            this.selfId = selfCardID;
            this.targetId = targetCardID;
            this.actionID = originAction?.actionGuid ?? null;
            selfCard = matchOperation.workingBoard.GetEntityByID(selfCardID) as CardEntity;
            targetCard = matchOperation.workingBoard.GetEntityByID(targetCardID) as CardEntity;
            matchAction = originAction;
            this.matchOperation = matchOperation;

            // The event separates the two actions. triggerActionID is the operation's selected
            // action, while copiedActionID holds the origin action's GUID and the
            // energy-requirement flag travels with it.
            MatchEvent attackEvent = new MatchEvent()
            {
                matchEventType = MatchEventType.Attacking,
                triggerEntity = selfCard,
                triggerEntityID = selfId,
                targetEntity = targetCard,
                triggerPlayerIsP1 = selfCard.isPlayer1,
                triggerActionID = matchOperation.operationSelectedAction.actionGuid,
                copiedActionID = this.actionID,
                copiedActionMustMeetEnergyReqs = mustMeetEnergyReqs
            };

            queuedAction = new QueuedAction(
                selfCard,
                matchAction,
                attackEvent,
                matchOperation.workingBoard
            );

            // The queue length is captured before appending. For example, if originAction queued 3
            // sub-actions, the start index is 3, the first sub-action of copiedAction.
            subActionStartIndex = queuedAction.SubActionQueue.Count;
            // mustMeetEnergyReqs is passed again through ActionDataStrings for the appended
            // sub-actions.
            queuedAction.AppendAction(copiedAction, new ActionDataStrings { selfMeetsEnergyReqs = mustMeetEnergyReqs });
            
            
            matchOperation.operationActionQueue.Add(queuedAction);
            stateInformation = new StateInformation(matchOperation, attackEvent, queuedAction);

            queuedAction.SetupState(stateInformation.matchOperation.workingBoard);
            stateInformation.isActionOutcome = true;
            matchOperation.UpdatePlayerOperationValues();
        }

        /// <summary>
        /// Deep copies an outcome by serializing and deserializing it with the basic resolver. It
        /// then rebuilds every non-serialized reference against the copy's own operation, so
        /// changes to the copy do not touch rhs's board.
        /// </summary>
        internal static ActionOutcome CopyOutcome(ActionOutcome rhs)
        {
            var copiedOutcome = JsonConvert.DeserializeObject<ActionOutcome>(
                JsonConvert.SerializeObject(rhs, SerializeResolver.basic), 
                SerializeResolver.basic);
            
           
            // Finds the copied counterpart of rhs.queuedAction by actionProcessID and falls back
            // to the first queued action. An empty copied queue makes the [0] index throw
            // ArgumentOutOfRangeException.
            var originalQueuedAction = copiedOutcome.matchOperation.operationActionQueue.FirstOrDefault(qAction =>
                                           qAction.actionProcessID == rhs.queuedAction.actionProcessID) ??
                                       copiedOutcome.matchOperation.operationActionQueue[0];
            copiedOutcome.queuedAction = originalQueuedAction;
            // StateInformation is not serialized, so a fresh one is built from the copied
            // operation and the copied queued action's trigger event.
            copiedOutcome.stateInformation = new StateInformation(copiedOutcome.matchOperation,
                copiedOutcome.queuedAction.triggerEvent, copiedOutcome.queuedAction);
            
            // ResetEntities is given the copied working board. The outcome's own card and action
            // references are then resolved from that same board by the serialized ids.
            copiedOutcome.stateInformation.triggerEvent.ResetEntities(copiedOutcome.stateInformation.matchOperation.workingBoard);
            copiedOutcome.selfCard = copiedOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(copiedOutcome.selfId) as CardEntity;
            copiedOutcome.targetCard = copiedOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(copiedOutcome.targetId) as CardEntity;
            copiedOutcome.matchAction = copiedOutcome.stateInformation.matchOperation.workingBoard.GetActionByGUID(copiedOutcome.actionID);
            // Same closing steps as the constructors: recalculate player values, flag the state as
            // an outcome, and set up the current action's state on the copied board.
            copiedOutcome.matchOperation.UpdatePlayerOperationValues();
            copiedOutcome.stateInformation.isActionOutcome = true;
            copiedOutcome.stateInformation.currentAction.SetupState(copiedOutcome.matchOperation.workingBoard);
            // passPrivateConditions lives on the rebuilt StateInformation, so it has to be carried
            // over from the source by hand or the copy would lose it.
            copiedOutcome.stateInformation.passPrivateConditions = rhs.stateInformation.passPrivateConditions;
            return copiedOutcome;
        }

        /// <summary>
        /// Entry point. It returns this outcome plus every branch produced by evaluation; outcomes
        /// add themselves to the shared list as they are created, so the list grows during the
        /// recursion.
        /// </summary>
        public List<ActionOutcome> GetActionOutcome()
        {
            var actionOutcomes = new List<ActionOutcome>() { this };

            // Only sub-actions from subActionStartIndex onward are scanned. Without a Damage
            // sub-action nothing is evaluated, and the list holds only this unevaluated outcome.
            bool shouldBranchOutcome = false;
            for(int i = subActionStartIndex; i < queuedAction.SubActionQueue.Count; i++)
            {
                if (queuedAction.SubActionQueue.ElementAt(i).subAction.GetSubActionType() == SubAction.SubActionType.Damage)
                {
                    shouldBranchOutcome = true;
                    break;
                }
            }

            try {
                if (shouldBranchOutcome)
                {
                    // The copy is taken before either branch is evaluated, so both start from the
                    // same state. They differ only in passPrivateConditions, which is forced to
                    // true on the copy.
                    ActionOutcome copiedOutcome = CopyOutcome(this);
                    copiedOutcome.stateInformation.passPrivateConditions = true;
                    actionOutcomes.Add(copiedOutcome);
                    // Both start at subActionStartIndex with no offset adjustment. This outcome's
                    // whole branch tree finishes before the copy's begins.
                    EvalSubAction(this, subActionStartIndex, false, actionOutcomes);
                    EvalSubAction(copiedOutcome, subActionStartIndex, false, actionOutcomes);
                }

                return actionOutcomes;
            } catch (Exception ex)
            {
                string actionName = matchAction?.actionName ?? "Unknown Action";
                PelnetorServiceLogger.Log("Unable to generate ActionOutcome for Action: " + actionName 
                    + "\n" + ex.Message, PelnetorServiceLogger.LogLevel.ERROR);
                PelnetorServiceLogger.Flush();
                return new();
            }
        }

        /// <summary>
        /// Recursive step for one outcome. It positions the queue, stops if the branch is done, and
        /// skips sub-actions whose conditions fail. Otherwise it hands the sub-action to an
        /// evaluator or an Eval* helper, and each of those calls back here with the next index for
        /// every branch it continues.
        /// </summary>
        public static void EvalSubAction(ActionOutcome curOutcome, int subActionIndex, bool adjustIndexUsingSubActionOffset, List<ActionOutcome> actionOutcomes)
        {
            // Jump targets taken from case data are passed with the flag true so the queue applies
            // its sub-action offset. Plain next steps pass false because they come from the index
            // already read back here.
            curOutcome.queuedAction.SetCurrentProcessIndex(subActionIndex, adjustIndexUsingSubActionOffset);
            // The index is reread from the queue so that later steps, including subActionIndex +
            // 1, use the position the queue actually settled on after any offset.
            subActionIndex = curOutcome.queuedAction.GetCurrentProcessIndex();
            // Running past the queue, an index of -1, or an outcome already finished all end the
            // branch. Finished outcomes drop their state and operation references, keeping
            // finalDamage and the flags.
            if (curOutcome.queuedAction.SubActionQueue.Count <= subActionIndex
                || subActionIndex == -1
                || curOutcome.finished)
            {
                curOutcome.finished = true;
                curOutcome.stateInformation = null;
                curOutcome.matchOperation = null;
                return;
            }

            SubAction subAction = curOutcome.queuedAction.GetCurrentSubAction().subAction;
            // A sub-action whose conditions fail is marked unsuccessful and skipped, so later
            // sub-actions that check the previous result see the failure.
            if (!subAction.ValidateConditions(curOutcome.selfCard, curOutcome.stateInformation))
            {
                curOutcome.queuedAction.SetCurrentProcessIndexSuccess(false);
                EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                return;
            }
            
            // A registered evaluator takes precedence over the switch below. Every new outcome it
            // returns joins the list, and each mapping resumes evaluation for its outcome at its
            // own next index and offset flag.
            ISubActionOutcomeEvaluator evaluator = curOutcome._subActionOutcomeEvaluatorFactory
                .GetSubActionEvaluator(subAction);
            if (evaluator is not NullSubActionOutcomeEvaluator)
            {
                SubActionOutcome subActionOutcome = evaluator.CalculateOutcomesForSubAction(curOutcome, subActionIndex);
                actionOutcomes.AddRange(subActionOutcome.NewOutcomes);
                foreach (var mapping in subActionOutcome.OutcomeToNextIndexMapping)
                {
                    EvalSubAction(mapping.ActionOutcome, mapping.NextSubActionIndex, mapping.AdjustForSubActionOffset,
                        actionOutcomes);
                }
                return;
            }
            
            // Helpers that may branch or fail decide success themselves. RockPaperScissors,
            // GoToSwitchSubAction, SaveVariable and unlisted types are marked successful before
            // dispatch.
            switch(subAction)
            {
                // EndAction stops the branch without visiting later sub-actions. Only
                // stateInformation is cleared here.
                case EndAction endAction:
                    {
                        curOutcome.finished = true;
                        curOutcome.stateInformation = null;
                        return;
                    }
                case ApplyDamage applyDamage:
                {
                    EvalApplyDamage(applyDamage, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                case RockPaperScissors rockPaperScissors:
                {
                    curOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    EvalRPS(rockPaperScissors, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                case CoinFlip cf:
                {
                    EvalCoinFlip(cf, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                case GoToSwitchSubAction gotoSub:
                {
                    curOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    EvalGoto(gotoSub, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                case PickEntity pickEntity:
                {
                    EvalPick(pickEntity, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                case MoveCards moveCards:
                {
                    EvalMove(moveCards, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                case SaveVariable saveVariable:
                {
                    curOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    EvalSaveVariable(saveVariable, curOutcome, subActionIndex, actionOutcomes);
                    break;
                }
                // Any other sub-action type has no effect in the simulation beyond being marked
                // successful; the branch simply moves on.
                default:
                {
                    curOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                    break;
                }
            }
        }
        
        
        /// <summary>
        /// Records each variable spec on the outcome's operation. When evaluating a value leaves
        /// the operation waiting for input, the outcome is split into a max-selection copy and a
        /// min-selection original, and both re-run this method.
        /// </summary>
        private static void EvalSaveVariable(SaveVariable saveVariable, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            StateInformation stateInfo = curOutcome.stateInformation;
            
            foreach(SavedVariableSpecification varSpec in saveVariable.savedVariableSpecs)
            {
                switch(varSpec.saveVariableType)
                {
                    
                    case SaveVariableType.Number:
                    {
                        // A missing numberValue records 0. GetValue may also switch the operation
                        // to WaitingForInput, which is checked next.
                        int val = varSpec.numberValue?.GetValue(curOutcome.selfCard, stateInfo) ?? 0;
                        // The branch resolves the pending selection on both outcomes and then
                        // restarts the whole spec list for each. Specs before this one are
                        // recorded again, now without pending input, and the return stops the
                        // unresolved pass.
                        if (stateInfo.matchOperation.status == OperationStatus.WaitingForInput)
                        {
                            stateInfo.matchOperation.status = OperationStatus.InProgress;
                            ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                            actionOutcomes.Add(modifiedOutcome);
                            
                            GenerateMinMaxSelectionForActionOutcome(true, modifiedOutcome);
                            GenerateMinMaxSelectionForActionOutcome(false, curOutcome);
                            
                            EvalSaveVariable(saveVariable, curOutcome, subActionIndex, actionOutcomes);
                            EvalSaveVariable(saveVariable, modifiedOutcome, subActionIndex, actionOutcomes);
                            return;
                        }
                        else
                        {
                            stateInfo.matchOperation.RecordVariable(varSpec.variableName, val);
                        }
                            
                        break;
                    }
                    case SaveVariableType.String:
                    {
                        string val = varSpec.stringValue?.GetValue(curOutcome.selfCard, stateInfo) ?? "";
                        // String input is not branched on. The status is reset and an error is
                        // logged, and the value computed before the input is recorded anyway.
                        if (stateInfo.matchOperation.status == OperationStatus.WaitingForInput)
                        {
                            stateInfo.matchOperation.status = OperationStatus.InProgress;
                            PelnetorServiceLogger.Log(
                                "Input for a StringVariableTotal is not currently supported for SaveVariable's in ActionOutcome", 
                                PelnetorServiceLogger.LogLevel.ERROR);
                        }
                        
                        stateInfo.matchOperation.RecordVariable(varSpec.variableName, val);
                        break;
                    }
                    case SaveVariableType.EntityGrouping:
                    {
                        // Same split as the Number case when getting the entities leaves the
                        // operation waiting for input.
                        List<MatchEntity> ents = varSpec.GetEntities(stateInfo, curOutcome.selfCard);
                        if (stateInfo.matchOperation.status == OperationStatus.WaitingForInput)
                        {
                            stateInfo.matchOperation.status = OperationStatus.InProgress;
                            ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                            actionOutcomes.Add(modifiedOutcome);
                            
                            GenerateMinMaxSelectionForActionOutcome(true, modifiedOutcome);
                            GenerateMinMaxSelectionForActionOutcome(false, curOutcome);
                            
                            EvalSaveVariable(saveVariable, curOutcome, subActionIndex, actionOutcomes);
                            EvalSaveVariable(saveVariable, modifiedOutcome, subActionIndex, actionOutcomes);
                            return;
                        }
                        else
                        {
                            // Entity IDs are joined with semicolons, for example IDs a, b and c
                            // give "a;b;c". No entities give an empty string.
                            string val = "";
                            foreach(MatchEntity ent in ents)
                            {
                                if(!string.IsNullOrEmpty(val))
                                {
                                    val += ";";
                                }
                                
                                val += ent.entityID;
                            }
                            
                            stateInfo.matchOperation.RecordVariable(varSpec.variableName, val);
                        }
                        
                        break;
                    }
                    case SaveVariableType.Conditional:
                    {
                        // Records true only when every listed conditional variable passes.
                        bool allConditionalVariablesPassed = MatchUtils.AllConditionalVariablesPassed(curOutcome.selfCard, stateInfo, varSpec.conditionalVariables);
                        stateInfo.matchOperation.RecordVariable(varSpec.variableName, allConditionalVariablesPassed);
                        break;
                    }
                    default:
                        break;
                }
            }
            
            // Reached only when no spec triggered a split; the split path returns early after
            // recursing on both outcomes.
            EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
        }

        /// <summary>
        /// Branches an outcome on a coin flip. Each branch gets a CoinFlipModification that fixes
        /// the number of heads, so later sub-actions reading the flip see a set result rather than
        /// a random one.
        /// </summary>
        private static void EvalCoinFlip(CoinFlip coinFlip, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            switch(coinFlip.coinFlipType)
            {
                // JustFlip makes two branches: a copy that gets heads and is marked successful,
                // and curOutcome itself with zero heads, marked unsuccessful.
                case CoinFlipType.JustFlip:
                {
                    ActionOutcome trueOutcome = CopyOutcome(curOutcome);
                    actionOutcomes.Add(trueOutcome);

                    // For flip-until-tails both branches are flagged, and the heads branch is
                    // fixed at exactly one head, minimum and maximum "1".
                    if(coinFlip.untilTails)
                    {
                        curOutcome.flipUntil = true;
                        trueOutcome.flipUntil = true;
                        
                        int numberOfHeads = 1;
                        string minHeads = 1.ToString();
                        string maxHeads = 1.ToString();
                        CoinFlipModification mod = new CoinFlipModification(
                            numberOfHeads,
                            minHeads,
                            maxHeads,
                            false, 
                            true,
                            true, 
                            "",
                            trueOutcome.matchAction,
                            trueOutcome.selfCard, 
                            trueOutcome.stateInformation, 
                            trueOutcome.stateInformation.matchOperation.GetCurrentAction().actionProcessID,
                            trueOutcome.stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
                        trueOutcome.stateInformation.matchOperation.AddModification(mod);
                    }
                    else
                    {
                        // Otherwise the heads branch gets every flip as heads. For example, a
                        // flipCount of 3 fixes the count at 3, and a missing flipCount gives 0.
                        int numberOfHeads = coinFlip.flipCount?.GetValue(trueOutcome.selfCard, trueOutcome.stateInformation) ?? 0;
                        if(trueOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                        {
                            trueOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                        }
                        
                        
                        string minHeads = numberOfHeads.ToString();
                        
                        string maxHeads = numberOfHeads.ToString();
                        
                        CoinFlipModification mod = new CoinFlipModification(
                            numberOfHeads,
                            minHeads,
                            maxHeads,
                            false, 
                            true,
                            true, 
                            "",
                            trueOutcome.matchAction,
                            trueOutcome.selfCard, 
                            trueOutcome.stateInformation, 
                            trueOutcome.stateInformation.matchOperation.GetCurrentAction().actionProcessID,
                            trueOutcome.stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
                        trueOutcome.stateInformation.matchOperation.AddModification(mod);
                    }

                    // The tails branch is fixed at zero heads. Its fifth constructor argument is
                    // false where the heads branch passes true.
                    int numberOfHeadsFlippedOutcome = 0;
                    string minHeadsFlippedOutcome = 0.ToString();
                    
                    string maxHeadsFlippedOutcome = 0.ToString();
                    CoinFlipModification outcomeFlippedMod = new CoinFlipModification(
                        numberOfHeadsFlippedOutcome,
                        minHeadsFlippedOutcome,
                        maxHeadsFlippedOutcome,
                        false, 
                        false,
                        true, 
                        "",
                        curOutcome.matchAction,
                        curOutcome.selfCard, 
                        curOutcome.stateInformation, 
                        curOutcome.stateInformation.matchOperation.GetCurrentAction().actionProcessID,
                        curOutcome.stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
                    curOutcome.stateInformation.matchOperation.AddModification(outcomeFlippedMod);
                    
                    // The tails branch, curOutcome, is evaluated to completion before the heads
                    // copy.
                    curOutcome.queuedAction.SetCurrentProcessIndexSuccess(false);
                    EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);

                    trueOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    EvalSubAction(trueOutcome, subActionIndex + 1, false, actionOutcomes);

                    break;
                }
                // Makes one copied outcome per possible head count from 0 up to flipCount
                // inclusive, and routes each by the flip cases. curOutcome itself is not advanced
                // by this case.
                case CoinFlipType.GoToSubAction:
                {
                    int maxAdditionalHeads = coinFlip.flipCount?.GetValue(curOutcome.selfCard, curOutcome.stateInformation) ?? 0;
                    if(curOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    {
                        curOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                    }
                    
                    // Inclusive bound: flipCount 2 gives head counts 0, 1 and 2.
                    for (int numberOfHeads = 0; numberOfHeads <= maxAdditionalHeads; numberOfHeads++)
                    {
                        bool numHeadsAccounted = false;
                        List<FlipCase> cases = coinFlip.coinFlipCases;
                        foreach(FlipCase flipCase in cases)
                        {
                            // Each matching case makes its own copy that jumps to the case's
                            // jumpTo with offset adjustment, so a head count matching two cases
                            // gives two branches. For example, with max 2 and a case of at least 1
                            // heads jumping to 5, counts 1 and 2 jump to 5.
                            bool compareSuccess = NumberConditional.NumberCompare(flipCase.conditionalType, numberOfHeads, flipCase.headsCount);
                            if(compareSuccess)
                            {
                                numHeadsAccounted = true;
                                ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                                actionOutcomes.Add(modifiedOutcome);
                                
                                string minHeads = numberOfHeads.ToString();
                                
                                string maxHeads = numberOfHeads.ToString();
                                
                                CoinFlipModification mod = new CoinFlipModification(
                                    numberOfHeads,
                                    minHeads,
                                    maxHeads,
                                    false, 
                                    false,
                                    true, 
                                    "",
                                    modifiedOutcome.matchAction,
                                    modifiedOutcome.selfCard, 
                                    modifiedOutcome.stateInformation, 
                                    modifiedOutcome.stateInformation.matchOperation.GetCurrentAction().actionProcessID,
                                    modifiedOutcome.stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
                                modifiedOutcome.stateInformation.matchOperation.AddModification(mod);
                                
                                EvalSubAction(modifiedOutcome, flipCase.jumpTo, true, actionOutcomes);
                            }
                        }
                        
                        // A head count matched by no case still gets a branch, which continues at
                        // the next sub-action. In the example above, count 0 gives that branch.
                        if(!numHeadsAccounted)
                        {
                            ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                            actionOutcomes.Add(modifiedOutcome);
                            
                            string minHeads = numberOfHeads.ToString();
                            
                            string maxHeads = numberOfHeads.ToString();
                            
                            CoinFlipModification mod = new CoinFlipModification(
                                numberOfHeads,
                                minHeads,
                                maxHeads,
                                false, 
                                false,
                                true, 
                                "",
                                modifiedOutcome.matchAction,
                                modifiedOutcome.selfCard, 
                                modifiedOutcome.stateInformation, 
                                modifiedOutcome.stateInformation.matchOperation.GetCurrentAction().actionProcessID,
                                modifiedOutcome.stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
                            modifiedOutcome.stateInformation.matchOperation.AddModification(mod);
                            EvalSubAction(modifiedOutcome, subActionIndex + 1, false, actionOutcomes);
                        }
                    }
                    break;
                }
            }    
        }

        /// <summary>
        /// Resolves a goto switch. With input pending, it first branches over every text option and
        /// re-enters itself per branch. It then jumps by list position (LEGACY), by comparing the
        /// value to case numbers (CaseValue), or by the first case whose conditions all pass
        /// (CaseConditions).
        /// </summary>
        private static void EvalGoto(GoToSwitchSubAction goToSwitchSubAction, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            switch (goToSwitchSubAction.switchType)
            {
                case GoToSwitchSubAction.GoToSwitchType.LEGACY:
                case GoToSwitchSubAction.GoToSwitchType.CaseValue:
                {
                    // A missing switchValue gives 0. Evaluating it may leave the operation waiting
                    // for a text choice.
                    int index = goToSwitchSubAction.switchValue?.GetValue(curOutcome.selfCard, curOutcome.stateInformation) ?? 0;
                    
                    if(curOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                    {
                        PlayerSelection prevSelection = curOutcome.stateInformation.matchOperation.GetPreviousSelection();
                        TextSelection textSelection = prevSelection.variableSelection as TextSelection;
                        if(textSelection != null)
                        {
                            // Options are walked from last to first. Each index above zero gets a
                            // copy marked complete with that index, and index 0 is applied to
                            // curOutcome last, so copies are taken before curOutcome's own
                            // selection is completed. Three options give branches for 2, 1 and 0.
                            for(int i = textSelection.options.Count - 1; i >= 0; --i)
                            {
                                if(i == 0)
                                {
                                    textSelection.selectedIndex = i;
                                    curOutcome.stateInformation.matchOperation.UpdateSelectionAndMarkComplete(prevSelection);
                                    curOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                                    // Re-entry sees InProgress, so the branch now goes on to the
                                    // jump logic with its chosen option.
                                    EvalGoto(goToSwitchSubAction, curOutcome, subActionIndex, actionOutcomes);
                                }
                                else
                                {
                                    ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                                    actionOutcomes.Add(modifiedOutcome);
                                    
                                    PlayerSelection prevSelectionModified = curOutcome.stateInformation.matchOperation.GetPreviousSelection();
                                    (prevSelectionModified.variableSelection as TextSelection).selectedIndex = i;
                                    modifiedOutcome.stateInformation.matchOperation.UpdateSelectionAndMarkComplete(prevSelectionModified);
                                    modifiedOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                                    EvalGoto(goToSwitchSubAction, modifiedOutcome, subActionIndex, actionOutcomes);
                                }
                            }
                        }
                        
                        return;
                    }
                    else
                    {
                        // LEGACY treats the value as a position in subActionIndex. For example,
                        // with [4, 7] and value 1 it jumps to 7 with offset adjustment; a negative
                        // or too-large value falls through to the next sub-action.
                        if (goToSwitchSubAction.switchType == GoToSwitchSubAction.GoToSwitchType.LEGACY)
                        {
                            if (index < 0 || index >= goToSwitchSubAction.subActionIndex.Count)
                            {
                                EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                            }
                            else
                            {
                                EvalSubAction(curOutcome, goToSwitchSubAction.subActionIndex[index], true, actionOutcomes);
                            }

                            return;
                        }
                    }

                    // CaseValue uses the first case whose comparison against index holds, in list
                    // order. NONE never matches.
                    foreach (GoToSwitchCase switchCase in goToSwitchSubAction.switchCases)
                    {
                        bool jumpToSubAction = false;
                        switch (switchCase.conditionalType)
                        {
                            case NumberConditional.ConditionalType.LessThan:
                                jumpToSubAction = index < switchCase.switchValue;
                                break;
                            case NumberConditional.ConditionalType.LessThanEqual:
                                jumpToSubAction = index <= switchCase.switchValue;
                                break;
                            case NumberConditional.ConditionalType.GreaterThan:
                                jumpToSubAction = index > switchCase.switchValue;
                                break;
                            case NumberConditional.ConditionalType.GreaterThanEqual:
                                jumpToSubAction = index >= switchCase.switchValue;
                                break;
                            case NumberConditional.ConditionalType.Equal:
                                jumpToSubAction = index == switchCase.switchValue;
                                break;
                            case NumberConditional.ConditionalType.NotEqual:
                                jumpToSubAction = index != switchCase.switchValue;
                                break;
                            case NumberConditional.ConditionalType.NONE:
                                break;
                        }

                        if (jumpToSubAction)
                        {
                            EvalSubAction(curOutcome, switchCase.jumpTo, true, actionOutcomes);
                            return;
                        }
                    }

                    break;
                }
                // The first case with no failed conditions wins; an empty condition list counts as
                // passing if AnyConditionalVariablesFailed reports no failure for it.
                case GoToSwitchSubAction.GoToSwitchType.CaseConditions:
                {
                    foreach (GoToSwitchCase switchCase in goToSwitchSubAction.switchCases)
                    {
                        var useCase = MatchUtils.AnyConditionalVariablesFailed(curOutcome.selfCard,
                            curOutcome.stateInformation, switchCase.conditions);
                        if (!useCase)
                        {
                            EvalSubAction(curOutcome, switchCase.jumpTo, true, actionOutcomes);
                            return;
                        }
                    }

                    // No case passed, so evaluation moves on linearly.
                    EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                    break;
                }
            }
        }

        /// <summary>
        /// Handles an entity pick. If fetching the candidates leaves the operation waiting for a
        /// choice, a copy takes the largest selection and curOutcome the smallest, and both
        /// continue at the next sub-action.
        /// </summary>
        private static void EvalPick(PickEntity pickEntity, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            List<MatchEntity> entities = pickEntity.triggerTarget.GetEntities(curOutcome.selfCard, curOutcome.stateInformation);

            if (curOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                curOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                actionOutcomes.Add(modifiedOutcome);
                
                PlayerSelection prevSelection = modifiedOutcome.stateInformation.matchOperation.GetPreviousSelection();
                // Success for each branch is decided by whether the first selection group ended up
                // with any selected option. An empty minimum selection marks the pick as failed.
                if(prevSelection.variableSelection is EntitySelection entitySelection)
                {
                    entitySelection.MaxSelection();
                    if (entitySelection.selectionGroups[0].selectedOptions.Count == 0)
                    {
                        modifiedOutcome.queuedAction.SetCurrentProcessIndexSuccess(false);
                    }
                    else
                    {
                        modifiedOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    }
                    modifiedOutcome.stateInformation.matchOperation.UpdateSelectionAndMarkComplete(prevSelection);
                }
                
                // The minimum selection is applied to curOutcome only after the copy was taken, so
                // the copy still started from the unresolved selection.
                PlayerSelection minPrevSelection = curOutcome.stateInformation.matchOperation.GetPreviousSelection();
                if(minPrevSelection.variableSelection is EntitySelection entitySelectionMin)
                {
                    entitySelectionMin.MinSelection();
                    if (entitySelectionMin.selectionGroups[0].selectedOptions.Count == 0)
                    {
                        curOutcome.queuedAction.SetCurrentProcessIndexSuccess(false);
                    }
                    else
                    {
                        curOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
                    }
                    curOutcome.stateInformation.matchOperation.UpdateSelectionAndMarkComplete(minPrevSelection);
                }
                
                
                // curOutcome's branch is evaluated fully before the copy's.
                EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                EvalSubAction(modifiedOutcome, subActionIndex + 1, false, actionOutcomes);
                return;
            }

            
            // Without pending input the pick needs no branching here and evaluation continues.
            EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
        }

        /// <summary>
        /// Moves the chosen cards on the outcome's own working board. Pending input is first split
        /// into max and min selections and each branch re-enters this method; an empty source marks
        /// the sub-action failed.
        /// </summary>
        private static void EvalMove(MoveCards moveCards, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            List<MatchEntity> entities = moveCards.from.GetEntities(curOutcome.selfCard, curOutcome.stateInformation);
            // After the split both calls find the operation InProgress, so each reaches the actual
            // move with its own resolved selection.
            if (curOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                curOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                ActionOutcome modifiedOutcome = CopyOutcome(curOutcome);
                actionOutcomes.Add(modifiedOutcome);
                
                GenerateMinMaxSelectionForActionOutcome(true, modifiedOutcome);
                GenerateMinMaxSelectionForActionOutcome(false, curOutcome);
                
                EvalMove(moveCards, curOutcome, subActionIndex, actionOutcomes);
                EvalMove(moveCards, modifiedOutcome, subActionIndex, actionOutcomes);
                return;
            }
            else if(entities.Count == 0)
            {
                curOutcome.queuedAction.SetCurrentProcessIndexSuccess(false);
                EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                return;
            }
            
            // The destination side is taken from the first entity's owner, so every moved card
            // goes to that player's zone. Stadium is shared and ignores the owner.
            curOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);
            
            BoardPos oldPos = entities[0].currentPos;
            BoardPos boardPos = BoardPos.NONE;
            bool isPlayer1 = entities[0].isPlayer1;
            switch(moveCards.moveToPos)
            {
                case EntityPosition.Deck:
                    boardPos = isPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                    break;
                case EntityPosition.Hand:
                    boardPos = isPlayer1 ? BoardPos.Player1Hand : BoardPos.Player2Hand;
                    break;
                case EntityPosition.Discard:
                    boardPos = isPlayer1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
                    break;
                case EntityPosition.LostZone:
                    boardPos = isPlayer1 ? BoardPos.Player1LostZone : BoardPos.Player2LostZone;
                    break;
                case EntityPosition.Prize:
                    boardPos = isPlayer1 ? BoardPos.Player1Prize : BoardPos.Player2Prize;
                    break;
                case EntityPosition.Active:
                    boardPos = isPlayer1 ? BoardPos.Player1Active : BoardPos.Player2Active;
                    break;
                case EntityPosition.Bench:
                    boardPos = isPlayer1 ? BoardPos.Player1Bench : BoardPos.Player2Bench;
                    break;
                case EntityPosition.VisiblePending:
                    boardPos = isPlayer1 ? BoardPos.Player1VisiblePending : BoardPos.Player2VisiblePending;
                    break;
                case EntityPosition.HiddenPending:
                    boardPos = isPlayer1 ? BoardPos.Player1HiddenPending : BoardPos.Player2HiddenPending;
                    break;
                // DeckBottom uses the same deck position as Deck. The difference is the final
                // MoveEntity argument, which is true only for DeckBottom.
                case EntityPosition.DeckBottom:
                    boardPos = isPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                    break;
                case EntityPosition.Stadium:
                    boardPos = BoardPos.BoardStadium;
                    break;
                // This exception is caught in GetActionOutcome, which then returns an empty list.
                default:
                    throw new ArgumentOutOfRangeException("moveToPos", "Unhandled position: " + moveCards.moveToPos);
            }
            
            // Blocked entities are filtered from the list right before the moves, after success
            // was already recorded.
            MatchUtils.RemoveBlockedSubActionEntities(
                entities, 
                SubAction.SubActionType.MoveCards,
                curOutcome.selfCard, 
                curOutcome.matchAction,
                false,
                curOutcome.stateInformation);
            
            // The foreach casts every element to CardEntity, so each moved entity must be a card
            // or the cast throws.
            foreach(CardEntity entity in entities)
            {
                curOutcome.matchOperation.workingBoard.MoveEntity(entity, boardPos, curOutcome.stateInformation, null, moveCards.moveToPos == EntityPosition.DeckBottom);
            }
            
            EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
        }

        /// <summary>
        /// Branches on rock-paper-scissors. curOutcome follows the first play case's jump, and a
        /// copy follows the second case's jump, or the next sub-action when only one case exists.
        /// </summary>
        private static void EvalRPS(RockPaperScissors rockPaperScissors, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            // The copy is taken before curOutcome is evaluated, so the second branch starts from
            // the same state. playCases must hold at least one case.
            ActionOutcome copiedOutcome = CopyOutcome(curOutcome);
            actionOutcomes.Add(copiedOutcome);

            EvalSubAction(curOutcome, rockPaperScissors.playCases[0].jumpTo, true, actionOutcomes);
            
            // With a single case, the copy continues linearly with no offset, because
            // subActionIndex + 1 is already a queue position.
            bool getLoserIndex = rockPaperScissors.playCases.Count > 1;
            int loserIndex = getLoserIndex ? rockPaperScissors.playCases[1].jumpTo : subActionIndex + 1;
            EvalSubAction(copiedOutcome, loserIndex, getLoserIndex, actionOutcomes);
        }
        
        /// <summary>
        /// Damage totals for one outcome. EvalApplyDamage writes value and the three apply flags.
        /// unmodifiedBaseDamage starts at -1 and this class never assigns it.
        /// </summary>
        [Serializable]
        public class Damage
        {
            public int value;
            public int boostedAmount;
            public int weaknessAmount;
            public int resistanceAmount;
            public int reducedAmount;
            public bool applyWeakness;
            public bool applyResistance;
            public bool applyEffectsOP;
            public bool hitWeakness;
            public bool hitResistance;
            public bool hasBonus;
            public bool hasReduction;
            public bool hasBlock;
            public int unmodifiedBaseDamage = -1;
        }

        /// <summary>
        /// Adds one ApplyDamage sub-action's damage to the outcome, but only when the outcome's
        /// target is among the hit entities; otherwise it skips ahead. It also records the targeted
        /// entity and player categories for later sub-actions.
        /// </summary>
        private static void EvalApplyDamage(ApplyDamage applyDamage, ActionOutcome curOutcome, int subActionIndex, List<ActionOutcome> actionOutcomes)
        {
            List<MatchEntity> targets = applyDamage.target.GetEntities(curOutcome.selfCard, curOutcome.stateInformation);

            // With a pending target choice, the outcome's own target card is selected if it is an
            // option. This keeps each outcome focused on damage to its own target.
            if (curOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                curOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                
                PlayerSelection prevSelection = curOutcome.stateInformation.matchOperation.GetPreviousSelection();
                if(prevSelection.variableSelection is EntitySelection entitySelection)
                {
                    // If the target is not a selectable option, this ApplyDamage adds nothing for
                    // this outcome.
                    if(!entitySelection.allOptions.Exists((ca) => ca.entityID == curOutcome.targetCard.entityID))
                    {
                        EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                        return;
                    }
                    else
                    {
                        entitySelection.selectionGroups[0].selectedOptions.Add(new(curOutcome.targetCard, curOutcome.stateInformation));
                        curOutcome.stateInformation.matchOperation.UpdateSelectionAndMarkComplete(prevSelection);
                    }
                }
            }
            else if(targets.All(x => x.entityID != curOutcome.targetCard.entityID))
            {
                // Without pending input, the same rule applies to the resolved targets: no damage
                // unless the outcome's target is among them.
                EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
                return;
            }

            // The first target's owner decides which player is recorded as targeted and which as
            // the opponent.
            if (targets.Count > 0)
            {
                List<string> entityIDs = new();
                foreach (var target in targets)
                {
                    entityIDs.Add(target.entityID);
                }

                curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntity, entityIDs);
                MatchBoard board = curOutcome.stateInformation.matchOperation.workingBoard;
                curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntityPlayer,
                    targets[0].isPlayer1 ? board.player1.entityID : board.player2.entityID);
                curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntityOpponent,
                    targets[0].isPlayer1 ? board.player2.entityID : board.player1.entityID);
            }
            
            
            int damage = 0;
            // Without selection settings, damage is the plain damageValue, or 0 if it is missing.
            if(applyDamage.damageSelectionSettings == null)
            {
                damage = applyDamage.damageValue?.GetValue(curOutcome.selfCard, curOutcome.stateInformation) ?? 0;
                if(curOutcome.stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    curOutcome.stateInformation.matchOperation.status = OperationStatus.InProgress;
                }
            }
            else
            {
                // Selection settings count damage in steps of 10. A per-target limit of -1 means
                // the total is used, so a total of 3 gives 30 and a limit of 2 gives 20.
                int maxMovablePerOpp = applyDamage.damageSelectionSettings.maxRecvDamageSingle.GetValue(curOutcome.selfCard, curOutcome.stateInformation);
                if (maxMovablePerOpp == -1)
                {
                    damage = applyDamage.damageSelectionSettings.maxMovableDamageTotal.GetValue(curOutcome.selfCard, curOutcome.stateInformation);
                }
                else
                {
                    damage = maxMovablePerOpp;
                }
                damage *= 10;
            }
            
            // A positive maxDamage caps this sub-action's amount; for example 50 with maxDamage 30
            // gives 30. Zero or less means no cap.
            if (applyDamage.maxDamage > 0)
            {
                damage = Math.Min(damage, applyDamage.maxDamage);
            }
            // Damage from several ApplyDamage sub-actions adds up, for example 20 then 30 gives
            // 50.
            curOutcome.finalDamage.value += damage;
            // The flags are ORed, so once any ApplyDamage in this branch turns one on it stays on,
            // apart from the override below.
            curOutcome.finalDamage.applyResistance |= applyDamage.applyResistanceActive;
            curOutcome.finalDamage.applyWeakness |= applyDamage.applyWeaknessActive;
            curOutcome.finalDamage.applyEffectsOP |= applyDamage.applyEffectsOpActive;

            // Active ModifyDamage effects are checked against the attacking card. An
            // IgnoreEffectsOnTarget effect that affects it clears applyEffectsOP even if an
            // ApplyDamage set it.
            var statusEffects = 
                curOutcome.stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(
                    typeof(ModifyDamage), curOutcome.selfCard, curOutcome.stateInformation);
            foreach (var effect in statusEffects)
            {
                var modifyDamage = effect.statusEffect as ModifyDamage;
                if (modifyDamage != null)
                {
                    var ents = curOutcome.selfCard;
                    if (ents != null && modifyDamage.effectTag == ModifyDamage.EffectTag.IgnoreEffectsOnTarget
                        && modifyDamage.IsTargetAffected(ents, curOutcome.stateInformation))
                    {
                        curOutcome.finalDamage.applyEffectsOP = false;
                    }
                }
            }

            EvalSubAction(curOutcome, subActionIndex + 1, false, actionOutcomes);
        }

        /// <summary>
        /// Resolves the operation's pending selection to one extreme and marks it complete. Entity
        /// selections use MaxSelection or MinSelection, text selections pick the last or first
        /// option, and any other type falls back to AISelection.
        /// </summary>
        private static void GenerateMinMaxSelectionForActionOutcome(bool maxValue, ActionOutcome actionOutcome)
        {
            // A null outcome or a missing previous selection leaves everything unchanged.
            if(actionOutcome != null)
            {
                PlayerSelection prevSelection = actionOutcome.stateInformation.matchOperation.GetPreviousSelection();
                if(prevSelection != null)
                {
                    if(prevSelection.variableSelection is EntitySelection entitySelection)
                    {
                        if (maxValue)
                        {
                            entitySelection.MaxSelection();
                        }
                        else
                        {
                            entitySelection.MinSelection();
                        }
                    }
                    else if(prevSelection.variableSelection is TextSelection textSelection)
                    {
                        if (maxValue)
                        {
                            // The last option is the max. Math.Max keeps the index at 0 when there
                            // are no options, so four options give 3 and none give 0.
                            textSelection.selectedIndex = Math.Max(0, textSelection.options.Count - 1);
                        }
                        else
                        {
                            textSelection.selectedIndex = 0;
                        }
                    }
                    else
                    {
                        // Other selection types get the AI's pick for both the max and the min
                        // branch, so the two branches may not differ; this is logged as an error.
                        prevSelection.variableSelection.AISelection(actionOutcome.stateInformation.matchOperation.workingBoard);
                        var var = maxValue ? "max" : "min";
                        PelnetorServiceLogger.Log(
                            $"Random {var} selection for Action {actionOutcome.matchAction.actionName}, unhandled selection type of {prevSelection.variableSelection.GetType()}",
                            PelnetorServiceLogger.LogLevel.ERROR);
                        PelnetorServiceLogger.Flush();
                    }
                    // Marking complete is what lets the caller set the status back to InProgress
                    // and re-run the sub-action with this selection.
                    actionOutcome.stateInformation.matchOperation.UpdateSelectionAndMarkComplete(prevSelection);
                }
            }
        }
    }
}
