/*
 * One named localization parameter whose name is fixed and whose value can be replaced or
 * extended; HasValue treats a null value and an empty one alike.
 */
using System;

namespace MatchLogic
{
    public class LocParameter
    {
        public string ParameterName { get; }
        
        public string ParameterValue { get; private set; }

        public LocParameter(string parameterName, string parameterValue)
        {
            ParameterName = parameterName;
            ParameterValue = parameterValue;
        }

        public void SetValue(string newValue)
        {
            ParameterValue = newValue;
        }

        public void AppendValue(string valueToAppend)
        {
            // String concatenation treats a null value as empty, so a null value followed by "x"
            // gives "x".
            ParameterValue += valueToAppend;
        }

        public bool HasValue()
        {
            return !String.IsNullOrEmpty(ParameterValue);
        }

        public Tuple<string, string> GetParameterAsTuple()
        {
            return new Tuple<string, string>(ParameterName, ParameterValue);
        }
    }
}
