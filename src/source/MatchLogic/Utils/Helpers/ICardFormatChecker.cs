using System.Collections.Generic;

namespace MatchLogic.source.MatchLogic.Utils.Helpers;

/// <summary>
/// Responsible for determining if a card entity has a given CardFormat
/// </summary>
public interface ICardFormatChecker
{
    /// <summary>
    /// Takes the entity's whole set of formats rather than one value, so a card with several
    /// formats can match.
    /// </summary>
    public bool SatisfiesCardFormat(HashSet<CardFormat> entityFormatTypes, CardFormat cardFormat);
}
