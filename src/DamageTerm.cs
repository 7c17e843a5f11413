/*
 * Records one damage contribution, with source card, action, type, format, amount and count, plus
 * the IDs of entities that received interim damage deltas. The full constructor sets every field
 * except parameters, while the parameterless one leaves fields at their initializers for JSON.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class DamageTerm
    {
        public string cardEntityID;
        public string actionSourceID;
        public ActionType actionType;
        public CardFormat cardFormat;
        public int damage;
        public int count;

        public string influencingType;
        public ConditionParameters parameters = new ConditionParameters();

        // Interim Operation Deltas
        public List<string> appliedDamageDeltaEntityIds = new List<string>();

        public DamageTerm(string cardEntityID, string actionSourceID, ActionType actionType, CardFormat cardFormat, 
            int damage, int count, System.Type influencingType, List<string>  appliedDamageDeltaEntityIds)
        {
            this.cardEntityID = cardEntityID;
            this.actionSourceID = actionSourceID;
            this.actionType = actionType;
            this.cardFormat = cardFormat;
            this.damage = damage;
            this.count = count;
            // Stores the type's full name as a string, not the Type itself; a null type here
            // throws.
            this.influencingType = influencingType.ToString();
            // Keeps the caller's list by reference, replacing the empty list from the initializer,
            // so later changes to that list show here.
            this.appliedDamageDeltaEntityIds = appliedDamageDeltaEntityIds;
        }

        // for json
        public DamageTerm()
        {
        }
    }
}
