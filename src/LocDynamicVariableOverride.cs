/*
 * Holds one name and value that override a localization parameter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class LocDynamicVariableOverride
    {
        [JsonProperty] public string dynamicVariableName;
        [JsonProperty] public string value;
        
        /// <summary>
        /// Replaces every entry with this name by a single entry at the end of the list. A null or
        /// empty name leaves the list unchanged.
        /// </summary>
        public void OverrideLocParams(List<Tuple<string, string>> locParams)
        {
            if (!string.IsNullOrEmpty(dynamicVariableName))
            {
                locParams.RemoveAll(x => x.Item1 == dynamicVariableName);
                locParams.Add(new Tuple<string, string>(dynamicVariableName, value));
            }
        }
    }
}
