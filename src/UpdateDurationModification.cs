/*
 * Records, for each entity, the metadata keys removed when durations are updated. SetUpdatedDeltas
 * merges new keys into the delta that already exists for an entity ID, or creates one and
 * registers the entity as updated. Privatize hides the entity ID of each delta the viewing player
 * should not see. The modification reports that it can never cause a knockout.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;

namespace MatchLogic
{
    [System.Serializable]
    public class UpdateDurationModification : ActionModification
    {
        [JsonConstructor]
        public UpdateDurationModification() { }
        public UpdateDurationModification(MatchAction modificationAction, MatchEntity modificationOrigin,  string actionProcessID, string subActionProcessID)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
        {
        }
        /// <summary>
        /// An entry is hidden when its card is in deck or prize and not revealed. It is also hidden
        /// when the card is on the other player's side and either in hand or during either player's
        /// setup. For example, player 1 viewing a card in player 2's hand sees it hidden. Hidden
        /// entries keep their key lists and lose only their entity ID.
        /// </summary>
        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            foreach (UpdateDurationsDelta updateDurationsDelta in updateDurationsDeltas)
            {
                if ((MatchUtils.IsPrizeOrDeck(updateDurationsDelta.cardAddress.pos) && !updateDurationsDelta.isRevealed) ||
                    (MatchUtils.IsPlayer1Pos(updateDurationsDelta.cardAddress.pos) != isPlayer1 && (MatchUtils.IsHand(updateDurationsDelta.cardAddress.pos) || p1InSetup || p2InSetup)))
                {
                    this.RemoveUpdatedEntity(updateDurationsDelta.cardAddress.entityID);
                    updateDurationsDelta.cardAddress.PrivatizeID();
                }
            }
        }

        /// <summary>
        /// A repeated entity ID appends keys without removing duplicates. The address and revealed
        /// state keep the values from the first call.
        /// </summary>
        public void SetUpdatedDeltas(Dictionary<MatchEntity, List<MetaDataKey>> updatedMetaKeys, StateInformation stateInformation)
        {
            foreach(var entity in updatedMetaKeys.Keys)
            {
                UpdateDurationsDelta existingUpdateDuration = this.updateDurationsDeltas.FirstOrDefault(X => X.cardAddress.entityID == entity.entityID);
                if (existingUpdateDuration == null)
                {
                    existingUpdateDuration = new UpdateDurationModification.UpdateDurationsDelta();
                    // The address reflects the entity's position at the moment of this call.
                    existingUpdateDuration.cardAddress = new CardAddress(entity, stateInformation);
                    this.AddUpdatedEntity(entity);

                    existingUpdateDuration.removedMetaDataKeys.AddRange(updatedMetaKeys[entity]);
                    existingUpdateDuration.isRevealed = entity.HasMetaData(MetaDataKey.CardIsRevealed);
                    this.updateDurationsDeltas.Add(existingUpdateDuration);
                }
                else
                {
                    existingUpdateDuration.removedMetaDataKeys.AddRange(updatedMetaKeys[entity]);
                }
            }
        }

        [System.Serializable]
        public class UpdateDurationsDelta
        {
            public UpdateDurationsDelta() { }
            [JsonProperty]
            public CardAddress cardAddress;
            [JsonProperty]
            public List<MetaDataKey> removedMetaDataKeys = new List<MetaDataKey>();

            [JsonProperty]
            public bool isRevealed;

            public string Print(MatchBoard board)
            {

                StringBuilder printString = new StringBuilder();

                CardEntity entityCard = board.GetEntityByID(this.cardAddress.entityID) as CardEntity;
                if (entityCard != null)
                {
                    printString.AppendLine("CardName: " + entityCard.cardName + " (" + entityCard.cardSourceID + ")");
                }

                printString.AppendLine("EntityID: " + this.cardAddress.entityID);
                if (this.removedMetaDataKeys.Count > 0)
                {
                    printString.AppendLine("removedMetaDataKeys:");
                    for (int j = 0; j < this.removedMetaDataKeys.Count; j++)
                    {
                        printString.AppendLine("-RemovedMetaDataKeys " + j + "-");
                        printString.AppendLine(string.Format("\tMetaDataKey: {0}", this.removedMetaDataKeys[j]));
                    }

                }


                return printString.ToString();
            }
        }

        [JsonProperty]
        public List<UpdateDurationsDelta> updateDurationsDeltas = new List<UpdateDurationsDelta>();

        /// <summary>
        /// Verbose output lists every delta with its keys; otherwise only the count is printed.
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {

            StringBuilder printString = new StringBuilder();
            if (verbose)
            {

                if (this.updateDurationsDeltas.Count > 0)
                {
                    printString.AppendLine("UpdateDurationsDeltas:");
                    for (int j = 0; j < this.updateDurationsDeltas.Count; j++)
                    {
                        printString.AppendLine("-UpdateDurationsDelta " + j + "-");
                        printString.AppendLine("\t" + this.updateDurationsDeltas[j].Print(board).Trim().Replace("\n", "\n\t"));
                    }

                }

            }
            else
            {
                printString.AppendLine("-" + this.updateDurationsDeltas.Count + " Total UpdateDurationsDeltas-");
            }


            return printString.ToString();
        }

        public override bool PossibleToCauseKnockoutWithModification()
        {
            return false;
        }
    }
}
