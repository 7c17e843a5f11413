/*
 * Records changes to damage counters on card entities for one action, keeping the previous and new
 * count for each, and can credit the damage to match statistics. AddModifiedCard appends a
 * ModifiedDCEntity and registers the card as updated; when the change is flagged as new damage it
 * also updates the attacker's and receiver's statistics, using the origin entity looked up by the
 * base class's actionOriginEntityID. PrintInheritor renders the entries as indented blocks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class MoveDCModification : ActionModification
    {
        [JsonProperty]
        public List<ModifiedDCEntity> modifiedDCEntities = new List<ModifiedDCEntity>();

        /// <summary>
        /// Starts as true, so a modification built by the parameterless constructor, or
        /// deserialized without this property, counts as final.
        /// </summary>
        [JsonProperty]
        public bool isFinal { get; private set; } = true;

        [JsonProperty]
        public bool dragUpdate;

        [JsonConstructor]
        public MoveDCModification()
        {
        }

        public MoveDCModification(MatchAction modificationAction, MatchEntity modificationOrigin,
            string actionProcessID, string subActionProcessID, bool isFinal = true)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID,
                BoardPos.NONE, null)
        {
            this.isFinal = isFinal;
        }

        /// <summary>
        /// newDC - previousDC is passed on as the number of new counters; for example, going from 2
        /// to 5 counters credits 3.
        /// </summary>
        public void AddModifiedCard(CardEntity cardEntity, StateInformation stateInformation, int previousDC, int newDC,
            bool newDamage = false)
        {
            modifiedDCEntities.Add(new ModifiedDCEntity(cardEntity, stateInformation, previousDC, newDC));
            AddUpdatedEntity(cardEntity);

            if (newDamage)
            {
                UpdateMatchBattleFlags(cardEntity, stateInformation.matchOperation.workingBoard.GetEntityByID(actionOriginEntityID), stateInformation, newDC - previousDC);
            }
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            var sb = new System.Text.StringBuilder();
            if (modifiedDCEntities.Count > 0)
            {
                sb.AppendLine("ModifiedDCEntities:");
                for (var index = 0; index < modifiedDCEntities.Count; index++)
                {
                    sb.AppendLine("-ModifiedDCEntity " + index + "-");
                    sb.AppendLine("\t" + modifiedDCEntities[index].Print(board, verbose).Trim()
                                      .Replace("\n", "\n\t"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Damage between entities on the same side is never counted. Counter totals are converted
        /// once through ConvertDCToDamage: DamageDealtCounters receives the raw counter count,
        /// while the other flags receive the converted damage. An origin that is not a CardEntity
        /// gets no CardEntityTotalDamageDone, but it still gets the two player-level flags.
        /// </summary>
        private void UpdateMatchBattleFlags(CardEntity recvCard, MatchEntity originEntity, StateInformation stateInformation, int damageCounters)
        {
            if (originEntity.isPlayer1 == recvCard.isPlayer1)
            {
                return;
            }

            var damage = MatchUtils.ConvertDCToDamage(damageCounters);
            if (originEntity is CardEntity cardOrigin)
            {
                cardOrigin.IncrementMatchData(MatchBattleFlag.CardEntityTotalDamageDone, damage);
            }
            recvCard.IncrementMatchData(MatchBattleFlag.CardEntityTotalDamageReceived, damage);
            MatchUtils.UpdateMatchBattleFlag(recvCard, stateInformation, MatchBattleFlag.DamageReceived, damage);
            MatchUtils.UpdateMatchBattleFlag(originEntity, stateInformation, MatchBattleFlag.DamageDealtCounters, damageCounters);
            MatchUtils.UpdateMatchBattleFlag(originEntity, stateInformation, MatchBattleFlag.TotalDamage, damage);
        }

        #region Modified Entities

        [System.Serializable]
        public class ModifiedDCEntity
        {
            [JsonProperty]
            public CardAddress cardAddress;
            [JsonProperty]
            public int previousDC;
            [JsonProperty]
            public int newDC;

            [JsonConstructor]
            public ModifiedDCEntity()
            {
            }

            /// <summary>
            /// The address is built from the card and the current state information at the moment
            /// the change is recorded.
            /// </summary>
            public ModifiedDCEntity(CardEntity cardEntity, StateInformation stateInformation, int previousDC,
                int newDC)
            {
                cardAddress = new CardAddress(cardEntity, stateInformation);
                this.previousDC = previousDC;
                this.newDC = newDC;
            }

            /// <summary>
            /// The ID line appears only when verbose, and the last line has no trailing newline, so
            /// the caller's indentation stays clean.
            /// </summary>
            public string Print(MatchBoard board, bool verbose)
            {
                var entity = board.GetEntityByID(cardAddress.entityID);
                var cardName = "";
                if (entity is CardEntity castedEntity)
                {
                    cardName = "CardName: " + castedEntity.cardName + " (" + castedEntity.cardSourceID + ")\n";
                }

                return cardName +
                       (verbose ? "EntityID: " + cardAddress.entityID + "\n" : string.Empty) +
                       $"PreviousDC: {previousDC}\n" +
                       $"NewDC: {newDC}";
            }
        }

        #endregion
    }
}
