/*
 * Ordered list of LocParameter objects addressed by name. Add-or-update replaces a value,
 * add-or-append extends it, and both create the parameter when the name is new. Lookup is a linear
 * scan, and through these methods each name is stored only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class LocParameterCollection
    {
        public IEnumerable<LocParameter> LocParameters => _locParameters;

        private readonly List<LocParameter> _locParameters = new List<LocParameter>();
        
        public void AddOrUpdateParameter(string paramName, string newValue)
        {
            if (TryGetExistingParameterWithName(paramName, out var existingParameter))
            {
                existingParameter.SetValue(newValue);
            }
            else
            {
                AddLocParameter(paramName, newValue);
            }
        }

        public void AddOrAppendToParameter(string paramName, string valueToAppend)
        {
            // Builds a value across calls; for example, appending "a" and then "b" under one name
            // gives "ab".
            if (TryGetExistingParameterWithName(paramName, out var existingParameter))
            {
                existingParameter.AppendValue(valueToAppend);
            }
            else
            {
                AddLocParameter(paramName, valueToAppend);
            }
        }

        public bool HasParameter(string paramName)
        {
            // A parameter that exists but holds a null or empty value counts as absent.
            return TryGetExistingParameterWithName(paramName, out LocParameter existingParameter) && existingParameter.HasValue();
        }

        private bool TryGetExistingParameterWithName(string paramName, out LocParameter existingParameter)
        {
            // Matches the name by exact, case-sensitive equality and takes the first hit.
            existingParameter = _locParameters.FirstOrDefault(param => param.ParameterName == paramName);
            return  existingParameter != null;
        }

        private void AddLocParameter(string paramName, string newValue)
        {
            var locParameter = new LocParameter(paramName, newValue);
            _locParameters.Add(locParameter);
        }
        
        public IEnumerable<Tuple<string, string>> GetLocParametersAsTupleCollection()
        {
            // Deferred projection: the tuples are made when the result is enumerated and show the
            // values at that moment.
            return _locParameters.Select(param => param.GetParameterAsTuple());
        }
    }
}
