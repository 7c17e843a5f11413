/*
 * Pairs cards from two lists using every requested filter and moves each matched card to the front
 * of its own list in place. It returns the matched cards of each side in match order. IsMatch
 * decides a single filter for one pair of cards.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic;

public class CardMatcher {

    /// <summary>
    /// Each card in groupA takes the first not-yet-matched card in groupB that passes all filters,
    /// so each B card is used at most once. With no filters, both result lists are empty and the
    /// inputs are left untouched.
    /// </summary>
    public Tuple<List<CardEntity>, List<CardEntity>> FindAndSortCardMatches(List<CardEntity> groupA,
        List<CardEntity> groupB,
        List<CardFilter.CardFilterType> cardFilterTypes) {
        List<CardEntity> matchesInA = [];
        List<CardEntity> matchesInB = [];
        if(cardFilterTypes.Count > 0) {
            var sortSwapCountA = 0;
            var sortSwapCountB = 0;
            for(int indexA = 0, countA = groupA.Count; indexA < countA; indexA++) {
                var cardEntityA = groupA[indexA];
                // Starting at sortSwapCountB skips the B cards already matched, because they were
                // swapped in front of that boundary.
                for(int indexB = sortSwapCountB, countB = groupB.Count; indexB < countB; indexB++) {
                    var cardEntityB = groupB[indexB];
                    var isAMatchForB = true;
                    foreach(var filterType in cardFilterTypes) {
                        if(!IsMatch(cardEntityA, cardEntityB, filterType)) {
                            isAMatchForB = false;
                            break;
                        }
                    }
                    if(isAMatchForB) {
                        // The swap also advances the front boundary; a card already at it swaps
                        // with itself.
                        if(indexA >= sortSwapCountA) {
                            // Example: A=[x,y] and B=[p,q], where only y matches p. At indexA 1, y
                            // and x trade places, giving A=[y,x], while p swaps with itself and B
                            // stays unchanged.
                            groupA[indexA] = groupA[sortSwapCountA];
                            groupA[sortSwapCountA] = cardEntityA;
                            sortSwapCountA++;
                        }
                        if(indexB >= sortSwapCountB) {
                            groupB[indexB] = groupB[sortSwapCountB];
                            groupB[sortSwapCountB] = cardEntityB;
                            sortSwapCountB++;
                        }
                        if(!matchesInA.Contains(cardEntityA)) {
                            matchesInA.Add(cardEntityA);
                        }
                        if(!matchesInB.Contains(cardEntityB)) {
                            matchesInB.Add(cardEntityB);
                        }
                        break;
                    }
                }
            }
        }

        return new Tuple<List<CardEntity>, List<CardEntity>>(matchesInA, matchesInB);
    }

    /// <summary>
    /// Returns false when either card is null. Only CardName is compared; any other filter type is
    /// logged as critical and treated as no match.
    /// </summary>
    public bool IsMatch(CardEntity cardEntityA, CardEntity cardEntityB, CardFilter.CardFilterType cardFilterType) {
        if(cardEntityA != null && cardEntityB != null) {
            switch(cardFilterType) {
                case CardFilter.CardFilterType.CardName:  return cardEntityA.cardName  == cardEntityB.cardName;
                default:
                    CriticalErrorLogger.LogCriticalError("CardFilterType " + cardFilterType + " unhandled when checking for match.");
                    return false;
            }
        }

        return false;
    }
}
