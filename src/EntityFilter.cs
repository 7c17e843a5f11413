/*
 * Base class shared by the entity filters. It holds the serialized flags and provides FilterList,
 * which marks each entity as the EntityFilterCard category, asks the subclass's ContainedInFilter,
 * and keeps or drops the entity.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public abstract class EntityFilter
    {
        [JsonProperty]
        public bool notFilter = false;

        [JsonProperty]
        public bool filterByParentInsteadOfAttachment;

        [JsonProperty]
        public string notes = "";
        
        [JsonProperty]
        public string editorSettings = "";

        public enum EntityFilterType
        {
            NONE = 0,
            Conditional = 6,
            StatusEffect = 7,
            Action = 9,
            CardDetails = 10,
            MetaData = 11,
            Attached = 12,
        }
        
        [JsonConstructor]
        public EntityFilter()
        {
            
        }

        /// <summary>
        /// The base implementation throws, so every filter passed to FilterList must override this
        /// method.
        /// </summary>
        public virtual bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity selfEntity, StateInformation stateInformation)
        {
            throw new System.NotImplementedException();
        }

        public void FilterList(ref List<MatchEntity> entities, MatchEntity selfEntity, StateInformation stateInformation)
        {
            List<MatchEntity> filteredEntities = new List<MatchEntity>(entities.Count);
            foreach (var entity in entities)
            {
                stateInformation.SetEntityCategory(EntityCategory.EntityFilterCard, entity);
                MatchEntity effectiveEntity = entity;
                // When filterByParentInsteadOfAttachment is set, an attached card is tested
                // through its parent entity, but the attached card itself is what gets kept.
                if (filterByParentInsteadOfAttachment && entity is CardEntity ce && !string.IsNullOrEmpty(ce.currentParentEntityID))
                {
                    effectiveEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(ce.currentParentEntityID);
                }
                bool containedInFilter = ContainedInFilter(effectiveEntity, selfEntity, stateInformation);
                // notFilter inverts the answer; for example, a card the subclass accepts is
                // dropped when notFilter is true, and a rejected card is kept.
                if (containedInFilter && !notFilter || (!containedInFilter && notFilter))
                {
                    filteredEntities.Add(entity);
                }
            }
            // The category is cleared only after the loop. The caller's variable then points to a
            // new list, so any other reference to the old list still sees every entity.
            stateInformation.ClearEntityCategory(EntityCategory.EntityFilterCard);
            entities = filteredEntities;
        }

        public virtual void GetEntityFiltersForConditionalParameters(ConditionParameters result)
        {
        }
    }
}
