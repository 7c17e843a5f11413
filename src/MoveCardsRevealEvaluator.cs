using System.Linq;

namespace MatchLogic
{
    /// <summary>
    /// Decides, for one player at a time, whether cards moved between two zones are shown face up
    /// to that player.
    /// </summary>
    public class MoveCardsRevealEvaluator
    {
        public bool ShouldRevealToPlayer(PlayerNumber evaluatedPlayer, PlayerNumber playerThatOwnsAllMovedCards, EntityPosition fromPos, EntityPosition toPos, bool revealToOwnerSetting, bool revealToOpponentSetting, PlayerNumber selectingPlayer = PlayerNumber.NONE)
        {
            var evaluatedPlayerIsOwnerOfAllMovedCards = evaluatedPlayer == playerThatOwnsAllMovedCards;
            var evaluatedPlayerIsOpponentOfCardOwner = !evaluatedPlayerIsOwnerOfAllMovedCards;
            var reveal = false;
            // The owner-side rules only apply when the cards start outside play; cards leaving
            // play fall through to the opponent rules alone.
            if (!MatchUtils.IsInPlay(fromPos))
            {
                // Default behavior when not from in play
                // Always reveal cards to the original player when they are moved to their hand
                reveal = (evaluatedPlayerIsOwnerOfAllMovedCards) && (revealToOwnerSetting || toPos == EntityPosition.Hand);
                //Dragging from VisiblePending is dragging placed card in the selection modal to be placed face up.
                //Should always display as ordered by the player
                var originationPositionFromHand = fromPos == EntityPosition.Hand && evaluatedPlayerIsOwnerOfAllMovedCards;
                // A discard reveals to both players unless it came from the placement modal or
                // from the owner's own hand, where the owner already knows the cards.
                reveal |= toPos == EntityPosition.Discard && fromPos != EntityPosition.VisiblePending &&
                          !originationPositionFromHand;

                // If the selecting player is selecting cards to move from their own zone, don't reveal cards to the owning player
                if (evaluatedPlayer == selectingPlayer)
                {
                    // Overrides both the owner-hand and discard reveals above, so a player
                    // choosing from their own zone is never shown the result through this branch.
                    if (evaluatedPlayerIsOwnerOfAllMovedCards)
                    {
                        reveal = false;
                    }
                }
            }
            
            
            // Check to see if this is an evaluatedPlayer that is NOT the selectingPlayer, if so they can see the revealing-hand
            if (evaluatedPlayer != selectingPlayer)
            {
                // If the player is NOT the card owner they can see when trashed from their hand or prize card
                if (toPos is EntityPosition.Hand or EntityPosition.Prize or EntityPosition.Deck)
                {
                    // This branch is fully covered by the unconditional opponent check below, so
                    // it never changes the outcome on its own.
                    if (evaluatedPlayerIsOpponentOfCardOwner && revealToOpponentSetting)
                    {
                        reveal = true;
                    }
                }
            }
            
            // Regardless of condition, if the card owner can always choose to reveal to the opponent
            reveal |= (evaluatedPlayerIsOpponentOfCardOwner && revealToOpponentSetting);
            
            // Example: opponent with revealToOpponentSetting true always gets true, whatever the
            // zones or selecting player.
            return reveal;
        }
    }
}
