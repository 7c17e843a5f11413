/*
 * Records heals as a list of per-card deltas holding the card's address, the heal amount and the
 * resulting DC. Each AddHealedCard call appends a delta, registers the card as updated and adds
 * the total healed to the card's own total and to the DamageHealed battle flag. PrintInheritor
 * renders the deltas as indented text for debugging.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class HealModification : ActionModification
    {
        [Serializable]
        public class HealDelta
        {
            [JsonProperty]
            public CardAddress cardAddress;

            [JsonProperty]
            public int healAmount;

            [JsonProperty]
            public int resultingDC;

            public string Print(MatchBoard board, bool verbose)
            {
                string returnString = "";

                if (board.GetEntityByID(this.cardAddress.entityID) is CardEntity card)
                {
                    returnString = "CardName: " + card.cardName + " (" + card.cardSourceID + ")" + "\n";
                }

                // Without a matching card on the board the text begins at the EntityID line in
                // verbose mode, or at HealAmount otherwise.
                return returnString + (verbose ? ("EntityID: " + this.cardAddress.entityID + "\n") : string.Empty) + $"HealAmount: {this.healAmount}" + "\n" + $"ResultingDC: {this.resultingDC}";
            }
        }

        [JsonProperty]
        public List<HealDelta> appliedHealDeltas = new List<HealDelta>();

        /// <summary>
        /// Set to true by the working constructor; a deserialised instance takes the JSON value,
        /// which stays false when the property is absent.
        /// </summary>
        [JsonProperty]
        public bool isFinal;

        [JsonConstructor]
        public HealModification()
        {
        }

        public HealModification(MatchAction modificationAction, MatchEntity modificationOrigin, string actionProcessID, string subActionProcessID) : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
            isFinal = true;
        }

        /// <summary>
        /// healAmount is recorded in the delta while totalHealed drives the battle flags, and the
        /// two are passed separately, so they need not match.
        /// </summary>
        public void AddHealedCard(CardEntity cardEntity, StateInformation stateInformation, int healAmount, int totalHealed, int finalDC)
        {
            appliedHealDeltas.Add(new HealDelta() { cardAddress = new CardAddress(cardEntity, stateInformation), healAmount = healAmount, resultingDC = finalDC });
            AddUpdatedEntity(cardEntity);

            UpdateMatchBattleFlags(cardEntity, stateInformation, totalHealed);
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            StringBuilder printBuilder = new StringBuilder();

            // IsFinal is printed in verbose mode or whenever it is true.
            if (verbose || isFinal)
            {
                printBuilder.AppendLine($"IsFinal: {this.isFinal}");
            }

            if (appliedHealDeltas.Count > 0)
            {
                printBuilder.AppendLine("AppliedHealDeltas:");

                for (var i = 0; i < appliedHealDeltas.Count; i++)
                {
                    printBuilder.AppendLine("-AppliedHealDelta " + i + "-");
                    printBuilder.AppendLine("\t" + appliedHealDeltas[i].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }

            return printBuilder.ToString();
        }
        
        private void UpdateMatchBattleFlags(CardEntity cardEntity, StateInformation stateInformation, int totalHealed)
        {
            // The card's own running total grows by totalHealed, and MatchUtils then applies the
            // same amount to the DamageHealed flag.
            cardEntity.IncrementMatchData(MatchBattleFlag.CardEntityTotalDamageHealed, totalHealed);
            
            MatchUtils.UpdateMatchBattleFlag(cardEntity, stateInformation, MatchBattleFlag.DamageHealed, totalHealed);
        }
    }
}
