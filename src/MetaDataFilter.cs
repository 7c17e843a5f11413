/*
 * Entity filter that checks a comparison entity's metadata under one key, either for presence or
 * for a value equal to one computed from the self entity, then optionally inverts the outcome.
 * Serialized fields configure it, ContainedInFilter runs the test, and
 * GetEntityFiltersForConditionalParameters reports the key it reads.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class MetaDataFilter : EntityFilter
    {
        [JsonProperty, DefaultValue(MetaDataKey.GameCurrentPlayer)]
        public MetaDataKey metaDataKey;

        [JsonProperty]
        public NumberVariableTotal numberVariableTotal = new NumberVariableTotal();

        [JsonProperty]
        public StringVariableTotal stringVariableTotal = new StringVariableTotal();

        [JsonProperty, DefaultValue(FilterResult.TRUE)]
        public FilterResult requiredResult;

        /// <summary>
        /// When false, only the presence of the key is checked; when true, the stored value is
        /// compared as well.
        /// </summary>
        [JsonProperty]
        public bool checkValue;
        
        /// <summary>
        /// Chooses an equality comparison of strings through stringVariableTotal, or of integers
        /// through numberVariableTotal.
        /// </summary>
        [JsonProperty]
        public bool valueIsString;

        public override bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity selfEntity, StateInformation stateInformation)
        {
            bool hasMatch = false;
            if (!checkValue)
            {
                hasMatch = comparisonEntity.HasMetaData(metaDataKey);
            }
            else
            {
                // A missing key returns false before requiredResult is applied, so even with FALSE
                // required, a missing key fails instead of passing.
                if (!comparisonEntity.HasMetaData(metaDataKey))
                {
                    return false;
                }
                if (valueIsString)
                {
                    hasMatch = StringConditional.StringCompare(StringConditional.ConditionalType.Equal, stringVariableTotal.GetValue(selfEntity, stateInformation), comparisonEntity.GetMetaData<string>(metaDataKey));
                }
                else
                {
                    // Reads the stored value as an int and needs exact equality; for example, a
                    // computed 3 matches only a stored 3.
                    hasMatch =
                        numberVariableTotal.GetValue(selfEntity, stateInformation) ==
                        comparisonEntity.GetMetaData<int>(metaDataKey);
                }
            }
            
            switch (requiredResult)
            {
                case FilterResult.TRUE:
                    return hasMatch;
                // Every value other than TRUE, FALSE included, inverts the match.
                default:
                    return !hasMatch;
            }
        }

        public override void GetEntityFiltersForConditionalParameters(ConditionParameters result)
        {
            // Records in result.parameterMetaDataFilters the key this filter reads.
            result.parameterMetaDataFilters.Add(metaDataKey);
        }

        public enum FilterResult
        {
            TRUE = 0,
            FALSE = 1,
        }
    }
}
