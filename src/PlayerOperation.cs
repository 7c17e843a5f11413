/*
 * Describes one action a player requests in a match: its type, origin and target entity, target
 * position, action GUID, match and account. Its fields are readonly and are set by the
 * constructors. The full constructor chains to the parameterless one, so every instance starts
 * with a new random GUID as its operation ID.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public sealed class PlayerOperation
    {
        [JsonProperty] public readonly string operationID;
        [JsonProperty] public readonly string matchID = "";
        [JsonProperty] [DefaultValue(OperationType.Place)] public readonly OperationType operationType;
        [JsonProperty] public readonly string originEntityID = "";
        [JsonProperty] public readonly string actionGuid = "";
        [JsonProperty] public readonly string targetID = "";
        [JsonProperty] [DefaultValue(BoardPos.Player1Hand)] public readonly BoardPos targetPos;
        [JsonProperty] public readonly string accountID = "";

        [JsonConstructor]
        public PlayerOperation()
        {
            operationID = Guid.NewGuid().ToString();
        }

        public PlayerOperation(OperationType operationType, string matchID, string originEntityID, string actionGuid,
            string targetID,
            BoardPos targetPos, string accountID) : this()
        {
            this.operationType = operationType;
            this.matchID = matchID;
            this.originEntityID = originEntityID;
            this.actionGuid = actionGuid;
            this.targetID = targetID;
            this.targetPos = targetPos;
            this.accountID = accountID;
        }

        public string Print()
        {
            return "PlayerOperation:\n" +
                   "OperationID:" + operationID + "\n" +
                   "PlayerID:" + accountID + "\n" +
                   "MatchID:" + matchID + "\n" +
                   $"OperationType:{operationType}\n";
        }

        public string Metadata()
        {
            // A compact key:value summary, for example operationType:Place,targetPos:Player1Hand.
            return $"operationType:{operationType},targetPos:{targetPos}";
        }

        public string PrintBreadcrumb()
        {
            // Returns a format template rather than finished text. The doubled braces in these
            // interpolated strings produce literal {0} and {1}, which the caller fills later.
            // Evolve reverses the order: formatting with A and B gives "Card B evolved into A."
            switch (operationType)
            {
                case OperationType.Use:
                    return $"Card {{0}} played.";
                case OperationType.Place:
                    return $"Card {{0}} placed at {targetPos}.";
                case OperationType.Attach:
                    return $"Card {{0}} attached to {{1}}.";
                case OperationType.Evolve:
                    return $"Card {{1}} evolved into {{0}}.";
                case OperationType.End:
                    return $"Turn ended.";
                case OperationType.EndTurnTimeout:
                    return $"Turn ended via timeout.";
                case OperationType.Retreat:
                    return $"Card {{0}} retreated.";
                default:
                    // Any other type falls back to naming the type and the target position.
                    return $"{"PlayerOperation"} {operationType} invoked on {targetPos}";
            }
        }
    }
}
