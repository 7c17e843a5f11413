/*
 * Collects, as sets, the card formats, energy types, properties, stages, positions, categories,
 * filter and conditional types, metadata keys and card and user fields that a condition refers to.
 * One instance is returned by EntityGrouping.GetConditionParameters, handed to each EntityFilter
 * and to PopulateConditionalsForParameters, and stored in DamageTerm.parameters. Adding a value
 * twice keeps one copy, so parameterUsePrevious holds at most true and false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class ConditionParameters
    {

        public HashSet<CardFormat> parameterFormats = new HashSet<CardFormat>();
        public HashSet<EnergyType> parameterTypes = new HashSet<EnergyType>();
        public HashSet<CardProperty> parameterProperties = new HashSet<CardProperty>();
        public HashSet<CardStage> parameterStages = new HashSet<CardStage>();
        public HashSet<EntityPosition> parameterPositions = new HashSet<EntityPosition>();
        public HashSet<EntityCategory > parameterCategories = new HashSet<EntityCategory>();
        public HashSet<CardFilter.CardFilterType> parameterCardFilters = new HashSet<CardFilter.CardFilterType>();
        public HashSet<CardConditional.ConditionalType> parameterConditionals = new HashSet<CardConditional.ConditionalType>();
        public HashSet<MetaDataKey> parameterMetaDataFilters = new HashSet<MetaDataKey>();
        public HashSet<bool> parameterUsePrevious = new HashSet<bool>();
        public HashSet<CardDataNumber.CardField > parameterCardField = new HashSet<CardDataNumber.CardField>();
        public HashSet<CardCountVariable.UniqueCardData> parameterUniqueCardData = new HashSet<CardCountVariable.UniqueCardData>();
        public HashSet<UserDataNumber.UserField> parameterUserFields = new HashSet<UserDataNumber.UserField>();
        public bool isHeadsCount = false;
    }
}
