/*
 * Builds localization parameters as key/value tuples, pairing a fixed loc id with a value read
 * from an action, sub-action or entity.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class VariableSelectionLocParameterProvider
    {
        /// <summary>
        /// Keys for the localization parameters; each getter below pairs one of these keys with its
        /// value.
        /// </summary>
        public const string actionGuidLocId = "action_guid";
        public const string actionSourceIdLocId = "action_sourceID";
        public const string actionNameLocId = "action_name";
        public const string actionCardGuidLocId = "action_card_guid";

        public Tuple<string, string> GetActionGuidParam(QueuedAction action)
        {
            // A null action or a null id both give an empty string, so the tuple's value is never
            // null.
            return new Tuple<string, string>(actionGuidLocId, action?.actionReferenceId ?? "");
        }

        public Tuple<string, string> GetActionSourceIdParam(MatchAction action)
        {
            return new Tuple<string, string>(actionSourceIdLocId, action?.actionSourceID ?? "");
        }

        public Tuple<string, string> GetActionNameParam(MatchAction action)
        {
            return new Tuple<string, string>(actionNameLocId, action?.actionName ?? "");
        }

        public List<Tuple<string, string>> GetSubActionLocParams(SubAction subAction)
        {
            // A null sub-action, or a null list from it, gives a new empty list, so callers never
            // receive null.
            return subAction?.GetLocParams() ?? new List<Tuple<string, string>>();
        }

        public Tuple<string, string> GetActionCardGuidParam(MatchEntity entity)
        {
            return new Tuple<string, string>(actionCardGuidLocId, entity?.entityID ?? "");
        }
    }
}
