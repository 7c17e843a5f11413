/*
 * Records knocked-out entities as a list of address deltas, each also registered as an updated
 * entity, and prints them for debugging. AddKnockOutDelta accepts any MatchEntity, while Print
 * names the entity only when the board resolves it to a CardEntity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class KnockOutModification : ActionModification
    {
        [Serializable]
        public class KnockOutDelta
        {
            [JsonProperty]
            public CardAddress cardAddress;


            public string Print(MatchBoard board, bool verbose)
            {
                string returnString = "";

                // When the ID no longer resolves to a CardEntity, verbose output starts with a
                // newline that PrintInheritor's Trim removes, and non-verbose output is empty.
                if (board.GetEntityByID(this.cardAddress.entityID) is CardEntity card)
                {
                    returnString = "CardName: " + card.cardName + " (" + card.cardSourceID + ")";
                }

                return returnString + (verbose ? ("\nEntityID: " + this.cardAddress.entityID) : string.Empty);
            }
        }

        [JsonProperty]
        public List<KnockOutDelta> knockOutDeltas = new List<KnockOutDelta>();

        [JsonConstructor]
        public KnockOutModification()
        {
        }

        public KnockOutModification(MatchAction modificationAction, MatchEntity modificationEntity, string actionProcessID, string subActionProcessID) :
            base(modificationAction.actionGuid, modificationEntity.entityID, actionProcessID, subActionProcessID)
        {
        }

        public void AddKnockOutDelta(MatchEntity entity, StateInformation stateInformation)
        {
            // No duplicate check is made, so recording the same entity twice adds two deltas.
            knockOutDeltas.Add(new KnockOutDelta() { cardAddress = new CardAddress(entity, stateInformation) });
            AddUpdatedEntity(entity);
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            StringBuilder printBuilder = new StringBuilder();

            if (knockOutDeltas.Count > 0)
            {
                printBuilder.AppendLine("KnockOutDeltas:");

                for (var i = 0; i < knockOutDeltas.Count; i++)
                {
                    printBuilder.AppendLine("-KnockOutDelta " + i + "-");
                    // Trim drops the outer whitespace and each inner newline gets a tab, so a
                    // delta's lines sit indented under its numbered header.
                    printBuilder.AppendLine("\t" + knockOutDeltas[i].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }

            return printBuilder.ToString();
        }
    }
}
