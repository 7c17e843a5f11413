/*
 * Records the triggers created by a CreateTrigger action. Each AddCreateTriggerDelta call stores
 * the entity's address, the event type to trigger on and, for cards, the position the card moved
 * from, and also registers the entity as updated. Privatize later hides entries from a viewing
 * player, PrintInheritor renders the deltas as indented text, and the modification reports that it
 * cannot cause a knockout.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace MatchLogic
{
    /// <summary>
    /// Holds the updated match entities for the CreateTrigger action.
    /// </summary>
    [System.Serializable]
    public class CreateTriggerModification : ActionModification
    {
        /// <summary>
        /// One delta per AddCreateTriggerDelta call, in call order.
        /// </summary>
        [JsonProperty] public List<CreateTriggerDelta> CreateTriggerDeltas = new List<CreateTriggerDelta>();

        /// <summary>
        /// Serialization Constructor! Do NOT use this to create new Modifications!
        /// </summary>
        [JsonConstructor]
        public CreateTriggerModification() : base()
        {

        }

        public CreateTriggerModification(MatchAction modificationAction, MatchEntity modificationEntity, BoardPos modOriginPos, string actionProcessID, string subActionProcessID)
            : base(modificationAction.actionGuid, modificationEntity.entityID, actionProcessID, subActionProcessID, modOriginPos, null)
        {
        }

        [System.Serializable]
        public class CreateTriggerDelta
        {
            [JsonProperty] public CardAddress cardAddress;
            [JsonProperty, DefaultValue(MatchEventType.DuringEndTurn)] public MatchEventType triggerType;
            [JsonProperty] [DefaultValue(BoardPos.NONE)]   public BoardPos prevPos;  //Entity move pos prior to CreateTrigger

            [JsonConstructor]
            public CreateTriggerDelta() { }

            /// <summary>
            /// Only a CardEntity supplies prevPos; for any other entity it keeps the BoardPos
            /// enum's default value, which Privatize still passes to IsMovePrivate.
            /// </summary>
            public CreateTriggerDelta(MatchEntity entity, MatchEventType triggerType, StateInformation stateInformation)
            {
                cardAddress = new CardAddress(entity, stateInformation);
                this.triggerType = triggerType;

                if (entity is CardEntity cardEntity)
                {
                    prevPos = cardEntity.previousPos;
                }
            }
            /// <summary>
            /// The card is named only when its id still resolves to a CardEntity on the given
            /// board; verbose adds the raw id.
            /// </summary>
            public string Print(MatchBoard board, bool verbose)
            {
                var destroyedCardName = "";
                var card = board.GetEntityByID(cardAddress.entityID) as CardEntity;
                if (card != null)
                {
                    destroyedCardName = $"CardName: {card.cardName} ({card.cardSourceID})\n";
                }

                return destroyedCardName +
                       (verbose
                           ? $"TriggerEntityID: {cardAddress.entityID}\n" : string.Empty) +
                       $"TriggerType: {triggerType}";
            }
        }

        /// <summary>
        /// Nothing checks for repeats, so passing the same entity twice stores two deltas.
        /// </summary>
        public void AddCreateTriggerDelta(MatchEntity entity, MatchEventType triggerType, StateInformation stateInformation)
        {
            CreateTriggerDeltas.Add(new CreateTriggerDelta(entity, triggerType, stateInformation));
            AddUpdatedEntity(entity);
        }

        /// <summary>
        /// Hides, for the viewing player, each trigger entry that player may not see. A hidden
        /// entry is removed from the updated entities and its address's id is privatized through
        /// PrivatizeID.
        /// </summary>
        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            foreach (CreateTriggerDelta trigger in CreateTriggerDeltas)
            {
                // This parses as A && (B | C | D), because | binds tighter than &&. A trigger on
                // the viewer's own side is never hidden. One on the other side is hidden when its
                // move was private or when either player is in setup.
                if (MatchUtils.IsPlayer1Pos(trigger.cardAddress.pos) != isPlayer1 && (MatchUtils.IsMovePrivate(trigger.prevPos, trigger.cardAddress.pos)) | p1InSetup | p2InSetup)
                {
                    RemoveUpdatedEntity(trigger.cardAddress.entityID);
                    trigger.cardAddress.PrivatizeID();
                }
            }
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            StringBuilder builder = new StringBuilder();

            if (CreateTriggerDeltas.Count > 0)
            {
                builder.AppendLine("CreateTriggerDeltas:");
                for (int i = 0; i < CreateTriggerDeltas.Count; i++)
                {
                    builder.AppendLine("-CreateTriggerDelta " + i + "-");
                    builder.AppendLine("\t" + CreateTriggerDeltas[i].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Creating a trigger is reported as unable to cause a knockout.
        /// </summary>
        public override bool PossibleToCauseKnockoutWithModification()
        {
            return false;
        }
    }
}
