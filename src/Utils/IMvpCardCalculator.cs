/*
 * Reduces a sequence of CardEntity values plus a MatchOperation to one string.
 */
using System.Collections.Generic;

namespace MatchLogic.Utils;

public interface IMvpCardCalculator
{
    public string CalculateMvpCard(IEnumerable<CardEntity> allPlayerCards, MatchOperation matchOperation);
}
