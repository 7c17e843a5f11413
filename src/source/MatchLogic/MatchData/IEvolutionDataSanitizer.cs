/*
 * A single method maps one CardSource to another CardSource.
 */
namespace MatchLogic.source.MatchLogic.MatchData;

public interface IEvolutionDataSanitizer
{
    public CardSource RetrieveSanitizeData(CardSource cardSource);
}
