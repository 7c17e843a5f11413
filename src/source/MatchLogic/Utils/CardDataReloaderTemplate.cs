/*
 * Template for reloading card data across match boards. Derived classes supply four steps: how
 * updated card sources are fetched, which card entities on a board use them, how each entity is
 * refreshed, and how the board is saved. UpdateCardData fixes the order: it fetches the sources
 * once, then for each board refreshes every listed entity before saving that board.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic.source.MatchLogic.Utils
{
    public abstract class CardDataReloaderTemplate<T> where T : ICardEntityProvider
    {
		protected abstract IReadOnlyDictionary<string, CardSource> UpdateCachedCardSources();
		
        protected abstract void UpdateCachedCardEntityState(
            MatchBoard matchBoard,
            T cardEntityToUpdate,
            CardSource updatedCardSource);
        
        protected abstract bool UpdateAndSaveNewBoardState(
            MatchBoard matchBoard,
            IEnumerable<CardSource> updatedCardSourcesForBoard);

		protected abstract IReadOnlyDictionary<T, CardSource> GetCardEntitiesToUpdateForMatchBoard(
			MatchBoard matchBoard,
			IReadOnlyDictionary<string, CardSource> updatedCardSources);

        public bool UpdateCardData(IEnumerable<MatchBoard> matchBoards)
        {
	        // Fetched once and shared by every board in the loop.
	        var updatedCardSources = UpdateCachedCardSources();
	        
            var allUpdatesWereSuccessful = true;
            foreach (var matchBoard in matchBoards)
            {
                var cardsToUpdate = GetCardEntitiesToUpdateForMatchBoard(matchBoard, updatedCardSources);

                foreach (var (cardEntityToUpdate, updatedCardSource) in cardsToUpdate)
                {
                    UpdateCachedCardEntityState(matchBoard, cardEntityToUpdate, updatedCardSource);
                }
                // Only the card sources, with duplicates removed, go to the save step; the entity
                // keys are not passed. The query is deferred, so it runs when the implementation
                // enumerates it.
                var discintCardsToUpdate = cardsToUpdate.Values.Distinct();

                // A failed board does not stop the loop: the remaining boards are still processed,
                // and the method returns false at the end. With no boards it returns true.
                if (!UpdateAndSaveNewBoardState(matchBoard, discintCardsToUpdate))
                {
                    allUpdatesWereSuccessful = false;
                }
            }

            return allUpdatesWereSuccessful;
        }
    }
}
