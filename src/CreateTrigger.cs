using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// A SubAction that creates a trigger for an entity.
    /// It can call any number of events on a target, at any point.
    /// </summary>
    [Serializable]
    public class CreateTrigger : SubAction
    {
        ///<summary>
        ///This is the event type that will be queued after this action finishes.
        ///See the EvenType enum for a description of available types
        ///</summary>
        [JsonProperty] [DefaultValue(MatchEventType.DuringEndTurn)]
        public MatchEventType eventType;

        ///<summary>
        ///The target entity of the action.
        ///This is the entity that will get queued after this subaction.
        ///</summary>
        [JsonProperty]
        public EntityGrouping triggerTarget = new EntityGrouping();

        /// <summary>
        /// Whether or not to insert the triggerTarget trigger on the front or back of the current queue. default = true (front of queue).
        /// </summary>
        [JsonProperty]
        public bool toFront = true;

        /// <summary>
        /// whether or not to immediately insert all events of the trigger below this subaction (as if they'd just started their turn)
        /// </summary>
        [JsonProperty]
        public bool insertEvents;

        /// <summary>
        /// Adds the current targeted events to the front of the event queue as 'interruptingActions' 
        /// (that's to say that they'll skip the queue and resolve before other effects continue processing)
        /// </summary>
        [JsonProperty]
        public bool triggerAsInterrupt;

        [JsonConstructor]
        public CreateTrigger()
        {
        }
        
        /// <summary>
        /// Adds a trigger to a target entity.
        /// </summary>
        /// <param name="parentAction">Where the action stemmed from</param>
        /// <param name="selfEntity">Default target to send the trigger to.</param>
        /// <param name="stateInformation"> State at the time of the action. </param>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            var trigEntities = triggerTarget.GetEntities(selfEntity, stateInformation);
            // Target selection can ask for input; returning false lets the subaction run again
            // once it is resolved.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;
            
            // An empty guid is used when no action is selected.
            string actionGuid = stateInformation.matchOperation.operationSelectedAction?.actionGuid ?? "";
            string subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            CreateTriggerModification modification = new CreateTriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, actionGuid, subActionProcessID);
            
            foreach (var entity in trigEntities)
            {
                // Triggering the card effect processing step here allows us to guarantee the order of effects in relation to other subactions on a card and it just works better.
                if (triggerAsInterrupt)
                {
                    // Interrupting actions are processed right away, one target at a time, in
                    // target order, rather than being queued.
                    var interrupter = new ActionInterrupter();
                    var actions = interrupter.GetTriggeredActionsTriggeredByEvent(stateInformation.matchOperation,  new MatchEvent(eventType, entity, stateInformation.matchOperation.operationPlayer, null, BoardPos.NONE, actionGuid));
                    interrupter.ProcessInterruptingActions(actions, stateInformation.matchOperation);
                }
                else
                {
                    // With toFront, each later target goes ahead of the earlier ones, so the queue
                    // order is the reverse of the target order.
                    stateInformation.matchOperation.QueueEvent(eventType, entity, actionGuid, toFront);
                }

                // Every target is recorded in the one modification, whichever path it took, and
                // the modification is added once after the loop.
                modification.AddCreateTriggerDelta(entity, eventType, stateInformation);
            }
            stateInformation.matchOperation.AddModification(modification);

            return true;
        }

        internal override List<Tuple<string,string>> GetLocParams()
        {
            return new List<Tuple<string,string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.CreateTrigger;
        }
    }
}
