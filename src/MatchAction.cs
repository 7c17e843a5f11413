/*
 * Base for serializable match actions, holding shared data such as IDs, priority, conditions and
 * sub-actions. Subclasses supply IsValidAction, and IsValid wraps it by first rejecting
 * card-entity actions while the game is not active unless worksInSetup is set. CanCauseSelfLoss
 * simulates this action on a board and reports whether any resulting state shows the owner losing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public abstract class MatchAction : IAction
    {
        [JsonProperty] public string actionGuid = "";
        [JsonProperty] public string actionSourceID = "";
        [JsonProperty] public List<ActionProperties> actionProperties = new List<ActionProperties>();
        [JsonProperty] public byte priority;
        [JsonProperty] public string actionName = "";
        [JsonProperty] public List<ConditionalVariable> conditions = new List<ConditionalVariable>();
        [JsonProperty] public List<SubAction> subActions = new List<SubAction>();
        [JsonProperty] public bool worksInSetup;
        [JsonProperty] public bool worksOnGameFirstTurn;
        [JsonProperty] public bool hideIfConditionsNotMet;
        [JsonProperty]
        public string Notes { get; set; } = "";
        [JsonProperty]
        [DefaultValue(ActionType.Trainer)] public ActionType actionType;

        [JsonProperty]
        [DefaultValue(false)] public bool suppressUITriggerWhenActionStarts;

        [JsonConstructor]
        protected MatchAction()
        {
        }

        // To be overwritten by the subclass to determine relevant properties
        public abstract bool IsValidAction(MatchEntity selfEntity, StateInformation stateInformation);


        /// <summary>
        /// Only card entities are held to the setup rule; other entity kinds go straight to the
        /// subclass check.
        /// </summary>
        public bool IsValid(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // no moves during setup unless permitted
            if (selfEntity is CardEntity && !stateInformation.isGameActive && !worksInSetup)
            {
                return false;
            }

            return IsValidAction(selfEntity, stateInformation);
        }

        public string GetName()
        {
            return actionName;
        }

        public string GetActionGUID()
        {
            return actionGuid;
        }

        public string GetActionSourceID()
        {
            return actionSourceID;
        }

        public ActionType GetActionType()
        {
            return actionType;
        }

        public bool GetWorksInSetup()
        {
            return worksInSetup;
        }
        
        public bool CanCauseSelfLoss(MatchBoard matchBoard, CardEntity ownerEntity)
        {
            var operationSimulator = new OperationSimulator();
            var boardStates = new List<MatchBoard>();

            // Simulates twice, with the final argument 0 and then 1, and pools both sets of board
            // states before checking them.
            boardStates.AddRange(operationSimulator.SimulateMatchActionToProducePotentialBoardStates(matchBoard,
                ownerEntity, this, 0));

            boardStates.AddRange(operationSimulator.SimulateMatchActionToProducePotentialBoardStates(matchBoard,
                ownerEntity, this, 1));

            // True if any single pooled board state has the owner's side losing.
            return operationSimulator.DidThePlayerLoseInAnyOfTheseBoardStates(boardStates, ownerEntity.isPlayer1);
        }
    }
}
