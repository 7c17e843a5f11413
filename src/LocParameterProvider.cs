/*
 * Builds localization parameters as key/value tuples, taking keys from the
 * LocParameterNameProvider constants and values from actions, sub-actions, entities and entity
 * selections. Overloads that take an object read one member from it, use an empty string when the
 * object or member is null, and then delegate to the string overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class LocParameterProvider
    {
        public Tuple<string, string> GetActionGuidParam(MatchAction action)
        {
            return new Tuple<string, string>(LocParameterNameProvider.ActionGuidLocParamId, action?.actionGuid ?? "");
        }
        
        public Tuple<string, string> GetActionSourceIdParam(MatchAction action)
        {
            return GetActionSourceIdParam(action?.actionSourceID ?? "");
        }
        
        public Tuple<string, string> GetActionSourceIdParam(string actionSourceId)
        {
            return new Tuple<string, string>(LocParameterNameProvider.ActionSourceIdLocParamId, actionSourceId);
        }
        
        public Tuple<string, string> GetActionNameParam(MatchAction action)
        {
            return new Tuple<string, string>(LocParameterNameProvider.ActionNameLocParamId, action?.actionName ?? "");
        }

        /// <summary>
        /// A null sub-action yields a new empty list rather than null, so callers can iterate over
        /// or add to the result directly.
        /// </summary>
        public List<Tuple<string, string>> GetSubActionLocParams(SubAction subAction)
        {
            return subAction?.GetLocParams() ?? new List<Tuple<string, string>>();
        }
        
        public Tuple<string, string> GetActionCardGuidParam(MatchEntity entity)
        {
            return GetActionCardGuidParam(entity?.entityID ?? "");
        }

        public Tuple<string, string> GetActionCardGuidParam(string entityId)
        {
            return new Tuple<string, string>(LocParameterNameProvider.ActionCardGuidLocParamId, entityId);
        }

        /// <summary>
        /// Only the first entity of the unique selection is examined. The parameter is produced
        /// only when that entity is a CardEntity. Otherwise, including when the selection is null
        /// or the result is empty, locParam stays null and false is returned.
        /// </summary>
        public bool TryGetSelectedCardSourceIdParam(EntitySelection entitySelection, List<MatchEntity> allEntities, out Tuple<string, string> locParam)
        {
            locParam = null;
            var selectedEntity = entitySelection?.GetUniqueSelection(allEntities).FirstOrDefault();
            if (selectedEntity is CardEntity cardEntity)
            {
                locParam = new Tuple<string, string>(LocParameterNameProvider.SelectedCardSourceIdParamId,
                    cardEntity.cardSourceID);
                return true;
            }

            return false;
        }
    }
}
