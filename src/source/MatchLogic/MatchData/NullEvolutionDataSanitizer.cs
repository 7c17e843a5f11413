/*
 * Pass-through sanitizer that returns whatever card source it receives, null included, unchanged.
 */
namespace MatchLogic.source.MatchLogic.MatchData
{
    public class NullEvolutionDataSanitizer : IEvolutionDataSanitizer
    {
        public CardSource RetrieveSanitizeData(CardSource cardSource)
        {
            return cardSource;
        }
    }
}
