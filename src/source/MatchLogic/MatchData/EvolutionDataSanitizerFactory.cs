/*
 * Builds sanitizers that filter card evolution data by release date. Every sanitizer made here
 * shares the one dictionary given at construction, and only the cutoff date passed in differs
 * between them.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic.source.MatchLogic.MatchData
{
    public class EvolutionDataSanitizerFactory : IEvolutionDataSanitizerFactory
    {
        private readonly IReadOnlyDictionary<string, CardEvolutionEntry> _evolutionDataEntries;

        public EvolutionDataSanitizerFactory(IReadOnlyDictionary<string, CardEvolutionEntry> evolutionDataEntries)
        {
            _evolutionDataEntries = evolutionDataEntries;
        }

        /// <summary>
        /// Each call returns a new sanitizer bound to this cutoff; the dictionary is passed by
        /// reference, not copied.
        /// </summary>
        public IEvolutionDataSanitizer CreateEvolutionDataSanitizer(DateTime dateTimeCutoff)
        {
            return new EvolutionByReleaseDataSanitizer(_evolutionDataEntries, dateTimeCutoff);
        }
    }
}
