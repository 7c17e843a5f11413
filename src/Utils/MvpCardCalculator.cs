/*
 * Chooses one card source ID as the match MVP by narrowing a card list in stages. Each stage is a
 * deferred LINQ query that runs only when the final pick is taken. Cards are filtered to one
 * format, then reduced to those tied for the most total damage, then to those tied for the most
 * turns in the active spot. A card currently in an active spot is preferred before a random
 * tie-break, and every card compared draws from a fresh generator seeded by the match operation.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic.Utils
{
    public class MvpCardCalculator : IMvpCardCalculator
    {
        private readonly IRandomNumberGeneratorFactory _randomNumberGeneratorFactory;

        public MvpCardCalculator(IRandomNumberGeneratorFactory randomNumberGeneratorFactory)
        {
            _randomNumberGeneratorFactory = randomNumberGeneratorFactory;
        }

        /// <summary>
        /// Narrows the cards step by step: Daldedor format only, then highest total damage, then
        /// most turns in the active spot, then a final pick. Empty input yields an empty string.
        /// </summary>
        public string CalculateMvpCard(IEnumerable<CardEntity> allPlayerCards, MatchOperation matchOperation)
        {
            var allDaldedorCardEntities = GetAllDaldedorCardEntities(allPlayerCards, matchOperation);
            var cardsWithHighestTotalDamageDone = GetCardsWithHighestTotalDamageDone(allDaldedorCardEntities);
            var cardsWithHighestActiveTurns = GetCardsWithHighestActiveTurns(cardsWithHighestTotalDamageDone);
            
            var mvpCardEntity = GetWeightedRandomCardEntity(cardsWithHighestActiveTurns, matchOperation);

            // An empty candidate set yields null from the pick, which becomes an empty string
            // here.
            return mvpCardEntity?.cardSourceID ?? string.Empty;
        }

        private IEnumerable<CardEntity> GetCardsWithHighestTotalDamageDone(IEnumerable<CardEntity> cardEntities)
        {
            return GetCardsWithHighestValue(cardEntities, GetTotalDamageDone);
        }

        private IEnumerable<CardEntity> GetCardsWithHighestActiveTurns(IEnumerable<CardEntity> cardEntities)
        {
            return GetCardsWithHighestValue(cardEntities, GetTurnCountInActiveSpot);
        }
        private IEnumerable<CardEntity> GetCardsWithHighestValue(IEnumerable<CardEntity> cardEntities, System.Func<CardEntity, uint> valueCalculatorFunc)
        {
            // The sort is deferred and enumerated twice, once by FirstOrDefault and again by
            // TakeWhile. Both passes read stored flag data, so they agree.
            var descendingOrderedDamageDealers = cardEntities.OrderByDescending(valueCalculatorFunc);
            // On empty input FirstOrDefault gives null, the value functions map null to 0, and
            // TakeWhile then yields nothing. Example: damage of 120, 120 and 90 keeps the two 120
            // cards, because TakeWhile stops at the first lower value.
            var highestValue = valueCalculatorFunc(descendingOrderedDamageDealers.FirstOrDefault());
            return descendingOrderedDamageDealers.TakeWhile(cardEntity => valueCalculatorFunc(cardEntity) == highestValue);
        }
        
        /// <summary>
        /// Lazy filter: the format check runs for a card only when the next stage pulls it.
        /// </summary>
        private IEnumerable<CardEntity> GetAllDaldedorCardEntities(IEnumerable<CardEntity> allPlayerCards, MatchOperation matchOperation)
        {
            foreach (var cardEntity in allPlayerCards)
            {
                if(CardIsDaldedor(cardEntity, matchOperation))
                {
                    yield return cardEntity;
                }
            }
        }
        
        private bool CardIsDaldedor(CardEntity cardEntity, MatchOperation matchOperation)
        {
            return cardEntity.GetCardFormat(matchOperation.workingBoard)
                == CardFormat.Daldedor;
        }
        
        private uint GetTotalDamageDone(CardEntity cardEntity)
        {
            // A null card counts as 0 damage.
            return cardEntity?.GetMatchBattleFlagData(MatchBattleFlag.CardEntityTotalDamageDone) ?? 0;
        }

        private uint GetTurnCountInActiveSpot(CardEntity cardEntity)
        {
            return cardEntity?.GetMatchBattleFlagData(MatchBattleFlag.CardEntityTurnsInActiveSpot) ?? 0;
        }

        private bool CardIsInPlayerActiveSpot(CardEntity cardEntity)
        {
            return cardEntity.currentGamePos == BoardPos.Player1Active || cardEntity.currentGamePos == BoardPos.Player2Active;
        }

        private CardEntity GetWeightedRandomCardEntity(IEnumerable<CardEntity> cardEntities, MatchOperation matchOperation)
        {
            // Descending order on a bool puts cards in Player1Active or Player2Active first. Among
            // equals, the card with the highest random integer wins, so the pick is random only
            // within that group.
            return cardEntities
                .OrderByDescending(CardIsInPlayerActiveSpot)
                .ThenByDescending(_ => GetRandomInteger(matchOperation))
                .FirstOrDefault();
        }

        private int GetRandomInteger(MatchOperation matchOperation)
        {
            // A new generator is created and seeded for every key, taking a seed from the match
            // operation each time.
            return _randomNumberGeneratorFactory.CreateRandomNumberGenerator(matchOperation.GetRandomSeed())
                .GetNextInteger();
        }
    }
}
