/*
 * Joins a list of string variables into one string of bracketed entries, each followed by a
 * semicolon, e.g. "[A];[REMOVED_OPTION];" when the second entry's conditions fail.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MatchLogic
{
    public class StringListTotal : StringVariableTotal
    {
        [JsonProperty]
        public List<StringVariable> stringVariables = new List<StringVariable>();

        public override string GetValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            string result = string.Empty;
            // A null list gives an empty string.
            if (stringVariables == null)
            {
                return result;
            }
            foreach (StringVariable stringVariable in stringVariables)
            {
                // Null entries are skipped and leave no placeholder.
                if (stringVariable != null)
                {
                    // An entry whose conditions fail keeps its slot as a placeholder and is not
                    // evaluated; a null value becomes "[]".
                    if (MatchUtils.AnyConditionalVariablesFailed(selfEntity,stateInformation, stringVariable.conditions))
                    {
                        result += "[REMOVED_OPTION];";
                    }
                    else
                    {
                        string stringValue = stringVariable.GetValue(selfEntity, stateInformation) ?? string.Empty;
                        result += $"[{stringValue}];";
                    }
                }
            }
            return result;
        }
    }
}
