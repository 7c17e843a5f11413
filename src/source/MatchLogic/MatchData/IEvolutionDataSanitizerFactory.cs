/*
 * Builds an IEvolutionDataSanitizer from a DateTime cutoff given at creation.
 */
using System;

namespace MatchLogic.source.MatchLogic.MatchData;

public interface IEvolutionDataSanitizerFactory
{
    public IEvolutionDataSanitizer CreateEvolutionDataSanitizer(DateTime dateTimeCutoff);
}
